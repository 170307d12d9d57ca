/*
 * Reads and writes rows of the local [Customer] table. Find builds its own DbSqlServerBO. Any,
 * Insert, Update and DisableAll run on a DbSqlServerBO that the caller passes in, so a caller can
 * chain several of them on one object. Any, Insert and Update clear that object's parameters
 * before adding their own, because it may still hold parameters from an earlier call.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Persons;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.Persons
{
    internal static class CustomerDAO
    {
        public static DataTable Find(string filterCode, string filterName)
        {
            var database = new DbSqlServerBO();
            database.AddParam("Code", filterCode, DbType.String);
            database.AddParam("Name", filterName, DbType.String);

            var query = new StringBuilder();
            query.Append("SELECT TOP 50 Id, Code, Active, Name, Document FROM [Customer] ");
            query.Append("WHERE Active = 'True' ");
            query.Append("AND (Code = @Code OR @Code = '') ");
            query.Append("AND (Name LIKE '%'+ @Name +'%' OR @Name = '')");
            return database.Select(query.ToString(), true);
        }

        /// <summary>
        /// Returns true when a customer with this Id exists. It relies on the scalar result being
        /// null when the query returns no row.
        /// </summary>
        public static bool Any(DbSqlServerBO database, int customerId)
        {
            database.ClearParameters();
            database.AddParam("Id", customerId, DbType.Int32);
            return database.ExecuteScalar("SELECT 1 FROM [Customer] WHERE Id = @Id", false) != null;
        }

        /// <summary>
        /// Writes customer.Id explicitly instead of leaving it to the database. The Id must not
        /// already be present, and Any can be used to check that first.
        /// </summary>
        public static void Insert(DbSqlServerBO database, CustomerBO customer)
        {
            database.ClearParameters();
            database.AddParam("Id", customer.Id, DbType.Int32);
            database.AddParam("Code", customer.Code, DbType.String);
            database.AddParam("Active", customer.Active, DbType.Boolean);
            database.AddParam("Name", customer.Name, DbType.String);
            database.AddParam("Document", customer.Document, DbType.String);
            database.ExecuteNonQuery("INSERT INTO [Customer] (Id, Code, Active, Name, Document) VALUES (@Id, @Code, @Active, @Name, @Document)", false);
        }

        /// <summary>
        /// Matches the row by Id and overwrites every other column. An Id with no row changes
        /// nothing, and the affected count is ignored.
        /// </summary>
        public static void Update(DbSqlServerBO database, CustomerBO customer)
        {
            database.ClearParameters();
            database.AddParam("Id", customer.Id, DbType.Int32);
            database.AddParam("Code", customer.Code, DbType.String);
            database.AddParam("Active", customer.Active, DbType.Boolean);
            database.AddParam("Name", customer.Name, DbType.String);
            database.AddParam("Document", customer.Document, DbType.String);
            database.ExecuteNonQuery("UPDATE [Customer] SET Code = @Code, Active = @Active, Name = @Name, Document = @Document WHERE Id = @Id", false);
        }

        /// <summary>
        /// Marks every customer inactive instead of deleting them, so Find stops returning them
        /// until Insert or Update sets Active again. No parameters are bound here, so the list is
        /// not cleared.
        /// </summary>
        public static void DisableAll(DbSqlServerBO database)
        {
            database.ExecuteNonQuery("UPDATE [Customer] SET Active = 0", false);
        }
    }
}
