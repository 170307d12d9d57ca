/*
 * Reads and writes rows of the local [Seller] table. GetEnabled and Find each build their own
 * DbSqlServerBO. Any, Insert, Update and DisableAll run on a DbSqlServerBO that the caller passes
 * in, so several of them can be chained on one object. Any, Insert and Update clear that object's
 * parameters first, because it may still hold parameters from an earlier call.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.Persons;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.Persons
{
    internal static class SellerDAO
    {
        /// <summary>
        /// Returns the Id and Name of every active seller, with no row limit, unlike Find.
        /// </summary>
        public static DataTable GetEnabled()
        {
            var database = new DbSqlServerBO();
            return database.Select("SELECT Id, Name FROM [Seller] WHERE Active = 1", true);
        }

        /// <summary>
        /// Returns at most 50 active sellers. An empty filter string disables its condition. Code
        /// matches exactly and Name as a substring, so Find("7", "") returns only the active seller
        /// whose Code is "7".
        /// </summary>
        public static DataTable Find(string filterCode, string filterName)
        {
            var database = new DbSqlServerBO();
            database.AddParam("Code", filterCode, DbType.String);
            database.AddParam("Name", filterName, DbType.String);

            var query = new StringBuilder();
            query.Append("SELECT TOP 50 Id, Code, Name FROM [Seller] ");
            query.Append("WHERE Active = 1 ");
            query.Append("AND (Code = @Code OR @Code = '') ");
            query.Append("AND (Name LIKE '%'+ @Name +'%' OR @Name = '')");
            return database.Select(query.ToString(), true);
        }

        /// <summary>
        /// Returns true when a seller with this Id exists, based on the scalar result being null
        /// when no row matches.
        /// </summary>
        public static bool Any(DbSqlServerBO database, int sellerId)
        {
            database.ClearParameters();
            database.AddParam("Id", sellerId, DbType.Int32);
            return database.ExecuteScalar("SELECT 1 FROM [Seller] WHERE Id = @Id", false) != null;
        }

        /// <summary>
        /// Writes seller.Id explicitly, so the Id must not already be present; Any can check that
        /// first.
        /// </summary>
        public static void Insert(DbSqlServerBO database, SellerBO seller)
        {
            database.ClearParameters();
            database.AddParam("Id", seller.Id, DbType.Int32);
            database.AddParam("Active", seller.Active, DbType.Boolean);
            database.AddParam("Code", seller.Code, DbType.String);
            database.AddParam("Name", seller.Name, DbType.String);
            database.ExecuteNonQuery("INSERT INTO [Seller] (Id, Active, Code, Name) VALUES (@Id, @Active, @Code, @Name)", false);
        }

        /// <summary>
        /// Matches the row by Id and overwrites Active, Code and Name. An unknown Id changes
        /// nothing.
        /// </summary>
        public static void Update(DbSqlServerBO database, SellerBO seller)
        {
            database.ClearParameters();
            database.AddParam("Id", seller.Id, DbType.Int32);
            database.AddParam("Active", seller.Active, DbType.Boolean);
            database.AddParam("Code", seller.Code, DbType.String);
            database.AddParam("Name", seller.Name, DbType.String);
            database.ExecuteNonQuery("UPDATE [Seller] SET Active = @Active, Code = @Code, Name = @Name WHERE Id = @Id", false);
        }

        /// <summary>
        /// Marks every seller inactive without deleting rows. GetEnabled and Find skip them until
        /// Insert or Update sets Active again.
        /// </summary>
        public static void DisableAll(DbSqlServerBO database)
        {
            database.ExecuteNonQuery("UPDATE [Seller] SET Active = 0", false);
        }
    }
}
