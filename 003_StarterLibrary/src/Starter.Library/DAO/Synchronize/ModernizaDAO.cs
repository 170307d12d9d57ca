/*
 * Reads company, user, seller, customer, product and barcode data from an external database,
 * described by a ConfigurationBO.Manager, and turns the rows into the library's BO objects. Each
 * public method builds its own DbSqlServerBO, runs one or two queries and maps the rows. Text
 * values go through FormatString with the matching BO length constant. GetCustomers, GetProducts
 * and GetCodes accept an optional date: when it is given, only rows changed, or never changed but
 * created, on or after it are returned; when it is null, every row the base query selects comes
 * back. GetServerDate reads the source's clock, and TestConnection checks a host and its
 * credentials.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Logistics;
using Starter.Library.BO.Lib;
using Starter.Library.BO.Persons;
using Starter.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Starter.Library.DAO.Synchronize
{
    internal static class ModernizaDAO
    {
        /// <summary>
        /// Looks up one company that is not inactive by codigo_filial, and returns null when none
        /// matches. City and state come from a LEFT JOIN, so a company with no city is still
        /// returned. Its City and State become empty strings, because DBNull.ToString() yields "".
        /// </summary>
        public static CompanyBO GetCompany(ConfigurationBO.Manager managerInfo, int companyCode)
        {
            var database = new DbSqlServerBO(managerInfo);
            var query = new StringBuilder();
            query.Append("SELECT TOP 1 f.id_filial, f.nome_fantasia, f.cnpj, f.email, f.fone1_ddd, f.fone1_numero, ");
            query.Append("f.cep, f.logradouro, f.endereco_numero, f.complemento, f.bairro, c.nome AS cidade, c.uf ");
            query.Append("FROM filial AS f ");
            query.Append("LEFT JOIN cidade AS c ON f.id_cidade = c.id_cidade ");
            query.Append("WHERE codigo_filial = @Code AND inativa = 0");

            database.AddParam("Code", companyCode, DbType.Int16);
            var table = database.Select(query.ToString(), true);

            CompanyBO company = null;
            if (table.Rows.Count > 0)
            {
                // Joins area code and number. The result is kept only when it has more than 9
                // characters and fits PHONE_LENGTH. For example, "11" plus "987654321" is 11
                // characters and is kept when PHONE_LENGTH is at least 11. A missing number leaves
                // just "11", which becomes empty.
                var phone = $"{table.Rows[0]["fone1_ddd"]}{table.Rows[0]["fone1_numero"]}";
                company = new CompanyBO
                {
                    Id = Convert.ToInt32(table.Rows[0]["id_filial"]),
                    Name = FormatString(table.Rows[0]["nome_fantasia"], CompanyBO.NAME_LENGTH),
                    Document = FormatString(table.Rows[0]["cnpj"], CompanyBO.DOCUMENT_LENGTH),
                    Email = FormatString(table.Rows[0]["email"], CompanyBO.EMAIL_LENGTH),
                    Phone = phone.Length > 9 && phone.Length <= CompanyBO.PHONE_LENGTH ? phone : string.Empty,
                    PostalCode = FormatString(table.Rows[0]["cep"], CompanyBO.ZIPCODE_LENGTH),
                    Street = FormatString(table.Rows[0]["logradouro"], CompanyBO.STREET_LENGTH),
                    Number = FormatString(table.Rows[0]["endereco_numero"], CompanyBO.NUMBER_LENGTH),
                    Complement = FormatString(table.Rows[0]["complemento"], CompanyBO.COMPLEMENT_LENGTH),
                    District = FormatString(table.Rows[0]["bairro"], CompanyBO.DISTRICT_LENGTH),
                    City = FormatString(table.Rows[0]["cidade"], CompanyBO.CITY_LENGTH),
                    State = FormatString(table.Rows[0]["uf"], CompanyBO.STATE_LENGTH)
                };                
            }

            return company;
        }

        /// <summary>
        /// Runs two queries. The first loads profile and permission pairs for the three labels. The
        /// second loads active users. Each user's IsManager, CancelOperation and CancelItem flags
        /// come from CheckPermission on that user's profile id.
        /// </summary>
        public static IEnumerable<UserBO> GetUsers(ConfigurationBO.Manager managerInfo)
        {
            var database = new DbSqlServerBO(managerInfo);

            var query = new StringBuilder();
            query.Append("SELECT pu.id_perfil_usuario, pa.rotulo ");
            query.Append("FROM permissao_acesso_perfil_usuario AS pu ");
            query.Append("INNER JOIN permissao_acesso AS pa ON pu.id_permissao_acesso = pa.id_permissao_acesso ");
            query.Append("WHERE pa.rotulo IN ('AppGerenciamentoOperacoesPdv', 'FncCancelamentoOperacaoPdv', 'FncCancelamentoItemOperacaoPdv')");

            // Loaded once and then searched in memory for every user, instead of running one query
            // per user.
            var permissions = database.Select(query.ToString(), false);

            query.Clear();
            query.Append("SELECT u.id_usuario, u.ativo, u.login, u.nome, p.percentual_desconto_maximo, u.senha, u.id_perfil_usuario ");
            query.Append("FROM usuario AS u ");
            query.Append("LEFT JOIN perfil_usuario AS p ON u.id_perfil_usuario = p.id_perfil_usuario ");
            query.Append("WHERE u.ativo = 1");

            var table = database.Select(query.ToString(), true);
            var users = new List<UserBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                // A user without a profile gets DBNull from the LEFT JOIN. Its ToString() is "",
                // which the next step maps to a Discount of 0.
                var discount = row["percentual_desconto_maximo"].ToString();
                users.Add(new UserBO
                {
                    Id = Convert.ToInt32(row["id_usuario"]),
                    Active = Convert.ToBoolean(row["ativo"]),
                    Login = FormatString(row["login"], UserBO.LOGIN_LENGTH),
                    Name = FormatString(row["nome"], UserBO.NAME_LENGTH),
                    Discount = string.IsNullOrEmpty(discount) ? 0 : Convert.ToDecimal(discount),
                    Password = FormatString(row["senha"], UserBO.PASSWD_LENGTH),
                    IsManager = CheckPermission(permissions, row["id_perfil_usuario"], "AppGerenciamentoOperacoesPdv"),
                    CancelOperation = CheckPermission(permissions, row["id_perfil_usuario"], "FncCancelamentoOperacaoPdv"),
                    CancelItem = CheckPermission(permissions, row["id_perfil_usuario"], "FncCancelamentoItemOperacaoPdv")
                });
            }

            return users;
        }

        /// <summary>
        /// Sellers are active users flagged vendedor. Code is the user id turned to text and shaped
        /// by FormatString, while Id keeps the numeric value.
        /// </summary>
        public static IEnumerable<SellerBO> GetSellers(ConfigurationBO.Manager managerInfo)
        {
            var database = new DbSqlServerBO(managerInfo);
            var table = database.Select("SELECT id_usuario, ativo, nome FROM usuario WHERE vendedor = 1 AND ativo = 1", true);
            var sellers = new List<SellerBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                sellers.Add(new SellerBO
                {
                    Id = Convert.ToInt32(row["id_usuario"]),
                    Code = FormatString(row["id_usuario"], SellerBO.CODE_LENGTH),
                    Active = Convert.ToBoolean(row["ativo"]),
                    Name = FormatString(row["nome"], SellerBO.NAME_LENGTH)
                });
            }

            return sellers;
        }

        /// <summary>
        /// The document column is chosen by entity type: type 1 reads cpf from pessoa_fisica, and
        /// any other type reads cnpj from pessoa_juridica. The ativo flag is not filtered, so
        /// inactive customers are returned too, with Active set to false.
        /// </summary>
        public static IEnumerable<CustomerBO> GetCustomers(ConfigurationBO.Manager managerInfo, DateTime? filterDate)
        {
            var database = new DbSqlServerBO(managerInfo);

            var query = new StringBuilder();
            query.Append("SELECT e.id_entidade, e.Ativo, e.nome, ");
            query.Append("(CASE WHEN e.tipo_entidade = 1 THEN pf.cpf ELSE pj.cnpj END) AS cnpjcpf ");
            query.Append("FROM entidade AS e ");
            query.Append("LEFT JOIN pessoa_juridica AS pj ON e.id_entidade = pj.id_entidade ");
            query.Append("LEFT JOIN pessoa_fisica AS pf ON e.id_entidade = pf.id_entidade ");
            query.Append("WHERE flag_cliente = 1 ");
            // The alteration time decides when it exists, and the creation time is used only when
            // it is null. So a row created before filterDate but changed after it is included,
            // while a row changed before filterDate is excluded even if its creation time is
            // later.
            if (filterDate != null)
            {
                database.AddParam("FilterDate", filterDate, DbType.DateTime);
                query.Append("AND ((e.data_hora_alteracao IS NOT NULL AND e.data_hora_alteracao >= @FilterDate) ");
                query.Append("OR (e.data_hora_alteracao IS NULL AND e.data_hora_cadastro >= @FilterDate))");
            }

            var table = database.Select(query.ToString(), true);
            var customers = new List<CustomerBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                customers.Add(new CustomerBO
                {
                    Id = Convert.ToInt32(row["id_entidade"]),
                    Code = FormatString(row["id_entidade"], CustomerBO.CODE_LENGTH),
                    Active = Convert.ToBoolean(row["Ativo"]),
                    Name = FormatString(row["nome"], CustomerBO.NAME_LENGTH),
                    Document = FormatString(row["cnpjcpf"], CustomerBO.DOCUMENT_LENGTH)
                });
            }

            return customers;
        }

        /// <summary>
        /// Returns products with their unit of measure. Active is true only when situacao reads as
        /// "1". A product with no unit gets an empty Unit and 0 decimal places.
        /// </summary>
        public static IEnumerable<ProductBO> GetProducts(ConfigurationBO.Manager managerInfo, DateTime? filterDate)
        {
            var database = new DbSqlServerBO(managerInfo);

            var query = new StringBuilder();
            query.Append("SELECT p.id_produto, p.situacao, p.nome, p.preco_venda, u.sigla, u.casas_decimais ");
            query.Append("FROM produto AS p ");
            query.Append("LEFT JOIN unidade_medida AS u ON p.id_unidade_medida = u.id_unidade_medida ");
            // The base query has no WHERE, so the date condition opens one. Without a date, every
            // product is returned whatever its situacao.
            if (filterDate != null)
            {
                database.AddParam("FilterDate", filterDate, DbType.DateTime);
                query.Append("WHERE ((p.data_hora_alteracao IS NOT NULL AND p.data_hora_alteracao >= @FilterDate) ");
                query.Append("OR (p.data_hora_alteracao IS NULL AND p.data_hora_cadastro >= @FilterDate))");
            }

            var table = database.Select(query.ToString(), true);
            var products = new List<ProductBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                products.Add(new ProductBO
                {
                    Id = Convert.ToInt32(row["id_produto"]),
                    Active = row["situacao"].ToString() == "1",
                    Code = FormatString(row["id_produto"], ProductBO.CODE_LENGTH),
                    Name = FormatString(row["nome"], ProductBO.NAME_LENGTH),
                    Price = Convert.ToDecimal(row["preco_venda"]),
                    Unit = FormatString(row["sigla"], ProductBO.UNIT_LENGTH),
                    DecimalPlaces = row.IsNull("casas_decimais") ? (short)0 : Convert.ToInt16(row["casas_decimais"])
                });
            }

            return products;
        }

        /// <summary>
        /// Each barcode row from produto_sinonimo becomes a CodeBO tied to its product id. A
        /// product can therefore appear several times.
        /// </summary>
        public static IEnumerable<CodeBO> GetCodes(ConfigurationBO.Manager managerInfo, DateTime? filterDate)
        {
            var database = new DbSqlServerBO(managerInfo);

            var query = new StringBuilder();
            query.Append("SELECT id_produto, codigo_barras FROM produto_sinonimo ");
            if (filterDate != null)
            {
                database.AddParam("FilterDate", filterDate, DbType.DateTime);
                query.Append("WHERE ((data_hora_alteracao IS NOT NULL AND data_hora_alteracao >= @FilterDate) ");
                query.Append("OR (data_hora_alteracao IS NULL AND data_hora_cadastro >= @FilterDate))");
            }

            var table = database.Select(query.ToString(), true);
            var codes = new List<CodeBO>(table.Rows.Count);

            foreach (DataRow row in table.Rows)
            {
                codes.Add(new CodeBO
                {
                    ProductId = Convert.ToInt32(row["id_produto"]),
                    Code = FormatString(row["codigo_barras"], CodeBO.CODE_LENGTH)
                });
            }

            return codes;
        }

        /// <summary>
        /// Reads the source server's clock rather than the local one. Convert style 121 renders the
        /// value as year-month-day hours:minutes:seconds.milliseconds, which is the fixed pattern
        /// ParseExact expects.
        /// </summary>
        public static DateTime GetServerDate(ConfigurationBO.Manager managerInfo)
        {
            var database = new DbSqlServerBO(managerInfo);
            return DateTime.ParseExact(database.ExecuteScalar("SELECT convert(varchar(30), getdate(), 121)", true).ToString(), "yyyy-MM-dd HH:mm:ss.fff", null);
        }

        /// <summary>
        /// When host parses as an IP address, it is pinged with a 10-second timeout first, and a
        /// non-success status returns false at once. Host names skip the ping. The method then
        /// opens a connection and runs a trivial statement, and any exception from that step yields
        /// false.
        /// </summary>
        public static bool TestConnection(string host, int port, string user, string passwd, string database)
        {
            using var pingSender = new Ping();
            IPAddress.TryParse(host, out var ip);
            if (ip != null)
            {
                var response = pingSender.Send(ip, 10000);
                if (response.Status != IPStatus.Success)
                    return false;
            }            

            try
            {
                var db = new DbSqlServerBO(host, port, user, passwd, database);
                db.OpenConnection();
                db.ExecuteNonQuery("SELECT 1 + 1 AS result", true, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A DBNull column becomes "" through ToString() before TextHelper.AdjustText applies the
        /// length limit.
        /// </summary>
        private static string FormatString(object value, int length)
        {
            return TextHelper.AdjustText(value.ToString(), length);
        }

        /// <summary>
        /// An empty permission table returns false without building a filter. Otherwise a DataTable
        /// filter expression is built from the profile id and the label; for example, profile 3
        /// gives "id_perfil_usuario='3' AND rotulo='...'". The method returns true when any row
        /// matches.
        /// </summary>
        private static bool CheckPermission(DataTable permissions, object profileId, string permissionName)
        {
            if (permissions.Rows.Count < 1)
                return false;

            var rows = permissions.Select($"id_perfil_usuario='{profileId}' AND rotulo='{permissionName}'");
            return rows.Length > 0;
        }
    }
}
