using System.Data;
using Npgsql;
using Starter.Library.BO.General;

namespace Starter.Library.BO.Lib
{
    /// <summary>
    /// Holds one connection and one parameter list as instance state, so an instance serves one
    /// caller at a time.
    /// </summary>
    internal sealed class DbPostgresBO
    {
        private readonly string _strConnection;
        private readonly NpgsqlParameterCollection _parameters;

        private NpgsqlConnection _sqlConnection;

        public DbPostgresBO(string server, int port, string user, string passwd, string database)
        {
            // The throwaway command only supplies an NpgsqlParameterCollection. Parameters are
            // copied by name and value into each real command, since a parameter can belong to
            // only one collection.
            _parameters = new NpgsqlCommand().Parameters;
            // Example: host "db", port 5432, database "x" gives "Server=db;Port=5432;User
            // Id=...;Password=...;Database=x;".
            _strConnection = string.Format("Server={0};Port={1};User Id={2};Password={3};Database={4};", server, port, user, passwd, database);
        }
        /// <summary>
        /// The database is fixed to "unico" and managerInfo.Database is not used.
        /// </summary>
        public DbPostgresBO(ConfigurationBO.Manager managerInfo) : this(managerInfo.Host, int.Parse(managerInfo.Port), managerInfo.User, managerInfo.Password, "unico") { }

        /// <summary>
        /// Abre uma nova conexão com o banco de dados (se já estiver aberta, retorna a mesma
        /// referência de conexão).
        /// </summary>
        /// <returns>NpgsqlConnection</returns>
        public NpgsqlConnection OpenConnection()
        {
            // Built once and reused. After CloseConnection sets it to null, the next call builds a
            // new connection object.
            if (_sqlConnection == null) { _sqlConnection = new NpgsqlConnection(_strConnection); }
            if (_sqlConnection.State != ConnectionState.Open)
            {
                // The connection string can only be assigned while the connection is not open,
                // which holds inside this branch.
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
            // The reference is dropped even if the connection was not open, so the next
            // OpenConnection always starts from a fresh object.
            if (_sqlConnection != null && _sqlConnection.State == ConnectionState.Open) { _sqlConnection.Close(); }
            _sqlConnection = null;
        }

        /// <summary>
        /// Destroi todos as referências de parâmetros criados anteriormente.
        /// </summary>
        public void ClearParameters() { _parameters?.Clear(); }

        /// <summary>
        /// Adiciona um parâmetro de um comando SQL a ser executado.
        /// </summary>
        /// <param name="parameterName">Nome do parâmetro.</param><param name="parameterValue">Valor do parâmetro.</param>
        public void AddParameter(string parameterName, object parameterValue) { _parameters.Add(new NpgsqlParameter(parameterName, parameterValue)); }

        /// <summary>
        /// Executa uma query de SELECT (encapsulada com um comando Load) e retorna o resultado do comando.
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>DataTable com o resultado da query.</returns>
        public DataTable Select(string query, bool closeConnection)
        {
            // Parameters persist until ClearParameters, so every execution sends all parameters
            // added since the last clear. With closeConnection the connection closes in finally
            // even on failure.
            try
            {
                using (NpgsqlCommand command = new NpgsqlCommand(query, OpenConnection()))
                {
                    // Each command may run up to 60 seconds before timing out.
                    command.CommandTimeout = 60;
                    foreach (NpgsqlParameter parameter in _parameters) { command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value)); }
                    DataTable result = new DataTable();
                    // Load reads every row before the reader is disposed, so the table stays
                    // usable after the connection closes.
                    using (NpgsqlDataReader reader = command.ExecuteReader()) { result.Load(reader); }
                    return result;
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
        public object ExecuteScalar(string query, bool closeConnection)
        {
            try
            {
                using (NpgsqlCommand command = new NpgsqlCommand(query, OpenConnection())) 
                { 
                    command.CommandTimeout = 60; 
                    foreach (NpgsqlParameter parameter in _parameters) { command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value)); }
                    // Returns the first column of the first row, or null when the query yields no
                    // rows.
                    return command.ExecuteScalar(); 
                }
            }
            catch { throw; }
            finally { if (closeConnection) { CloseConnection(); } }
        }

        /// <summary>
        /// Executa uma query de INSERT ou UPDATE (também pode utilizar outros comandos de ação).
        /// </summary>
        /// <param name="query">Comando SQL a ser executado.</param><param name="closeConnection">Define se a conexão deve ser fechada após a execução do comando.</param>
        /// <returns>Número de linhas afetadas.</returns>
        public int ExecuteNonQuery(string query, bool closeConnection)
        {
            try
            {
                using (NpgsqlCommand command = new NpgsqlCommand(query, OpenConnection()))
                {
                    command.CommandTimeout = 60;
                    foreach (NpgsqlParameter parameter in _parameters) { command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value)); }
                    return command.ExecuteNonQuery();
                }
            }
            catch { throw; }
            finally { if (closeConnection) { CloseConnection(); } }
        }
    }
}
