/*
 * Serves operator records from UserDAO for selection lists and login, and replaces them from the
 * synchronization source. Authenticate picks its password check based on the configured manager
 * system. Sync disables every local user, then updates or inserts each incoming user inside one
 * DbSqlServerBO transaction.
 */
using Starter.Library.BO.Lib;
using Starter.Library.CO.Lib;
using Starter.Library.CO.Synchronize;
using Starter.Library.DAO.General;
using Starter.Shared.Helpers;
using System;
using System.Data;
using System.Linq;

namespace Starter.Library.CO.General
{
    public static class UserCO
    {
        /// <summary>
        /// The synthetic row gets Id "-1" and is inserted at index 0, so it comes first. Its other
        /// columns keep the DataTable defaults.
        /// </summary>
        public static DataTable GetActives(bool includeAllOption)
        {
            var retTable = UserDAO.GetActives();
            if (includeAllOption)
            {
                #region ADD ALL OPTION AT FIRST ROW

                var newRow       = retTable.NewRow();
                newRow["Id"]     = "-1";
                newRow["Name"]   = "(Todos os operadores)";

                retTable.Rows.InsertAt(newRow, 0);

                #endregion
            }

            return retTable;
        }

        public static DataTable GetSingle(int userId)
            => UserDAO.GetSingle(userId);

        /// <summary>
        /// userId stays 0 for Unknown and InactiveUser. It is filled with the row's Id even when
        /// InvalidPassword is returned. Only the first credential row is considered, and bool.Parse
        /// throws if Active is not boolean text.
        /// </summary>
        public static EAuthentication Authenticate(string login, string password, out int userId)
        {
            userId      = 0;
            var retTable = UserDAO.GetCredential(login);

            if (retTable.Rows.Count < 1)
                return EAuthentication.Unknown;

            if (!bool.Parse(retTable.Rows[0]["Active"].ToString()))
                return EAuthentication.InactiveUser;

            bool logged;
            // For Uniplus the stored value is a BCrypt hash checked by BCryptValidate. Otherwise
            // it is compared exactly, case included, with the Md5Encrypt output of the typed
            // password.
            if (ConfigurationCO.GetManagerInfo().Name == SyncCO.ESystem.Uniplus)
                logged = HashHelper.BCryptValidate(password, retTable.Rows[0]["Password"].ToString());
            else
                logged = string.Equals(retTable.Rows[0]["Password"].ToString(), HashHelper.Md5Encrypt(password));

            userId = Convert.ToInt32(retTable.Rows[0]["Id"]);
            if (!logged)
                return EAuthentication.InvalidPassword;

            return EAuthentication.Success;
        }

        public static void Sync()
        {
            var registers = SyncCO.GetUsers();
            // An empty source list returns here, so it never disables the local users.
            if (!registers.Any())
                return;

            var dbServer = new DbSqlServerBO();
            try
            {
                // Disabling everything first means a local user absent from registers is left
                // disabled after the commit.
                UserDAO.DisableAll(dbServer);
                foreach (var register in registers)
                {
                    if (UserDAO.Any(dbServer, register.Id))
                        UserDAO.Update(dbServer, register);
                    else
                        UserDAO.Insert(dbServer, register);
                }

                dbServer.Commit();
            }
            catch
            {
                // Rollback also undoes DisableAll, and then the original exception is rethrown to
                // the caller.
                dbServer.Rollback();
                throw;
            }
        }

        #region - ENUMS -

        /// <summary>
        /// Backed by byte, with Success as 0 and each failure reason given its own nonzero value.
        /// </summary>
        public enum EAuthentication : byte
        {
            Success         = 0,
            Unknown         = 1,
            InactiveUser    = 2,
            InvalidPassword = 3
        }

        #endregion
    }
}
