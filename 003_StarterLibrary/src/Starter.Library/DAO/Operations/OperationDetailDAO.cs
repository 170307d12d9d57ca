/*
 * Reads and writes the item lines of operations, each joined to its product for code, name, unit
 * and decimal places. Reads and single-item updates open their own DbSqlServerBO. DeleteAll takes
 * the caller's object for purging old data. GetResume returns raw lines from sales operations and
 * keeps canceled lines and canceled operations, flagged, instead of filtering them out.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Operations;
using System;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.Operations
{
    internal static class OperationDetailDAO
    {
        public static DataTable GetByOperation(int operationId, bool noCanceled)
        {
            var db = new DbSqlServerBO();

            db.AddParam("OperationId", operationId, DbType.Int32);

            var query = new StringBuilder();

            query.Append("SELECT o.Id, o.Canceled, o.Quantity, o.Price, o.Discount, o.Total, ");
            query.Append("p.Code, p.Name, p.Unit, p.DecimalPlaces ");

            query.Append("FROM [OperationDetail] AS o ");
            query.Append("INNER JOIN [Product] AS p ON o.productId = p.Id ");

            query.Append("WHERE o.OperationId = @OperationId ");

            // When noCanceled is false, canceled items are returned too, with Canceled set.
            if (noCanceled)
                query.Append("AND o.Canceled = 0 ");

            return db.Select(query.ToString());
        }

        public static DataTable GetById(int itemId)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Id", itemId, DbType.Int32);

            var query = new StringBuilder();

            query.Append("SELECT o.Id, o.Canceled, o.Quantity, o.Price, o.Discount, o.Total, ");
            query.Append("p.Code, p.Name, p.Unit, p.DecimalPlaces ");

            query.Append("FROM [OperationDetail] AS o ");
            query.Append("INNER JOIN [Product] AS p ON o.productId = p.Id ");

            // A canceled item gives an empty table, the same as an unknown id.
            query.Append("WHERE o.Id = @Id AND o.Canceled = 0");

            return db.Select(query.ToString());
        }

        public static DataTable GetResume(int userId, DateTime startDate, DateTime endDate)
        {
            var db = new DbSqlServerBO();

            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("StartDate", startDate, DbType.DateTime);
            db.AddParam("EndDate", endDate, DbType.DateTime);

            var query = new StringBuilder();

            // Canceled items and canceled operations stay in the result, marked by CanceledItem
            // and CanceledOperation.
            query.Append("SELECT i.Canceled AS CanceledItem, i.Total, i.Discount, o.Canceled AS CanceledOperation ");
            query.Append("FROM [OperationDetail] AS i ");
            query.Append("INNER JOIN [Operation] AS o ON i.OperationId = o.Id ");
            query.Append("WHERE (o.CreatedDate BETWEEN @StartDate AND @EndDate) ");
            // Passing -1 as userId covers all users. Only operations of Type 1 are included.
            query.Append("AND (o.UserId = @UserId OR @UserId = -1) ");
            query.Append("AND o.[Type] = 1");

            return db.Select(query.ToString());
        }

        /// <summary>
        /// Stores discount and total exactly as given. Nothing here derives the total from price
        /// and quantity.
        /// </summary>
        public static void SetDiscount(int itemId, decimal discount, decimal total)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Id", itemId, DbType.Int32);
            db.AddParam("Discount", discount, DbType.Decimal);
            db.AddParam("Total", total, DbType.Decimal);

            db.ExecuteNonQuery("UPDATE [OperationDetail] SET Discount = @Discount, Total = @Total WHERE Id = @Id");
        }

        public static void CancelItem(int itemId)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Id", itemId, DbType.Int32);

            // Marks the item canceled without deleting it, so it still shows up when
            // GetByOperation is called with noCanceled false.
            db.ExecuteNonQuery("UPDATE [OperationDetail] SET Canceled = 1 WHERE Id = @Id");
        }

        public static void Insert(OperationDetailBO detail)
        {
            // Uses its own database object, not one supplied by a caller.
            var db = new DbSqlServerBO();

            db.ClearParameters();
            db.AddParam("OperationId", detail.OperationId, DbType.Int32);
            db.AddParam("ProductId", detail.ProductId, DbType.Int32);
            db.AddParam("Canceled", detail.Canceled, DbType.Boolean);
            db.AddParam("Quantity", detail.Quantity, DbType.Decimal);
            db.AddParam("Price", detail.Price, DbType.Decimal);
            db.AddParam("Discount", detail.Discount, DbType.Decimal);
            db.AddParam("Total", detail.Total, DbType.Decimal);

            var query = new StringBuilder();

            query.Append("INSERT INTO [OperationDetail] (OperationId, ProductId, Canceled, Quantity, Price, Discount, Total) ");
            query.Append("VALUES (@OperationId, @ProductId, @Canceled, @Quantity, @Price, @Discount, @Total)");

            db.ExecuteNonQuery(query.ToString());
        }

        public static void DeleteAll(DbSqlServerBO database, DateTime earlierDate)
        {
            database.ClearParameters();

            database.AddParam("CreatedDate", earlierDate, DbType.DateTime);

            var query = new StringBuilder();

            // Finds items through their operation's CreatedDate, so this must run before
            // OperationDAO.DeleteAll. Once the operations are gone the join matches nothing and
            // the items stay.
            query.Append("DELETE i FROM [OperationDetail] AS i ");
            query.Append("INNER JOIN [Operation] AS o ON i.OperationId = o.id ");
            query.Append("WHERE o.CreatedDate < @CreatedDate");

            database.ExecuteNonQuery(query.ToString(), false);
        }
    }
}
