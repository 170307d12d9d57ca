using Starter.Library.CO.General;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Logistics;
using Starter.Library.CO.Synchronize;
using Starter.Sales.General;
using System;
using System.Reflection;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// FrmSynchronize's work against Moderniza's ERP (database Lojamix on the SQL Server stand-in)
    /// </summary>
    [Collection("database")]
    public class ModernizaTests
    {
        /// <summary>
        /// Local registers are emptied, so anything found after a sync came from the ERP. The ERP
        /// tables in Lojamix are dropped and rebuilt for every test.
        /// </summary>
        public ModernizaTests()
        {
            Database.Reset();
            Database.Execute("DELETE FROM [Company]; DELETE FROM [User]; DELETE FROM [Seller]; DELETE FROM [Customer]; DELETE FROM [Product]; DELETE FROM [Barcode]");
            Database.UseModerniza();
            // Rows stamped with this date, three months back, fall outside the daily sync's
            // window. Fixed ISO-like text keeps it independent of the culture.
            var old = DateTime.Now.AddMonths(-3).ToString("yyyy-MM-dd HH:mm:ss");
            // Profile 1 holds all three permissions and a 15.5 discount, so user 10 becomes
            // manager. Profile 2 has only item cancellation and a NULL discount. Barcode 2000501
            // appears twice on purpose.
            Database.Execute($@"
                DROP TABLE IF EXISTS filial; DROP TABLE IF EXISTS cidade; DROP TABLE IF EXISTS usuario; DROP TABLE IF EXISTS perfil_usuario;
                DROP TABLE IF EXISTS permissao_acesso; DROP TABLE IF EXISTS permissao_acesso_perfil_usuario; DROP TABLE IF EXISTS entidade;
                DROP TABLE IF EXISTS pessoa_fisica; DROP TABLE IF EXISTS pessoa_juridica; DROP TABLE IF EXISTS produto;
                DROP TABLE IF EXISTS unidade_medida; DROP TABLE IF EXISTS produto_sinonimo;
                CREATE TABLE filial (id_filial INT, codigo_filial SMALLINT, nome_fantasia NVARCHAR(100), cnpj NVARCHAR(14), email NVARCHAR(100),
                    fone1_ddd NVARCHAR(3), fone1_numero NVARCHAR(9), cep NVARCHAR(8), logradouro NVARCHAR(100), endereco_numero NVARCHAR(10),
                    complemento NVARCHAR(100), bairro NVARCHAR(100), id_cidade INT, inativa BIT);
                CREATE TABLE cidade (id_cidade INT, nome NVARCHAR(100), uf NVARCHAR(2));
                CREATE TABLE perfil_usuario (id_perfil_usuario INT, percentual_desconto_maximo DECIMAL(5,2));
                CREATE TABLE permissao_acesso (id_permissao_acesso INT, rotulo NVARCHAR(100));
                CREATE TABLE permissao_acesso_perfil_usuario (id_perfil_usuario INT, id_permissao_acesso INT);
                CREATE TABLE usuario (id_usuario INT, ativo BIT, login NVARCHAR(20), nome NVARCHAR(100), senha NVARCHAR(255), id_perfil_usuario INT, vendedor BIT);
                CREATE TABLE entidade (id_entidade INT, Ativo BIT, nome NVARCHAR(100), tipo_entidade INT, flag_cliente BIT, data_hora_alteracao DATETIME, data_hora_cadastro DATETIME);
                CREATE TABLE pessoa_fisica (id_entidade INT, cpf NVARCHAR(11));
                CREATE TABLE pessoa_juridica (id_entidade INT, cnpj NVARCHAR(14));
                CREATE TABLE unidade_medida (id_unidade_medida INT, sigla NVARCHAR(3), casas_decimais SMALLINT);
                CREATE TABLE produto (id_produto INT, situacao INT, nome NVARCHAR(100), preco_venda DECIMAL(18,2), id_unidade_medida INT, data_hora_alteracao DATETIME, data_hora_cadastro DATETIME);
                CREATE TABLE produto_sinonimo (id_produto INT, codigo_barras NVARCHAR(20), data_hora_alteracao DATETIME, data_hora_cadastro DATETIME);
                INSERT INTO cidade VALUES (5, 'Campinas', 'SP');
                INSERT INTO filial VALUES (3, 1, 'Loja Centro', '11222333000181', 'centro@example.com', '19', '32345678', '13010000', 'Rua Barão', '12', '', 'Centro', 5, 0);
                INSERT INTO perfil_usuario VALUES (1, 15.5), (2, NULL);
                INSERT INTO permissao_acesso VALUES (1, 'AppGerenciamentoOperacoesPdv'), (2, 'FncCancelamentoOperacaoPdv'), (3, 'FncCancelamentoItemOperacaoPdv');
                INSERT INTO permissao_acesso_perfil_usuario VALUES (1, 1), (1, 2), (1, 3), (2, 3);
                INSERT INTO usuario VALUES (10, 1, 'gerente', 'Gerente Geral', 'e10adc3949ba59abbe56e057f20f883e', 1, 0),
                                           (11, 1, 'caixa', 'Caixa Um', 'e10adc3949ba59abbe56e057f20f883e', 2, 1);
                INSERT INTO entidade VALUES (30, 1, 'Cliente Novo', 1, 1, NULL, getdate()), (31, 1, 'Empresa Antiga', 2, 1, NULL, '{old}');
                INSERT INTO pessoa_fisica VALUES (30, '12345678909');
                INSERT INTO pessoa_juridica VALUES (31, '11222333000181');
                INSERT INTO unidade_medida VALUES (1, 'UN', 0), (2, 'KG', 3);
                INSERT INTO produto VALUES (500, 1, 'Feijão 1kg', 8.99, 1, getdate(), '{old}'), (501, 1, 'Picanha', 79.90, 2, NULL, '{old}');
                INSERT INTO produto_sinonimo VALUES (500, '7890000005001', NULL, getdate()), (501, '2000501', NULL, '{old}'), (501, '2000501', NULL, '{old}');", "Lojamix");
        }

        /// <summary>
        /// SyncWork is private and takes a progress reporter, so it is invoked through reflection.
        /// daily chooses the daily sync over the full one.
        /// </summary>
        internal static void SyncWork(bool daily)
        {
            using (var form = new FrmSynchronize(daily))
            {
                typeof(FrmSynchronize).GetMethod("SyncWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new Progress<string>() });
            }
        }

        [Fact]
        public void FullSyncBringsEveryRegisterFromModerniza()
        {
            Assert.True(SyncCO.TestConnection());
            // Product 502 has no unit of measure and must still sync, with 0 decimal places.
            Database.Execute("INSERT INTO produto VALUES (502, 1, 'Ovos avulsos', 0.85, NULL, NULL, getdate())", "Lojamix"); // no unit of measure
            SyncWork(false);

            Assert.Equal("Loja Centro", CompanyCO.GetSingle().Rows[0]["Name"]);
            // Area code "19" followed by the number gives "1932345678".
            Assert.Equal("1932345678", CompanyCO.GetSingle().Rows[0]["Phone"]);
            var manager = UserCO.GetSingle(10).Rows[0];
            Assert.True(Convert.ToBoolean(manager["IsManager"]) && Convert.ToBoolean(manager["CancelOperation"]));
            // The discount is the profile's maximum percentage.
            Assert.Equal(15.5m, Convert.ToDecimal(manager["Discount"]));
            var cashier = UserCO.GetSingle(11).Rows[0];
            Assert.False(Convert.ToBoolean(cashier["IsManager"]));
            Assert.True(Convert.ToBoolean(cashier["CancelItem"]));
            Assert.Equal(UserCO.EAuthentication.Success, UserCO.Authenticate("caixa", "123456", out _));
            // The usuario row flagged vendedor (Caixa Um) becomes the only enabled seller.
            Assert.Equal("Caixa Um", Starter.Library.CO.Persons.SellerCO.GetEnabled().Rows[0]["Name"]);
            Assert.Equal("11222333000181", Starter.Library.CO.Persons.CustomerCO.Find("31", "").Rows[0]["Document"]);
            Assert.Equal("Picanha", CodeCO.GetSingleWithProduct("2000501").Rows[0]["Name"]);
            // Decimal places come from the product's unit: KG has 3.
            Assert.Equal((short)3, Convert.ToInt16(ProductCO.Find("501", "", true).Rows[0]["DecimalPlaces"]));
            Assert.Equal((short)0, Convert.ToInt16(ProductCO.Find("502", "", true).Rows[0]["DecimalPlaces"]));
            // Three ERP barcode rows give two local ones, because the duplicate 2000501 is stored
            // once.
            Assert.Equal(2L, Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM [Barcode]")));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(InternalCO.GetValue(InternalCO.EInternal.LastProductSync)).Date);
            Assert.NotEmpty(InternalCO.GetValue(InternalCO.EInternal.LastCustomerSync));
            Assert.NotEmpty(InternalCO.GetValue(InternalCO.EInternal.LastCodeSync));
        }

        [Fact]
        public void DailySyncBringsOnlyTheLastMonthsChanges()
        {
            // On the first day of the month the daily sync is a full one, so this test's
            // expectations would not hold.
            if (SyncCO.GetServerDate().Day == 1) return; // on the 1st the daily sync is a full one
            SyncWork(true);

            // Only product 500 was changed inside the window. Product 501's stamps are all three
            // months old.
            Assert.Equal(1, ProductCO.Find("", "", false).Rows.Count);
            Assert.Equal("Feijão 1kg", ProductCO.Find("500", "", true).Rows[0]["Name"]);
            // Customer 31 was registered three months ago and is skipped. Customer 30 was
            // registered today and is synced.
            Assert.Equal(0, Starter.Library.CO.Persons.CustomerCO.Find("31", "").Rows.Count);
            Assert.Equal(1, Starter.Library.CO.Persons.CustomerCO.Find("30", "").Rows.Count);
            // The barcode rows of 2000501 are old too.
            Assert.Equal(0, CodeCO.GetSingleWithProduct("2000501").Rows.Count);
        }

        [Fact]
        public void StartRunsTheFullSyncOnANewInstallAndNoneWhenSyncedToday()
        {
            // With no last-sync stamps in Internal, Synchronize runs a full sync.
            Starter.Sales.Program.Synchronize();
            Assert.Equal("Picanha", ProductCO.Find("501", "", true).Rows[0]["Name"]);

            Database.Execute("DELETE FROM [Product]");
            // Products were synced today already, so this call brings nothing back and Product
            // stays empty.
            Starter.Sales.Program.Synchronize();
            Assert.Equal(0, ProductCO.Find("", "", false).Rows.Count);
        }

        [Fact]
        public void ConnectionTestFailsWhenTheServerDoesNotAnswer()
        {
            // Port 1499 has nothing listening, so the test must come back false rather than throw.
            Assert.False(SyncCO.TestConnection("Moderniza", "127.0.0.1", 1499, "sa", "starter", "Lojamix"));
        }
    }
}
