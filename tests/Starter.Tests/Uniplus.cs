/*
 * Builds a test fixture in a local PostgreSQL database. Create registers manager connection info,
 * then drops, recreates and seeds seven tables in one batch sent through Execute. Millis stamps
 * produto and produtoean rows with epoch-millisecond times, so some rows are current and others
 * three months old.
 */
using Npgsql;
using Starter.Library.CO.General;
using System;

namespace Starter.Tests
{
    /// <summary>
    /// Uniplus's ERP tables and rows in the local PostgreSQL (database "unico"), made by the tests
    /// </summary>
    internal static class Uniplus
    {
        /// <summary>
        /// Converts to UTC before subtracting the Unix epoch, so the local time zone does not shift
        /// the result; for example, 1970-01-01 00:00:01 UTC gives 1000. The cast drops fractional
        /// milliseconds.
        /// </summary>
        public static long Millis(DateTime date) => (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        public static void Execute(string sql)
        {
            // Each call opens and disposes its own connection, so no connection state carries over
            // between calls.
            using (var conn = new NpgsqlConnection("Server=127.0.0.1;Port=5432;User Id=starter;Password=starter;Database=unico;"))
            {
                conn.Open();
                // The whole multi-statement string runs as one command, and the affected-row count
                // is discarded.
                using (var cmd = new NpgsqlCommand(sql, conn)) cmd.ExecuteNonQuery();
            }
        }

        public static void Create()
        {
            // Points the manager configuration at the same host and port that Execute connects to.
            ConfigurationCO.SetManagerInfo("Uniplus", "127.0.0.1", 5432, "starter", "starter");
            // Three months before now, in epoch milliseconds, used as the older product's
            // timestamp.
            var old = Millis(DateTime.Now.AddMonths(-3));
            // DROP IF EXISTS makes Create repeatable. Product 700 is current, has a price for
            // filial 4 and an EAN; product 701 is three months old with neither. Entidade rows
            // likewise differ in datahorainclusao, one now and one three months earlier.
            Execute($@"
                DROP TABLE IF EXISTS filial, usuario, entidade, produto, unidademedida, formacaoprecoproduto, produtoean;
                CREATE TABLE filial (id int, codigo varchar(10), nome varchar(100), cnpj varchar(18), email varchar(100), telefone varchar(20),
                    cep varchar(9), endereco varchar(100), numero varchar(10), complemento varchar(100), bairro varchar(100), cidade varchar(100), estado varchar(2), inativo int);
                CREATE TABLE usuario (id int, codigo varchar(20), nome varchar(100), inativo int, senha varchar(255), administrador int, supervisor int,
                    percentualdesconto numeric(5,2), permiteacessarpdv int);
                CREATE TABLE entidade (id int, codigo varchar(20), inativo int, nome varchar(100), cnpjcpf varchar(18), cliente int, fabricante int,
                    representante int, datahoraalteracao timestamp, datahorainclusao timestamp);
                CREATE TABLE unidademedida (id int, codigo varchar(6), casasdecimais int);
                CREATE TABLE produto (id int, inativo int, codigo varchar(20), nome varchar(100), idunidademedida int, preco numeric(18,2), tipo char(1), currenttimemillis bigint);
                CREATE TABLE formacaoprecoproduto (idproduto int, idfilial int, preco numeric(18,2));
                CREATE TABLE produtoean (idproduto int, ean varchar(20), inativo int, currenttimemillis bigint);
                INSERT INTO filial VALUES (4, '1', 'Mercado Uniplus', '44.555.666/0001-77', 'uniplus@example.com', '(011) 98765-4321', '04567-000', 'Rua Uni', '99', '', 'Vila', 'Santos', 'SP', 0);
                INSERT INTO usuario VALUES (40, 'admin', 'Admin Uniplus', 0, '$2a$10$abcdefghijklmnopqrstuu5Yw1Y8oQm1b1Yp3nS1xG9o3b7v1Vh6a', 1, 1, 5, 1);
                INSERT INTO entidade VALUES (60, 'C60', 0, 'Cliente Uniplus', '123.456.789-09', 1, 0, 0, NULL, now()),
                                            (61, 'V61', 0, 'Vendedor Uniplus', '', 0, 0, 1, NULL, now() - interval '3 months');
                INSERT INTO unidademedida VALUES (1, 'UN', 0);
                INSERT INTO produto VALUES (700, 0, 'P700', 'Café 500g', 1, 15.00, 'P', {Millis(DateTime.Now)}), (701, 0, 'P701', 'Açúcar', 1, 4.50, 'P', {old});
                INSERT INTO formacaoprecoproduto VALUES (700, 4, 14.50);
                INSERT INTO produtoean VALUES (700, '7897000700001', 0, {Millis(DateTime.Now)});");
        }
    }
}
