/*
 * Reads and writes payments recorded against operations. GetByOperation lists one operation's
 * payments, and GetResume returns each payment together with its operation's type, discount and
 * seller. Insert and both DeleteAll overloads run on the caller's object: one overload removes a
 * single operation's payments, the other removes the payments of operations older than a date.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Operations;
using System;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.Operations
{
    internal static class OperationPaymentDAO
    {
        public static DataTable GetByOperation(int operationId)
        {
            var db = new DbSqlServerBO();

            db.AddParam("OperationId", operationId, DbType.Int32);

            // Rows come back ordered by Id.
            return db.Select("SELECT Id, [Type], [Value], ChangeValue FROM [OperationPayment] WHERE OperationId = @OperationId ORDER BY Id");
        }

        public static DataTable GetResume(int userId, DateTime startDate, DateTime endDate)
        {
            var db = new DbSqlServerBO();

            db.AddParam("UserId", userId, DbType.Int32);
            db.AddParam("StartDate", startDate, DbType.DateTime);
            db.AddParam("EndDate", endDate, DbType.DateTime);

            var query = new StringBuilder();

            // The result has one row per payment. An operation paid in two parts appears twice,
            // and each of those rows repeats the operation's Discount.
            query.Append("SELECT p.OperationId, p.[Type] AS PaymentType, p.[Value], o.[Type] AS OperationType, o.Discount, o.SellerId ");
            query.Append("FROM [OperationPayment] AS p ");
            query.Append("INNER JOIN [Operation] AS o ON p.OperationId = o.Id ");
            query.Append("WHERE (o.CreatedDate BETWEEN @StartDate AND @EndDate) ");
            // Passing -1 as userId covers all users. Canceled operations are excluded.
            query.Append("AND (o.UserId = @UserId OR @UserId = -1) ");
            query.Append("AND o.Canceled = 0");

            return db.Select(query.ToString());
        }

        public static void Insert(DbSqlServerBO database, OperationPaymentBO payment)
        {
            database.ClearParameters();

            database.AddParam("OperationId", payment.OperationId, DbType.Int32);
            database.AddParam("Type", payment.Type, DbType.Int16);
            database.AddParam("Value", payment.Value, DbType.Decimal);
            database.AddParam("ChangeValue", payment.ChangeValue, DbType.Decimal);

            database.ExecuteNonQuery("INSERT INTO [OperationPayment] (OperationId, [Type], [Value], ChangeValue) VALUES (@OperationId, @Type, @Value, @ChangeValue)", false);
        }

        public static void DeleteAll(DbSqlServerBO database, int operationId)
        {
            database.ClearParameters();

            database.AddParam("OperationId", operationId, DbType.Int32);

            // Deletes every payment of the operation. An operation with no payments affects no
            // rows.
            database.ExecuteNonQuery("DELETE FROM [OperationPayment] WHERE OperationId = @OperationId", false);
        }

        public static void DeleteAll(DbSqlServerBO database, DateTime earlierDate)
        {
            database.ClearParameters();

            database.AddParam("CreatedDate", earlierDate, DbType.DateTime);

            var query = new StringBuilder();

            // Finds payments through the join to Operation, so this must run before
            // OperationDAO.DeleteAll with the same date.
            query.Append("DELETE p FROM [OperationPayment] AS p ");
            query.Append("INNER JOIN [Operation] AS o ON p.OperationId = o.id ");
            query.Append("WHERE o.CreatedDate < @CreatedDate");

            database.ExecuteNonQuery(query.ToString(), false);
        }
    }
}
