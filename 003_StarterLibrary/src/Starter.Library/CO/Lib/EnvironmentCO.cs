/*
 * Caches the terminal id, the printer settings and the signed-in user in the shared
 * EnvironmentBO.Instance, so other code reads them without going back to the INI file or the
 * database. Each Load method must run before the matching Get method, which returns only what was
 * last cached.
 */
using Starter.Library.BO.Lib;
using Starter.Library.BO.General;
using Starter.Library.CO.General;
using System;

namespace Starter.Library.CO.Lib
{
    public static class EnvironmentCO
    {
        public static void LoadTerminal()
        {
            EnvironmentBO.Instance.TerminalId = ConfigurationCO.GetTerminal();
        }

        public static string GetTerminal()
        {
            return EnvironmentBO.Instance.TerminalId;
        }

        public static void LoadPrinter()
        {
            ConfigurationBO.Printer bo = ConfigurationCO.GetPrinterInfo();
            EnvironmentBO.Instance.Printer.Name = bo.Name;
            EnvironmentBO.Instance.Printer.Active = bo.Active;
        }

        public static string GetPrinterName()
        {
            return EnvironmentBO.Instance.Printer.Name;
        }

        public static bool PrinterIsActive()
        {
            return EnvironmentBO.Instance.Printer.Active;
        }

        /// <summary>
        /// Throws ExceptionCO when the id matches no user, leaving the previous cached values
        /// untouched.
        /// </summary>
        public static void SetLoggedUser(int userId)
        {
            System.Data.DataTable dt = UserCO.GetSingle(userId);
            if (dt.Rows.Count < 1)
            {
                throw new ExceptionCO("Ocorreu um erro ao definir o usuário autenticado.");
            }

            // Convert.ToInt32, ToDecimal and ToBoolean throw on DBNull, so a null column aborts
            // partway with some fields already overwritten.
            EnvironmentBO.Instance.LoggedUser.Id = Convert.ToInt32(dt.Rows[0]["Id"]);
            EnvironmentBO.Instance.LoggedUser.Name = dt.Rows[0]["Name"].ToString();
            EnvironmentBO.Instance.LoggedUser.Discount = Convert.ToDecimal(dt.Rows[0]["Discount"]);
            EnvironmentBO.Instance.LoggedUser.CancelOperation = Convert.ToBoolean(dt.Rows[0]["CancelOperation"]);
            EnvironmentBO.Instance.LoggedUser.CancelItem = Convert.ToBoolean(dt.Rows[0]["CancelItem"]);
            EnvironmentBO.Instance.LoggedUser.IsManager = Convert.ToBoolean(dt.Rows[0]["IsManager"]);
        }

        public static UserEnvironment GetLoggedUser()
        {
            return EnvironmentBO.Instance.LoggedUser;
        }

        /// <summary>
        /// Setting Id to -1 makes HasLoggedUser return false; Name is not cleared.
        /// </summary>
        public static void CleanLoggedUser()
        {
            EnvironmentBO.Instance.LoggedUser.Id = -1;
            EnvironmentBO.Instance.LoggedUser.Discount = 0;
            EnvironmentBO.Instance.LoggedUser.CancelOperation = false;
            EnvironmentBO.Instance.LoggedUser.CancelItem = false;
            EnvironmentBO.Instance.LoggedUser.IsManager = false;
        }

        public static bool HasLoggedUser()
        {
            // Only an Id above 0 counts as signed in, so both 0 and the reset value -1 read as no
            // user.
            return EnvironmentBO.Instance.LoggedUser.Id > 0;
        }
    }
}
