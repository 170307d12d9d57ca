/*
 * Fetches the company record through SyncCO and replaces the local company table with it, using
 * one DbSqlServerBO transaction that is committed only after both steps succeed. GetSingle simply
 * returns the stored company rows.
 */
using Starter.Library.BO.General;
using Starter.Library.BO.Lib;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Synchronize;
using Starter.Library.DAO.General;
using System.Data;

namespace Starter.Library.CO.General
{
    public static class CompanyCO
    {
        /// <summary>
        /// Retornar dados da empresa
        /// </summary>
        /// <returns></returns>
        public static DataTable GetSingle()
        {
            return CompanyDAO.GetSingle();
        }

        public static void Sync()
        {
            CompanyBO bo = SyncCO.GetCompany();
            if (bo == null)
            {
                throw new ExceptionCO("Não foi possível carregar os dados da empresa.");
            }

            DbSqlServerBO database = new DbSqlServerBO();

            try
            {
                // The table is emptied before the insert, so it ends up holding only the row that
                // was just fetched. Any failure rolls both steps back and rethrows.
                CompanyDAO.TruncateTable(database);
                CompanyDAO.Insert(database, bo);

                database.Commit();
            }
            catch
            {
                database.Rollback();
                throw;
            }
        }
    }
}
