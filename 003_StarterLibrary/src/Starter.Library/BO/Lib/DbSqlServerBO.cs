using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Starter.Library.BO.General;

namespace Starter.Library.BO.Lib
{
    /// <summary>
    /// Wraps one SqlConnection and at most one SqlTransaction per instance. Calls with
    /// closeConnection false share that transaction until Commit, Rollback or CloseConnection ends
    /// it.
    /// </summary>
    public sealed class DbSqlServerBO
    {
        private readonly string _strConnection;
        private readonly IList<SqlParameter> _parameters;

        private SqlConnection _sqlConnection;
        private SqlTransaction _trans;

        public DbSqlServerBO()
        {
            // Reads the "SaleConnection" entry from the application config. A missing entry makes
            // the indexer return null and this line throw.
            _strConnection = ConfigurationManager.ConnectionStrings["SaleConnection"].ConnectionString;
            _parameters = new List<SqlParameter>();
        }

        public DbSqlServerBO(string server, int port, string user, string passwd, string database)
        {
            // 1433 is the SQL Server default port and is left out. Any other port uses
            // "server,port", e.g. "Data Source=db,1500;...". Connection Timeout=5 limits the
            // connect wait to 5 seconds.
            if (port != 1433) { _strConnection = string.Format("Data Source={0},{1};Initial Catalog={2};User ID={3};Password={4};Connection Timeout=5;", server, port, database, user, passwd); }
            else { _strConnection = "Data Source=" + server + ";Initial Catalog=" + database + ";User ID=" + user + ";Password=" + passwd + ";Connection Timeout=5;"; }
            _parameters = new List<SqlParameter>();
        }
        public DbSqlServerBO(ConfigurationBO.Manager managerInfo) : this(managerInfo.Host, int.Parse(managerInfo.Port), managerInfo.User, managerInfo.Password, managerInfo.Database) { }

        /// <summary>
        /// Abre uma nova conexão com o banco de dados (se já estiver aberta, retorna a mesma
        /// referência de conexão).
        /// </summary>
        /// <returns>SqlConnection</returns>
        public SqlConnection OpenConnection()
        {
            // Built once and reused. After CloseConnection sets it to null, the next call builds a
            // new one.
            if (_sqlConnection == null) { _sqlConnection = new SqlConnection(_strConnection); }
            if (_sqlConnection.State != ConnectionState.Open)
            {
                _sqlConnection.ConnectionString = _strConnection;
                _sqlConnection.Open();
            }
            return _sqlConnection;
        }

        /// <summary>
        /// Fecha a conexão com o banco de dados caso a mesma exista.
        /// </summary>
        public void CloseConnection()
        {
            if (_sqlConnection != null && _sqlConnection.State == ConnectionState.Open) { _sqlConnection.Close(); }
            // A transaction cannot outlive its connection, so it is dropped here and the next
            // command starts a new one.
            _trans = null;
            _sqlConnection = null;
        }

        /// <summary>
        /// Abre a conexão e inicia uma transação (se já existir uma transação, retorna a mesma referência).
        /// </summary>
        public SqlTransaction BeginTransaction(IsolationLevel isolation)
        {
            OpenConnection();
            // If a transaction already exists it is returned as is, and the isolation argument is
            // ignored.
            if (_trans == null) { _trans = _sqlConnection.BeginTransaction(isolation); }
            return _trans;
        }

        /// <summary>
        /// Caso algum comando tenha sido executado em uma transação, este método executa o commit, encerra a transação e fecha a conexão.
        /// </summary>
        public void Commit()
        {
            // If the commit fails, a rollback is tried and the original error rethrown. The
            // connection is closed in every case, even when _trans is null.
            try { _trans?.Commit(); }
            catch { _trans?.Rollback(); throw; }
            finally { CloseConnection(); }
        }

        /// <summary>
        /// Caso algum comando tenha sido executado em uma transação, este método executa o rollback, encerra a transação e fecha a conexão.
        /// </summary>
        public void Rollback()
        {
            // Rollback errors are swallowed. The connection is still closed.
            try { _trans?.Rollback(); }
            catch { return; }
            finally { CloseConnection(); }
        }


        /// <summary>
        /// Destroi todos as referências de parâmetros criados anteriormente.
        /// </summary>
        public void ClearParameters() { _parameters?.Clear(); }

        /// <summary>
        /// Adiciona um parâmetro de um comando SQL a ser executado.
        /// </summary>
        /// <param name="parameterName">Nome do parâmetro.</param><param name="parameterValue">Valor do parâmetro.</param><param name="parameterType">Tipo do parâmetro.</param>
        public void AddParam(string parameterName, object parameterValue, DbType parameterType = DbType.String)
        {
            // Names stay unique in the list, so at most one earlier entry is removed and the last
            // value given for a name wins.
            for (int i = 0; i < _parameters.Count; i++)
            {
                if (_parameters[i].ParameterName == parameterName) { _parameters.Remove(_parameters[i]); }
            }
            // A null becomes an empty string for DbType.String and DBNull otherwise. For example,
            // AddParam("@name", null) sends '' rather than NULL.
            SqlParameter parameter = new SqlParameter(parameterName, TypeConvert(parameterType)) { Value = (parameterValue ?? (parameterType == DbType.String ? (object)string.Empty : DBNull.Value)) };
            _parameters.Add(parameter);
        }

        /// <summary>
        /// Executa uma query de SELECT (encapsulada com um comando Fill).
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>Um DataTable com o resultado da execução.</returns>
        public DataTable Select(string query, bool closeConnection = true)
        {
            try
            {
                using (SqlDataAdapter adapter = new SqlDataAdapter { SelectCommand = new SqlCommand(query, OpenConnection()) })
                {
                    // Opens a ReadUncommitted transaction if none exists or the previous one has
                    // finished (its Connection is then null). SqlClient rejects a command on a
                    // connection with a pending transaction unless the command is enlisted in it.
                    if (_trans == null || (_trans != null && _trans.Connection == null)) { _trans = _sqlConnection.BeginTransaction(IsolationLevel.ReadUncommitted); }
                    adapter.SelectCommand.Transaction = _trans;
                    adapter.SelectCommand.CommandTimeout = 60;
                    // Clones are added because a SqlParameter cannot be contained in two parameter
                    // collections.
                    for (int i = 0; i < _parameters.Count; i++) { adapter.SelectCommand.Parameters.Add((SqlParameter)((ICloneable)_parameters[i]).Clone()); }
                    DataTable returnValue = new DataTable();
                    adapter.Fill(returnValue);
                    return returnValue;
                }
            }
            catch { throw; }
            finally { if (closeConnection) { CloseConnection(); } }
        }

        /// <summary>
        /// Executa uma query de INSERT ou UPDATE (também pode utilizar outros comandos de ação).
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>Valor escalar do resultado do comando.</returns>
        public object ExecuteScalar(string query, bool closeConnection = true) { return ExecuteScalar(query, closeConnection, true); }

        /// <summary>
        /// Executa uma query de INSERT ou UPDATE (também pode utilizar outros comandos de ação).
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>Valor escalar do resultado do comando.</returns>
        public object ExecuteScalar(string query, bool closeConnection, bool useTransaction)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(query, OpenConnection()))
                {
                    command.CommandTimeout = 60;
                    // With useTransaction false the command is not enlisted. It only runs when no
                    // transaction is pending on this connection.
                    if (useTransaction)
                    {
                        if (_trans == null || (_trans != null && _trans.Connection == null)) { _trans = _sqlConnection.BeginTransaction(IsolationLevel.ReadUncommitted); }
                        command.Transaction = _trans;
                    }
                    for (int i = 0; i < _parameters.Count; i++) { command.Parameters.Add((SqlParameter)((ICloneable)_parameters[i]).Clone()); }
                    return command.ExecuteScalar();
                }

            }
            catch { if (closeConnection) { Rollback(); } throw; }
            finally { if (closeConnection) { if (useTransaction) { Commit(); } CloseConnection(); } }
        }

        /// <summary>
        /// Executa uma query de INSERT ou UPDATE (também pode utilizar outros comandos de ação).
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>Número de linhas afetadas.</returns>
        public int ExecuteNonQuery(string query, bool closeConnection = true) { return ExecuteNonQuery(query, closeConnection, true); }

        /// <summary>
        /// Executa uma query de INSERT ou UPDATE (também pode utilizar outros comandos de ação).
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>Número de linhas afetadas.</returns>
        public int ExecuteNonQuery(string query, bool closeConnection, bool useTransaction)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(query, OpenConnection()))
                {
                    command.CommandTimeout = 60;
                    if (useTransaction)
                    {
                        if (_trans == null || (_trans != null && _trans.Connection == null)) { _trans = _sqlConnection.BeginTransaction(IsolationLevel.ReadUncommitted); }
                        command.Transaction = _trans;
                    }
                    for (int i = 0; i < _parameters.Count; i++) { command.Parameters.Add((SqlParameter)((ICloneable)_parameters[i]).Clone()); }
                    return command.ExecuteNonQuery();
                }
            }
            catch { if (closeConnection) { Rollback(); } throw; }
            finally { if (closeConnection) { if (useTransaction) { Commit(); } CloseConnection(); } }
        }

        /// <summary>
        /// Converte o tipo do campo de tipo System.Data.DbType, para o tipo do SQL.
        /// </summary>
        /// <param name="dbType">Tipo do campo utilizado no sistema.</param>
        /// <returns>SqlDbType</returns>
        private SqlDbType TypeConvert(DbType dbType)
        {
            // Double and Currency are sent as Decimal, DateTime2 and DateTimeOffset as DateTime,
            // unsigned types as the signed type of the same width. Any unlisted type (String,
            // Guid, Single…) becomes VarChar.
            switch (dbType)
            {
                case DbType.Binary: return SqlDbType.Binary;
                case DbType.Boolean:
                case DbType.Byte: return SqlDbType.Bit;
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double: return SqlDbType.Decimal;
                case DbType.Date: return SqlDbType.Date;
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset: return SqlDbType.DateTime;
                case DbType.Int16:
                case DbType.UInt16: return SqlDbType.SmallInt;
                case DbType.Int32:
                case DbType.UInt32: return SqlDbType.Int;
                case DbType.Int64:
                case DbType.UInt64: return SqlDbType.BigInt;
                case DbType.Time: return SqlDbType.Time;
                case DbType.Xml: return SqlDbType.Xml;
                default: return SqlDbType.VarChar;
            }
        }
    }
}
