/*
 * Reads and writes the single company record in the Company table. GetSingle opens its own
 * database object for a standalone read. Insert and TruncateTable work on a database object the
 * caller passes in, so a caller can empty the table and then insert a replacement company through
 * that same object.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Lib;
using System.Data;
using System.Text;

namespace Starter.Library.DAO.General
{
    internal static class CompanyDAO
    {
        /// <summary>
        /// Returns at most one row. An empty table gives a DataTable with no rows, so callers must
        /// check the row count before reading any column.
        /// </summary>
        public static DataTable GetSingle()
        {
            var db = new DbSqlServerBO();

            var query = @"SELECT TOP 1 Id, Name, Document, Email, Phone, PostalCode, Street, Number, Complement, 
                          District, City, [State] FROM [Company]";

            return db.Select(query);
        }

        public static void Insert(DbSqlServerBO database, CompanyBO company)
        {
            // Clears parameters left on the shared object by earlier statements, so only this
            // insert's twelve parameters are bound.
            database.ClearParameters();

            // The Id comes from the company object and is written as given.
            database.AddParam("Id", company.Id, DbType.Int32);
            database.AddParam("Name", company.Name, DbType.String);
            database.AddParam("Document", company.Document, DbType.String);
            database.AddParam("Email", company.Email, DbType.String);
            database.AddParam("Phone", company.Phone, DbType.String);
            database.AddParam("PostalCode", company.PostalCode, DbType.String);
            database.AddParam("Street", company.Street, DbType.String);
            database.AddParam("Number", company.Number, DbType.String);
            database.AddParam("Complement", company.Complement, DbType.String);
            database.AddParam("District", company.District, DbType.String);
            database.AddParam("City", company.City, DbType.String);
            database.AddParam("State", company.State, DbType.String);

            var query = new StringBuilder();

            query.Append("INSERT INTO [Company] (Id, Name, Document, Email, Phone, PostalCode, Street, Number, Complement, District, City, [State]) ");
            query.Append("VALUES (@Id, @Name, @Document, @Email, @Phone, @PostalCode, @Street, @Number, @Complement, @District, @City, @State)");

            database.ExecuteNonQuery(query.ToString(), false);
        }

        public static void TruncateTable(DbSqlServerBO database)
        {
            // Removes every row in one statement and binds no parameters.
            database.ExecuteNonQuery("TRUNCATE TABLE [Company]", false);
        }
    }
}
