using Starter.Library.BO.Lib;
using Starter.Library.CO.General;
using System;
using System.Data.SqlClient;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// Rows for the tests, written straight into the stand-in's StarterPdv database
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// This opens its own connection instead of going through DbSqlServerBO, so the catalog can
        /// be chosen, for example Lojamix for the ERP tables.
        /// </summary>
        public static void Execute(string sql, string database = "StarterPdv")
        {
            using (var conn = new SqlConnection($"Data Source=127.0.0.1;Initial Catalog={database};User ID=sa;Password=starter;Connection Timeout=5;"))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This goes through the program's own connection settings, unlike Execute.
        /// </summary>
        public static object Scalar(string sql)
        {
            return new DbSqlServerBO().ExecuteScalar(sql);
        }

        /// <summary>
        /// Empty local tables, a company and three users (MD5 passwords, as synced from Moderniza)
        /// </summary>
        public static void Reset()
        {
            // Child rows are deleted before their parents: payments, details and operations first,
            // barcodes before products. Internal is emptied too, so no licence or sync stamps
            // survive. User carla, seller 8 and product 102 are inactive, which lets the lookups
            // tell active rows from all rows.
            Execute(@"DELETE FROM [OperationPayment]; DELETE FROM [OperationDetail]; DELETE FROM [Operation]; DELETE FROM [Barcode];
                DELETE FROM [Product]; DELETE FROM [Customer]; DELETE FROM [Seller]; DELETE FROM [User]; DELETE FROM [Company]; DELETE FROM [Internal];
                INSERT INTO [Company] (Id, Name, Document, Email, Phone, PostalCode, Street, Number, City, [State])
                    VALUES (1, 'Mercado Bom Preço', '12345678000199', 'loja@example.com', '1133334444', '01310100', 'Av. Paulista', '1000', 'São Paulo', 'SP');
                INSERT INTO [User] (Id, Active, [Login], Name, Discount, [Password], CancelOperation, CancelItem, IsManager)
                    VALUES (1, 1, 'ana', 'Ana Gerente', 10, 'e10adc3949ba59abbe56e057f20f883e', 1, 1, 1),
                           (2, 1, 'bruno', 'Bruno Caixa', 0, 'e10adc3949ba59abbe56e057f20f883e', 0, 1, 0),
                           (3, 0, 'carla', 'Carla Inativa', 0, 'e10adc3949ba59abbe56e057f20f883e', 0, 0, 0);
                INSERT INTO [Seller] (Id, Active, Code, Name) VALUES (7, 1, '7', 'Vera Vendedora'), (8, 0, '8', 'Antigo Vendedor');
                INSERT INTO [Customer] (Id, Code, Active, Name, Document) VALUES (20, '20', 1, 'Cliente Silva', '12345678909');
                INSERT INTO [Product] (Id, Active, Code, Name, Price, Unit, DecimalPlaces)
                    VALUES (100, 1, '100', 'Arroz 5kg', 25.90, 'UN', 0), (101, 1, '101', 'Queijo', 40.00, 'KG', 3), (102, 0, '102', 'Fora de linha', 1.00, 'UN', 0);
                INSERT INTO [Barcode] (Code, ProductId) VALUES ('7891000100103', 100);");
        }

        public static void UseModerniza()
        {
            ConfigurationCO.SetManagerInfo("Moderniza", "127.0.0.1", 1433, "sa", "starter");
        }
    }

    /// <summary>
    /// Every class in this collection shares one database and one ini file, so they must never run
    /// in parallel.
    /// </summary>
    [CollectionDefinition("database", DisableParallelization = true)]
    public sealed class DatabaseCollection { }
}
