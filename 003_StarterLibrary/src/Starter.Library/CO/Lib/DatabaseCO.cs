using Starter.Library.BO.Lib;
using System;
using System.Data;
using System.Text;

namespace Starter.Library.CO.Lib
{
    /// <summary>
    /// Classe de controle do banco de dados local
    /// </summary>
    public static class DatabaseCO
    {
        /// <summary>
        /// Método para testar a conexão com a base de dados
        /// </summary>
        /// <returns></returns>
        public static bool TestConnection()
        {
            // Try/catch para impedir que a exceção chegue na tela
            try
            {
                // Instancia objeto de negocio
                DbSqlServerBO database = new DbSqlServerBO();

                database.OpenConnection();
                database.ExecuteNonQuery("SELECT 1 + 1 AS result", true, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Método para criar os indices na base de dados (compatibiliza versões)
        /// </summary>
        /// <param name="database">database</param>
        public static void UpdateIndex(DbSqlServerBO database)
        {
            string cmd = @"
            IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID('[dbo].[Operation]') AND name = 'IX_Operation_CreatedDate')
            CREATE NONCLUSTERED INDEX [IX_Operation_CreatedDate] ON [dbo].[Operation]([CreatedDate])";
            database.ExecuteNonQuery(cmd, false, false);

            cmd = @"
            IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID('[dbo].[OperationDetail]') AND name = 'IX_OperationDetail_OperationId')
            CREATE NONCLUSTERED INDEX [IX_OperationDetail_OperationId] ON [dbo].[OperationDetail]([OperationId])";
            database.ExecuteNonQuery(cmd, false, false);

            cmd = @"
            IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID('[dbo].[OperationPayment]') AND name = 'IX_OperationPayment_OperationId')
            CREATE NONCLUSTERED INDEX [IX_OperationPayment_OperationId] ON [dbo].[OperationPayment]([OperationId])";
            database.ExecuteNonQuery(cmd, true, false);
        }

        /// <summary>
        /// Informações de índices do banco de dados
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="databaseName">nome da base de dados</param>
        /// <param name="percent">percentual do índice</param>
        /// <returns></returns>
        public static DataTable GetFragmentedIndex(DbSqlServerBO database, string databaseName, double percent)
        {
            database.AddParam("databaseName", databaseName, DbType.String);
            database.AddParam("percent", percent, DbType.Double);

            StringBuilder cmd = new StringBuilder();

            cmd.Append("SELECT t3.NAME AS table_name, t2.NAME AS index_name, t1.avg_fragmentation_in_percent AS fragment_percent, t1.page_count ");
            cmd.Append("FROM sys.dm_db_index_physical_stats(DB_ID(@databaseName), NULL, NULL, NULL, NULL) AS t1 ");
            cmd.AppendFormat("INNER JOIN {0}.SYS.INDEXES AS t2 ON t1.object_id = t2.object_id AND t1.index_id = t2.index_id ", QuoteName(databaseName));
            cmd.AppendFormat("INNER JOIN {0}.SYS.sysobjects AS t3 ON t1.object_id = t3.id ", QuoteName(databaseName));
            cmd.Append("WHERE t1.avg_fragmentation_in_percent > @percent AND t2.index_id > 0 ");
            cmd.Append("ORDER BY avg_fragmentation_in_percent DESC");

            return database.Select(cmd.ToString(), false);
        }

        /// <summary>
        /// Reconstrução/recriação de índices fragmentados
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="databaseName">nome da base de dados</param>
        /// <param name="indexName">nome do índice</param>
        /// <param name="tableName">nome da tabela</param>
        public static void DefragIndex(DbSqlServerBO database, string databaseName, string indexName, string tableName)
        {
            string cmd = string.Format(@"USE {0} ALTER INDEX {1} ON {2} REBUILD", QuoteName(databaseName), QuoteName(indexName), QuoteName(tableName));
            database.ExecuteNonQuery(cmd, false);
        }

        /// <summary>
        /// Redução do tamanho do arquivo de log da base de dados
        /// </summary>
        /// <param name="database">database</param>
        /// <param name="databaseName">nome da base de dados</param>
        public static void ShrinkDatabase(DbSqlServerBO database, string databaseName)
        {
            string cmd = string.Format("ALTER DATABASE {0} SET RECOVERY SIMPLE ", QuoteName(databaseName));
            database.ExecuteNonQuery(cmd, false, false);

            cmd = string.Format("USE {0}; DBCC SHRINKFILE({1}, {2}) ", QuoteName(databaseName), QuoteName(databaseName + "_Log"), 1);
            database.ExecuteNonQuery(cmd, true, false);
        }

        /// <summary>
        /// Versão do servidor de base de dados
        /// </summary>
        public static string GetServerVersion()
        {
            DbSqlServerBO database = new DbSqlServerBO();
            try
            {
                string version = database.OpenConnection().ServerVersion.Split('.')[0];
                switch (int.Parse(version))
                {
                    case 12: return "SQL Server 2014";
                    case 13: return "SQL Server 2016";
                    case 14: return "SQL Server 2017";
                    case 15: return "SQL Server 2019";
                    case 16: return "SQL Server 2022";
                    default: return "Não registrada";
                }
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                database?.CloseConnection();
            }
        }

        /// <summary>
        /// Delimita um identificador SQL Server entre colchetes
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
