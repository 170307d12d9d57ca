/*
 * Stores and reads string values in the Internal table, keyed by an EInternal value saved as a
 * 16-bit integer. GetValue reads through its own database object. Any, Insert and Update take the
 * caller's object, so a caller can check whether a key exists and then insert or update it.
 */
using Starter.Library.BO.Lib;
using System.Data;
using static Starter.Library.CO.General.InternalCO;

namespace Starter.Library.DAO.General
{
    internal static class InternalDAO
    {
        public static DataTable GetValue(EInternal key)
        {
            var db = new DbSqlServerBO();

            // The enum is cast to short to match the Int16 parameter. A key with no row gives an
            // empty table.
            db.AddParam("Key", (short)key, DbType.Int16);

            return db.Select("SELECT [Value] From [Internal] WHERE [Key] = @Key");
        }

        public static bool Any(DbSqlServerBO database, EInternal key)
        {
            database.AddParam("Key", (short)key, DbType.Int16);

            // A null scalar means no row matched, so the key is absent.
            return database.ExecuteScalar("SELECT 1 FROM [Internal] WHERE [Key] = @Key", false) != null;
        }

        public static void Insert(DbSqlServerBO database, EInternal key, string value)
        {
            database.ClearParameters();

            database.AddParam("Key", (short)key, DbType.Int16);
            database.AddParam("Value", value, DbType.String);

            database.ExecuteNonQuery("INSERT INTO [Internal] ([Key], [Value]) VALUES (@Key, @Value)", false);
        }

        public static void Update(DbSqlServerBO database, EInternal key, string value)
        {
            database.ClearParameters();

            database.AddParam("Key", (short)key, DbType.Int16);
            database.AddParam("Value", value, DbType.String);

            database.ExecuteNonQuery("UPDATE [Internal] SET [Value] = @Value WHERE [Key] = @Key", false);
        }
    }
}
