// Part of the SQL Server stand-in: translates the T-SQL that Starter sends into SQLite's dialect.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    internal static class TSql
    {
        private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"(\[\w+\]|\b\w+)\.\[dbo\]\.", "", I);
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", I);
            sql = Regex.Replace(sql, @"IF\s+NOT\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+sys\.indexes[^()]*\([^()]*\)[^()]*\)\s*CREATE\s+(NONCLUSTERED\s+)?INDEX", "CREATE INDEX IF NOT EXISTS", I);
            sql = Regex.Replace(sql, @"CREATE\s+NONCLUSTERED\s+INDEX", "CREATE INDEX", I);
            sql = Regex.Replace(sql, @"ALTER\s+INDEX\s+(\S+)\s+ON\s+\S+\s+REBUILD", "REINDEX $1", I);
            // Every ALTER DATABASE statement is dropped, so settings SQL Server would change are
            // ignored here.
            sql = Regex.Replace(sql, @"ALTER\s+DATABASE\s+[^;]*", "", I);
            // Any DBCC command, whatever it names, only checkpoints the WAL instead of doing what
            // SQL Server does for it.
            sql = Regex.Replace(sql, @"DBCC\s+\w+\s*\([^)]*\)", "PRAGMA wal_checkpoint(TRUNCATE)", I);
            sql = Regex.Replace(sql, @"DATEADD\s*\(\s*DAY\s*,\s*(-?\d+)\s*,\s*GETDATE\s*\(\s*\)\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime','$1 days')", I);
            sql = Regex.Replace(sql, @"convert\s*\(\s*varchar\s*\(\s*\d+\s*\)\s*,\s*getdate\s*\(\s*\)\s*,\s*121\s*\)", Now, I);
            sql = Regex.Replace(sql, @"getdate\s*\(\s*\)", Now, I);
            sql = Regex.Replace(sql, @"scope_identity\s*\(\s*\)", "last_insert_rowid()", I);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", I);
            sql = Regex.Replace(sql, @"TRUNCATE\s+TABLE", "DELETE FROM", I);
            sql = Regex.Replace(sql, @"=\s*'True'", "= 1", I);
            sql = Regex.Replace(sql, @"=\s*'False'", "= 0", I);
            sql = Regex.Replace(sql, @"'\s*\+", "' ||");
            sql = Regex.Replace(sql, @"\+\s*'", "|| '");
            sql = Regex.Replace(sql, @"\b(?:BIG)?INT(?:EGER)?\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
            return sql;
        }

        /// <summary>
        /// Statement-level forms: TOP n, UPDATE alias ... FROM table AS alias, DELETE alias FROM table AS alias ...
        /// </summary>
        public static string Statement(string sql)
        {
            var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", I);
            if (top.Success) sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;

            var update = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\S+)\s+AS\s+(\w+)\s+(WHERE\s.*)$", I);
            // Only an UPDATE or DELETE whose target is the same alias as in FROM is rewritten;
            // other joined forms that SQL Server accepts pass through unchanged.
            if (update.Success && update.Groups[1].Value == update.Groups[4].Value)
            {
                var alias = update.Groups[1].Value;
                var set = Regex.Replace(update.Groups[2].Value, $@"\b{alias}\.", "");
                sql = $"UPDATE {update.Groups[3].Value} AS {alias} SET {set} {update.Groups[5].Value}";
            }

            var delete = Regex.Match(sql, @"^\s*DELETE\s+(\w+)\s+FROM\s+(\S+)\s+AS\s+(\w+)\s+(.*)$", I);
            if (delete.Success && delete.Groups[1].Value == delete.Groups[3].Value)
            {
                var table = delete.Groups[2].Value;
                var alias = delete.Groups[1].Value;
                sql = $"DELETE FROM {table} WHERE rowid IN (SELECT {alias}.rowid FROM {table} AS {alias} {delete.Groups[4].Value})";
            }
            return sql;
        }

        /// <summary>
        /// Splits a batch on ';' outside quotes and brackets, dropping empty statements
        /// </summary>
        public static List<string> Split(string sql)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (var c in sql)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'') quote = '\'';
                else if (c == '[') quote = ']';
                else if (c == ';') { Add(result, current); continue; }
                current.Append(c);
            }
            Add(result, current);
            return result;
        }

        private static void Add(List<string> result, StringBuilder current)
        {
            var text = current.ToString().Trim();
            if (text.Length > 0) result.Add(text);
            current.Clear();
        }
    }
}
