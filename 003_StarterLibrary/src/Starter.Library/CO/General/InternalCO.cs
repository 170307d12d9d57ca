/*
 * Keeps key-value entries in a database table, keyed by EInternal. GetValue Base64-decodes the
 * Value column of the first row returned. InsertOrUpdate Base64-encodes before writing and chooses
 * between update and insert inside one transaction, so entries must be read and written through
 * this pair.
 */
using Starter.Library.BO.Lib;
using Starter.Library.DAO.General;
using Starter.Shared.Helpers;
using System.Data;

namespace Starter.Library.CO.General
{
    /// <summary>
    /// Classe de controle de informações internas
    /// </summary>
    public static class InternalCO
    {
        /// <summary>
        /// Tipos de informações para decodificar
        /// </summary>
        public enum EInternal : byte
        {
            /// <summary>
            /// These numbers are the keys passed to InternalDAO; no member uses 4 or 5.
            /// </summary>
            Version = 1,
            License = 2,
            StatusLink = 3,
            LastRemoteSync = 6,
            LastLocalSync = 7,
            LastProductSync = 8,
            LastCustomerSync = 9,
            LastCodeSync = 10,
        }

        /// <summary>
        /// Retorna o valor decodificado
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetValue(EInternal key)
        {
            DataTable dt = InternalDAO.GetValue(key);
            // No row, or a null or empty Value, yields string.Empty. DBNull.ToString() returns an
            // empty string, so a null column takes that same path.
            if (dt.Rows.Count > 0)
            {
                string value = dt.Rows[0]["Value"].ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    return HashHelper.Base64Decode(value);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Inclusão/atualização de informação convertendo em Hash
        /// </summary>
        public static void InsertOrUpdate(EInternal key, string value)
        {
            DbSqlServerBO database = new DbSqlServerBO();

            try
            {
                // A null or empty value is stored as an empty string rather than encoded.
                string internalValue = string.IsNullOrEmpty(value) ? string.Empty : HashHelper.Base64Encode(value);

                // Grava informação para o servidor
                if (InternalDAO.Any(database, key))
                {
                    // The existence check and the write use the same database object, so they
                    // commit or roll back together.
                    InternalDAO.Update(database, key, internalValue);
                }
                else
                {
                    InternalDAO.Insert(database, key, internalValue);
                }

                database.Commit();
            }
            catch
            {
                database.Rollback();
                throw;
            }
            finally
            {
                // Closes the connection whether the commit succeeded or the rollback rethrew.
                database.CloseConnection();
            }
        }
    }
}
