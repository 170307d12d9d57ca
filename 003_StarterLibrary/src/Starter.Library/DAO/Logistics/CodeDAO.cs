/*
 * Maps barcodes to products in the Barcode table. GetSingleWithProduct resolves a scanned code to
 * its product with one join. Any, Insert and Update work on the caller's object, so a code can be
 * added or pointed at a different product. TruncateTable followed by InsertAll replaces the whole
 * table in one bulk load.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Logistics;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Starter.Library.DAO.Logistics
{
    internal static class CodeDAO
    {
        public static DataTable GetSingleWithProduct(string barcode)
        {
            var db = new DbSqlServerBO();

            // The code is bound without an explicit DbType.
            db.AddParam("Code", barcode);

            var query = new StringBuilder();
            query.Append("SELECT p.Id, p.Active, p.Code, p.Name, p.Price, p.Unit, p.DecimalPlaces, c.Code AS BarCode ");
            query.Append("FROM [Barcode] AS c ");
            // Because of the INNER JOIN, a code whose product row is missing returns no row, the
            // same as an unknown code. The result holds both the product's Code and the scanned
            // code as BarCode.
            query.Append("INNER JOIN [Product] AS p ON c.ProductId = p.Id ");
            query.Append("WHERE c.Code = @Code");

            return db.Select(query.ToString());
        }

        public static bool Any(DbSqlServerBO database, string barcode)
        {
            database.ClearParameters();

            database.AddParam("Code", barcode);

            // A non-null scalar means the code already exists.
            return database.ExecuteScalar("SELECT 1 FROM [Barcode] WHERE Code = @Code", false) != null;
        }

        public static void Insert(DbSqlServerBO database, CodeBO barcode)
        {
            database.ClearParameters();

            database.AddParam("Code", barcode.Code);
            database.AddParam("ProductId", barcode.ProductId, DbType.Int32);

            database.ExecuteNonQuery("INSERT INTO [Barcode] (Code, ProductId) VALUES (@Code, @ProductId)", false);
        }

        public static void Update(DbSqlServerBO database, CodeBO barcode)
        {
            database.ClearParameters();

            database.AddParam("Code", barcode.Code);
            database.AddParam("ProductId", barcode.ProductId, DbType.Int32);

            // Code is the match key here, so only the product the code points to changes.
            database.ExecuteNonQuery("UPDATE [Barcode] SET ProductId = @ProductId WHERE Code = @Code", false);
        }

        public static void TruncateTable(DbSqlServerBO database)
        {
            database.ExecuteNonQuery("TRUNCATE TABLE [Barcode]", false);
        }

        public static void InsertAll(DbSqlServerBO database, DataTable codes)
        {
            // The bulk copy uses the connection and transaction taken from the database object, so
            // its rows belong to that transaction. CheckConstraints makes the server check table
            // constraints on the copied rows.
            var conn = database.OpenConnection();

            using (var bulk = new SqlBulkCopy(conn, SqlBulkCopyOptions.CheckConstraints, database.BeginTransaction(IsolationLevel.ReadCommitted)))
            {
                bulk.DestinationTableName = "Barcode";

                // Columns are mapped by name, so the DataTable must have Code and ProductId
                // columns. Other columns in it are not copied.
                bulk.ColumnMappings.Add("Code", "Code");
                bulk.ColumnMappings.Add("ProductId", "ProductId");

                bulk.WriteToServer(codes);
            }
        }
    }
}
