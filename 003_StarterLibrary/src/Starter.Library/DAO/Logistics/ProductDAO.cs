/*
 * Searches, summarizes and maintains products. Find runs a filtered search in which an empty
 * filter matches everything. GetResume adds up sales per product from operation items over a date
 * range. Any, Insert, Update and DisableAll run on the caller's object, so products can be
 * deactivated and then inserted or updated one by one.
 */
using Starter.Library.BO.Lib;
using System;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.Logistics
{
    internal static class ProductDAO
    {
        public static DataTable Find(string filterCode, string filterName, bool activeOnly)
        {
            var db = new DbSqlServerBO();

            // An empty string switches off each filter in the query below.
            db.AddParam("Code", filterCode, DbType.String);
            db.AddParam("Name", filterName, DbType.String);

            var query = new StringBuilder();

            query.Append("SELECT TOP 100 Id, Active, Code, Name, Price, Unit, DecimalPlaces FROM [Product] ");
            // Example: Code "" with Name "cola" gives up to 100 products whose name contains
            // "cola". Code "123" with Name "" gives the product with code 123. A % or _ in the
            // name filter acts as a LIKE wildcard.
            query.Append("WHERE (Code = @Code OR @Code = '') ");
            query.Append("AND (Name LIKE '%'+ @Name +'%' OR @Name = '') ");

            if (activeOnly)
                query.Append("AND Active = 'True' ");

            return db.Select(query.ToString());
        }

        public static DataTable GetResume(DateTime startDate, DateTime endDate, bool useLimit)
        {
            var db = new DbSqlServerBO();

            db.AddParam("StartDate", startDate, DbType.DateTime);
            db.AddParam("EndDate", endDate, DbType.DateTime);

            var query = new StringBuilder();

            // When useLimit is false the placeholder is empty and every product is returned.
            // Together with ORDER BY Quantity DESC, TOP 500 keeps the 500 products with the
            // highest quantity.
            var limit = useLimit ? "TOP 500" : string.Empty;

            // AVG(d.Price) is an unweighted average over item lines. Lines at 2.00 for 1 unit and
            // 4.00 for 3 units give Price 3.00 and Quantity 4, and Total is the sum of both lines'
            // Totals.
            query.Append($"SELECT {limit} p.Code, p.Name, p.Unit, SUM(d.Quantity) AS Quantity, AVG(d.Price) as Price, SUM(d.Total) as Total ");
            // The three-part names always point at the StarterPdv database, whatever the
            // connection's default database is.
            query.Append("FROM [StarterPdv].[dbo].[Product] AS p ");

            query.Append("INNER JOIN [StarterPdv].[dbo].[OperationDetail] AS d ON p.Id = d.ProductId ");
            query.Append("INNER JOIN [StarterPdv].[dbo].[Operation] AS o ON d.OperationId = o.Id ");

            // Inactive products, canceled items and canceled operations are left out. BETWEEN
            // includes both endpoints.
            query.Append("WHERE p.Active = 1 ");
            query.Append("AND d.Canceled = 0 ");
            query.Append("AND o.Canceled = 0 ");
            query.Append("AND (o.CreatedDate BETWEEN @StartDate AND @EndDate) ");

            // Grouping by Id keeps two products that share a code and name as separate rows.
            query.Append("GROUP BY p.Id, p.Code, p.Name, p.Unit ");

            query.Append("ORDER BY Quantity DESC");

            return db.Select(query.ToString());
        }

        public static bool Any(DbSqlServerBO database, int id)
        {
            database.ClearParameters();

            database.AddParam("Id", id, DbType.Int32);

            return database.ExecuteScalar("SELECT 1 FROM [Product] WHERE Id = @Id", false) != null;
        }

        public static void Insert(DbSqlServerBO database, BO.Logistics.ProductBO product)
        {
            database.ClearParameters();

            database.AddParam("Id", product.Id, DbType.Int32);
            database.AddParam("Active", product.Active, DbType.Boolean);
            database.AddParam("Code", product.Code, DbType.String);
            database.AddParam("Name", product.Name, DbType.String);
            database.AddParam("Price", product.Price, DbType.Decimal);
            database.AddParam("Unit", product.Unit, DbType.String);
            database.AddParam("DecimalPlaces", product.DecimalPlaces, DbType.Int16);

            var query = new StringBuilder();

            query.Append("INSERT INTO [Product] (Id, Active, Code, Name, Price, Unit, DecimalPlaces) ");
            query.Append("VALUES (@Id, @Active, @Code, @Name, @Price, @Unit, @DecimalPlaces)");

            database.ExecuteNonQuery(query.ToString(), false);
        }

        public static void Update(DbSqlServerBO database, BO.Logistics.ProductBO product)
        {
            database.ClearParameters();

            database.AddParam("Id", product.Id, DbType.Int32);
            database.AddParam("Active", product.Active, DbType.Boolean);
            database.AddParam("Code", product.Code, DbType.String);
            database.AddParam("Name", product.Name, DbType.String);
            database.AddParam("Price", product.Price, DbType.Decimal);
            database.AddParam("Unit", product.Unit, DbType.String);
            database.AddParam("DecimalPlaces", product.DecimalPlaces, DbType.Int16);

            var query = new StringBuilder();

            query.Append("UPDATE [Product] SET Active = @Active, Code = @Code, Name = @Name, ");
            query.Append("Price = @Price, Unit = @Unit, DecimalPlaces = @DecimalPlaces ");
            query.Append("WHERE Id = @Id");

            database.ExecuteNonQuery(query.ToString(), false);
        }

        public static void DisableAll(DbSqlServerBO database)
        {
            // Deactivates every product instead of deleting rows, so OperationDetail rows still
            // join to their Product.
            database.ExecuteNonQuery("UPDATE [Product] SET Active = 0", false);
        }
    }
}
