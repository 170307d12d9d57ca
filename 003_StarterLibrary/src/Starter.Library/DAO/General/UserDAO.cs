/*
 * Reads and maintains rows of the User table. Each read method creates its own DbSqlServerBO and
 * returns a DataTable. Any, Insert, Update and DisableAll run on the caller's object, so a caller
 * can disable all users and then, for each incoming user, call Any to choose between Insert and
 * Update.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Lib;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.General
{
    internal static class UserDAO
    {
        /// <summary>
        /// Returns only active users, ordered by name.
        /// </summary>
        public static DataTable GetActives()
        {
            var db = new DbSqlServerBO();

            return db.Select("SELECT Id, Name FROM [User] WHERE Active = 1 ORDER BY Name");
        }

        /// <summary>
        /// Returns an empty table when no user has this id. The row includes the password and the
        /// permission flags.
        /// </summary>
        public static DataTable GetSingle(int userId)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Id", userId, DbType.Int32);

            return db.Select("SELECT Id, Active, [Login], Name, Discount, [Password], CancelOperation, CancelItem, IsManager FROM [User] WHERE Id = @Id");
        }

        /// <summary>
        /// The login is bound without an explicit DbType, so AddParam picks the type. Only Id,
        /// Active and Password are returned, and an unknown login gives no row.
        /// </summary>
        public static DataTable GetCredential(string login)
        {
            var db = new DbSqlServerBO();

            db.AddParam("Login", login);

            return db.Select("SELECT Id, Active, [Password] FROM [User] WHERE [Login] = @Login");
        }

        public static bool Any(DbSqlServerBO database, int userId)
        {
            // Clears parameters left by earlier statements on the shared object so they do not
            // clash with @Id.
            database.ClearParameters();

            database.AddParam("Id", userId, DbType.Int32);

            return database.ExecuteScalar("SELECT 1 FROM [User] WHERE Id = @Id", false) != null;
        }

        public static void Insert(DbSqlServerBO database, UserBO user)
        {
            // Clearing first keeps the @Id bound by a preceding Any call out of this statement.
            // The caller's Id is written explicitly.
            database.ClearParameters();

            database.AddParam("Id", user.Id, DbType.Int32);
            database.AddParam("Active", user.Active, DbType.Boolean);
            database.AddParam("Login", user.Login, DbType.String);
            database.AddParam("Name", user.Name, DbType.String);
            database.AddParam("Discount", user.Discount, DbType.Decimal);
            database.AddParam("Password", user.Password, DbType.String);
            database.AddParam("CancelOperation", user.CancelOperation, DbType.Boolean);
            database.AddParam("CancelItem", user.CancelItem, DbType.Boolean);
            database.AddParam("IsManager", user.IsManager, DbType.Boolean);

            var query = new StringBuilder();

            query.Append("INSERT INTO [User] (Id, Active, Login, Name, Discount, Password, CancelOperation, CancelItem, IsManager) ");
            query.Append("VALUES (@Id, @Active, @Login, @Name, @Discount, @Password, @CancelOperation, @CancelItem, @IsManager)");

            database.ExecuteNonQuery(query.ToString(), false);
        }

        public static void Update(DbSqlServerBO database, UserBO user)
        {
            // Every column except Id is overwritten from the user object. If no row has that Id,
            // nothing changes.
            database.ClearParameters();

            database.AddParam("Id", user.Id, DbType.Int32);
            database.AddParam("Active", user.Active, DbType.Boolean);
            database.AddParam("Login", user.Login, DbType.String);
            database.AddParam("Name", user.Name, DbType.String);
            database.AddParam("Discount", user.Discount, DbType.Decimal);
            database.AddParam("Password", user.Password, DbType.String);
            database.AddParam("CancelOperation", user.CancelOperation, DbType.Boolean);
            database.AddParam("CancelItem", user.CancelItem, DbType.Boolean);
            database.AddParam("IsManager", user.IsManager, DbType.Boolean);

            var query = new StringBuilder();

            query.Append("UPDATE [User] SET ");
            query.Append("Active = @Active, Login = @Login, Name = @Name, Discount = @Discount, Password = @Password, ");
            query.Append("CancelOperation = @CancelOperation, CancelItem = @CancelItem, IsManager = @IsManager ");
            query.Append("WHERE Id = @Id");

            database.ExecuteNonQuery(query.ToString(), false);
        }

        public static void DisableAll(DbSqlServerBO database)
        {
            // Deactivates every user instead of deleting rows, so the INNER JOIN from Operation to
            // User in OperationDAO still finds each user.
            database.ExecuteNonQuery("UPDATE [User] SET Active = 0", false);
        }
    }
}
