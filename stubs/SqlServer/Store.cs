// Part of the SQL Server stand-in: opens the SQLite file of each database (WAL, busy timeout)
// and creates a new database from its T-SQL script.
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    internal sealed class Store
    {
        private readonly string _dir;
        private readonly Dictionary<string, string> _scripts;

        public Store(string dir, Dictionary<string, string> scripts)
        {
            _dir = dir;
            _scripts = scripts;
            Directory.CreateDirectory(dir);
        }

        public SqliteConnection Open(string database)
        {
            var path = Path.Combine(_dir, database.ToLowerInvariant() + ".db");
            lock (this)
            {
                // A missing database is created on open, from its script when one is registered;
                // SQL Server instead refuses a connection to a missing database.
                var isNew = !File.Exists(path);
                var conn = new SqliteConnection($"Data Source={path};Pooling=False;Default Timeout=60");
                conn.Open();
                Execute(conn, "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=60000;");
                if (isNew && _scripts.TryGetValue(database, out var script))
                {
                    foreach (var statement in TSql.Split(TSql.Translate(File.ReadAllText(script))))
                        Execute(conn, statement);
                }
                return conn;
            }
        }

        private static void Execute(SqliteConnection conn, string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
    }
}
