/*
 * Handles Operation rows. It lists and loads them with user, customer and seller names, cancels
 * them, creates them, sets their customer, seller and discount, and purges old ones. Insert
 * returns the new identity so items and payments can be attached to the operation. Purging by date
 * must come after OperationDetailDAO and OperationPaymentDAO delete the dependent rows, because
 * those deletes find their rows through a join to Operation.
 */
using Starter.Library.BO.Lib;
using Starter.Library.CO.Operations;
using System;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.Operations
{
    internal static class OperationDAO
    {
        public static DataTable GetByFilter(int userId, DateTime startDate, DateTime endDate)
        {
            var db = new DbSqlServerBO();

            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("StartDate", startDate, DbType.DateTime);
            db.AddParam("EndDate", endDate, DbType.DateTime);

            var query = new StringBuilder();

            query.Append("SELECT o.Id, o.[Type], o.Canceled, o.CreatedDate, u.Name AS UserName, ");
            // TotalItems adds Total and Discount over non-canceled items. ISNULL turns an
            // operation with no items, or no payments for TotalPayment, into 0 instead of NULL.
            query.Append("ISNULL((SELECT SUM(i.Total + i.Discount) FROM [OperationDetail] AS i WHERE i.OperationId = o.Id AND i.Canceled = 0), 0) AS TotalItems, ");
            query.Append("ISNULL((SELECT SUM(p.[Value]) FROM [OperationPayment] AS p WHERE p.OperationId = o.Id), 0) AS TotalPayment ");

            query.Append("FROM [Operation] AS o ");
            query.Append("INNER JOIN [User] AS u ON o.UserId = u.Id ");

            // BETWEEN includes both endpoints. Only this user's operations are returned, in id
            // order.
            query.Append("WHERE (o.CreatedDate BETWEEN @StartDate AND @EndDate) AND o.UserId = @UserId ");

            query.Append("ORDER BY o.id");

            return db.Select(query.ToString());
        }

        public static DataTable GetById(int operationId)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Id", operationId, DbType.Int32);

            var query = new StringBuilder();

            query.Append("SELECT o.Id, o.UserId, o.CustomerId, o.SellerId, o.[Type], o.Canceled, o.Discount, o.CreatedDate, ");
            query.Append("u.Name AS UserName, c.Name AS CustomerName, c.Document, s.Name AS SellerName ");

            query.Append("FROM [Operation] AS o ");
            query.Append("INNER JOIN [User] AS u ON o.UserId = u.Id ");
            // The LEFT JOINs keep operations that have no customer or seller, with CustomerName,
            // Document and SellerName left null. The INNER JOIN on User drops any operation whose
            // user row is missing.
            query.Append("LEFT JOIN [Customer] AS c ON o.CustomerId = c.Id ");
            query.Append("LEFT JOIN [Seller] AS s ON o.SellerId = s.Id ");

            query.Append("WHERE o.Id = @Id");

            return db.Select(query.ToString());
        }

        public static void CancelOperation(int operationId)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Id", operationId, DbType.Int32);

            // Only the flag is set. Items and payments are left as they are.
            db.ExecuteNonQuery("UPDATE [Operation] SET Canceled = 1 WHERE Id = @Id");
        }

        public static void CancelUnfinished()
        {
            var db = new DbSqlServerBO();

            var query = new StringBuilder();

            query.Append("UPDATE o SET o.Canceled = 1 FROM [Operation] AS o ");
            // Targets operations created in the last 30 days that are not canceled and have no
            // payment row. Example: a sale created 10 days ago and never paid becomes canceled,
            // while an unpaid one that is 40 days old is left alone.
            query.Append("WHERE o.CreatedDate >= DATEADD(DAY, -30, GETDATE()) ");
            query.Append("AND o.Canceled = 0 ");
            query.Append("AND NOT EXISTS (SELECT 1 FROM [OperationPayment] AS p WHERE p.OperationId = o.Id)");

            db.ExecuteNonQuery(query.ToString());
        }

        public static int Insert(DbSqlServerBO db, OperationCO.EOperation type, int userId)
        {
            // When db is null the method uses its own object and the one-argument ExecuteScalar.
            // Otherwise it uses the caller's object with false.
            var database = (db == null) ? new DbSqlServerBO() : db;

            database.ClearParameters();

            database.AddParam("UserId", userId, DbType.Int32);
            // The enum value is passed directly and typed as Int16.
            database.AddParam("Type", type, DbType.Int16);

            var query = new StringBuilder();

            query.Append("INSERT INTO [Operation] (UserId, CustomerId, SellerId, [Type], Canceled, Discount, CreatedDate) ");
            query.Append("VALUES (@UserId, NULL, NULL, @Type, 0, 0, getdate()); ");
            // scope_identity returns the identity generated by this insert in the same batch, and
            // int.Parse turns its text into the new Id. Customer and seller start as NULL and the
            // discount as 0 until Update sets them.
            query.Append("SELECT scope_identity()");

            return (db == null) ? int.Parse(database.ExecuteScalar(query.ToString()).ToString())
                                : int.Parse(database.ExecuteScalar(query.ToString(), false).ToString());
        }

        public static void Update(DbSqlServerBO database, int operationId, int? customerId, int? sellerId, decimal discount)
        {
            database.ClearParameters();

            database.AddParam("Id", operationId, DbType.Int32);
            database.AddParam("Discount", discount, DbType.Decimal);

            var query = new StringBuilder();

            query.Append("UPDATE [Operation] SET CustomerId = @CustomerId, SellerId = @SellerId, Discount = @Discount WHERE Id = @Id");

            // A missing id is written into the SQL text as the literal NULL, so no parameter is
            // bound for it. For example, customerId 5 with sellerId null binds @CustomerId and
            // produces SellerId = NULL.
            if (customerId.HasValue)
                database.AddParam("CustomerId", customerId.Value, DbType.Int32);
            else
                query.Replace("@CustomerId", "NULL");

            if (sellerId.HasValue)
                database.AddParam("SellerId", sellerId.Value, DbType.Int32);
            else
                query.Replace("@SellerId", "NULL");

            database.ExecuteNonQuery(query.ToString(), false);
        }

        public static void DeleteAll(DbSqlServerBO database, DateTime earlierDate)
        {
            database.ClearParameters();

            database.AddParam("CreatedDate", earlierDate, DbType.DateTime);

            // Deletes operations created strictly before the date. Detail and payment rows must be
            // deleted before this, because their DeleteAll finds them by joining Operation.
            database.ExecuteNonQuery("DELETE FROM [Operation] WHERE CreatedDate < @CreatedDate", false);
        }
    }
}
