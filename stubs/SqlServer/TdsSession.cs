// Part of the SQL Server stand-in: one TDS 7.4 client connection (pre-login, login, SQL batches,
// sp_executesql, transactions, bulk load), answered from the SQLite file of the current database.
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    internal sealed class TdsSession
    {
        private readonly TcpClient _client;
        private readonly Store _store;
        private NetworkStream _stream;
        private SqliteConnection _db;
        private string _database = "master";
        private string _loginDatabase = "master";
        private int _packetSize = 4096;
        private bool _inTransaction;
        private bool _writing;
        private long _transactionId;
        private string _bulkTable;

        public TdsSession(TcpClient client, Store store)
        {
            _client = client;
            _store = store;
        }

        public void Run()
        {
            try
            {
                _stream = _client.GetStream();
                while (true)
                {
                    var (type, status, payload) = ReadMessage();
                    if (payload == null) break;
                    var response = new TdsWriter();
                    // Status 0x18 covers both reset flags, and this stub treats both as a full
                    // reset that rolls back any open transaction, whereas SQL Server keeps the
                    // transaction when only the skip-transaction reset flag is set.
                    if ((status & 0x18) != 0) ResetConnection(response);
                    switch (type)
                    {
                        case 0x12: PreLogin(response); break;
                        case 0x10: Login(payload, response); break;
                        case 0x01: var headers = AllHeaders(payload); Batch(Encoding.Unicode.GetString(payload, headers, payload.Length - headers), response); break;
                        case 0x03: Rpc(payload, response); break;
                        case 0x0E: TransactionRequest(payload, response); break;
                        case 0x07: BulkLoad(payload, response); break;
                        case 0x06: response.Done(0xFD, 0x20, 0); break;
                        default: throw new InvalidOperationException($"TDS packet type {type} not handled");
                    }
                    Send(response);
                }
            }
            catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException) { }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            finally
            {
                Rollback();
                _db?.Dispose();
                _client.Dispose();
            }
        }

        #region Packets

        private (byte, byte, byte[]) ReadMessage()
        {
            var body = new MemoryStream();
            byte type = 0, firstStatus = 0, status;
            var first = true;
            do
            {
                var header = new byte[8];
                if (!ReadExactly(header)) return (0, 0, null);
                type = header[0];
                status = header[1];
                if (first) { firstStatus = status; first = false; }
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(data)) return (0, 0, null);
                body.Write(data);
            }
            while ((status & 0x01) == 0);
            return (type, firstStatus, body.ToArray());
        }

        private bool ReadExactly(byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = _stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(TdsWriter response)
        {
            var data = response.ToArray();
            var max = _packetSize - 8;
            byte id = 1;
            for (var offset = 0; offset == 0 || offset < data.Length; offset += max)
            {
                var length = Math.Min(max, data.Length - offset);
                var last = offset + length >= data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // The SPID bytes of the header stay zero here, while SQL Server fills them with
                // the session's process id.
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, length);
                _stream.Write(packet);
                if (data.Length == 0) break;
            }
        }

        private static int AllHeaders(byte[] payload) => payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;

        #endregion

        #region Login

        private void PreLogin(TdsWriter response)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            var offset = values.Length * 5 + 1;
            for (var i = 0; i < values.Length; i++)
            {
                response.Byte((byte)i);
                response.Byte((byte)(offset >> 8)); response.Byte((byte)offset);
                response.Byte(0); response.Byte((byte)values[i].Length);
                offset += values[i].Length;
            }
            response.Byte(0xFF);
            foreach (var value in values) response.Bytes(value);
        }

        /// <summary>
        /// This stub accepts any login name and password, unlike SQL Server, which checks the
        /// credentials and answers a failed login with an error.
        /// </summary>
        private void Login(byte[] p, TdsWriter response)
        {
            var requested = BitConverter.ToInt32(p, 8);
            var database = LoginString(p, 68);
            if (!string.IsNullOrEmpty(database)) UseDatabase(database);
            _loginDatabase = _database;

            response.EnvChange(1, _database, "master");
            response.Byte(0xE3); response.UShort(8); response.Byte(7); response.Byte(5); response.Bytes(TdsWriter.Collation); response.Byte(0);
            response.EnvChange(2, "us_english", "");
            var name = "Microsoft SQL Server";
            response.Byte(0xAD); response.UShort((ushort)(10 + name.Length * 2));
            response.Byte(1); response.Bytes(new byte[] { 0x74, 0, 0, 4 });
            response.BVarChar(name); response.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            if (requested >= 512 && requested <= 32767) _packetSize = requested;
            response.EnvChange(4, _packetSize.ToString(), "4096");
            response.Done(0xFD, 0, 0);
        }

        private static string LoginString(byte[] p, int position)
        {
            int offset = BitConverter.ToUInt16(p, position), length = BitConverter.ToUInt16(p, position + 2);
            return Encoding.Unicode.GetString(p, offset, length * 2);
        }

        private void UseDatabase(string name)
        {
            name = name.Trim('[', ']');
            if (_db != null && string.Equals(name, _database, StringComparison.OrdinalIgnoreCase)) return;
            Rollback();
            _db?.Dispose();
            _db = _store.Open(name);
            _database = name;
        }

        private void ResetConnection(TdsWriter response)
        {
            // This reset only rolls back and returns to the login database, while SQL Server also
            // restores session settings and drops the session's temporary objects.
            Rollback();
            _inTransaction = false;
            if (!string.Equals(_database, _loginDatabase, StringComparison.OrdinalIgnoreCase)) UseDatabase(_loginDatabase);
            response.Byte(0xE3); response.UShort(3); response.Byte(18); response.Byte(0); response.Byte(0);
        }

        #endregion

        #region Transactions

        private void TransactionRequest(byte[] p, TdsWriter response)
        {
            var pos = AllHeaders(p);
            var request = BitConverter.ToUInt16(p, pos);
            var descriptor = BitConverter.GetBytes(_transactionId);
            switch (request)
            {
                case 5: // begin
                    Rollback();
                    _inTransaction = true;
                    descriptor = BitConverter.GetBytes(++_transactionId);
                    response.Byte(0xE3); response.UShort(11); response.Byte(8); response.Byte(8); response.Bytes(descriptor); response.Byte(0);
                    break;
                case 7: // commit
                    Commit();
                    _inTransaction = false;
                    response.Byte(0xE3); response.UShort(11); response.Byte(9); response.Byte(0); response.Byte(8); response.Bytes(descriptor);
                    break;
                case 8: // rollback
                    Rollback();
                    _inTransaction = false;
                    response.Byte(0xE3); response.UShort(11); response.Byte(10); response.Byte(0); response.Byte(8); response.Bytes(descriptor);
                    break;
            }
            response.Done(0xFD, 0, 0);
        }

        /// <summary>
        /// SQLite's write lock is taken at the first write of a transaction, so read-only transactions never block.
        /// </summary>
        private void BeforeWrite()
        {
            if (!_inTransaction || _writing) return;
            Execute("BEGIN IMMEDIATE");
            _writing = true;
        }

        private void Commit()
        {
            if (_writing) Execute("COMMIT");
            _writing = false;
        }

        private void Rollback()
        {
            if (_writing) Execute("ROLLBACK");
            _writing = false;
        }

        private void Execute(string sql)
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        #endregion

        #region Requests

        private void Batch(string sql, TdsWriter response)
        {
            // Only SQLite errors become an error token here; any other exception leaves the batch
            // and ends the session in Run, whereas SQL Server reports the error and keeps the
            // connection.
            try
            {
                var bulkQuery = Regex.Match(sql, @"^select @@trancount; SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", RegexOptions.IgnoreCase);
                if (bulkQuery.Success) { BulkCopyQuery(bulkQuery.Groups[1].Value, response); return; }

                // The column list and options after the table name are ignored here, and rows take
                // their columns from the later COLMETADATA token, whereas SQL Server reads them
                // from this statement.
                var insertBulk = Regex.Match(sql, @"^\s*insert\s+bulk\s+(.+?)\s*\(", RegexOptions.IgnoreCase);
                if (insertBulk.Success)
                {
                    _bulkTable = TableName(insertBulk.Groups[1].Value);
                    response.Done(0xFD, 0, 0);
                    return;
                }

                ExecuteStatements(sql, null, response, 0xFD);
                response.Done(0xFD, 0, 0);
            }
            catch (SqliteException ex) { response.Error(ex.Message, 0xFD); }
        }

        private void Rpc(byte[] p, TdsWriter response)
        {
            try
            {
                var reader = new TdsReader(p, AllHeaders(p));
                var nameLength = reader.UShort();
                var procedure = nameLength == 0xFFFF ? "sp_executesql#" + reader.UShort() : reader.Unicode(nameLength);
                reader.UShort();
                var parameters = new List<(string Name, object Value)>();
                while (!reader.End && reader.Peek() != 0xFF && reader.Peek() != 0xFE)
                {
                    var name = reader.Unicode(reader.Byte());
                    reader.Byte();
                    var type = reader.TypeInfo();
                    parameters.Add((name, reader.Value(type)));
                }
                // Only sp_executesql can run in this stub; SQL Server executes any stored
                // procedure called by name.
                if (!procedure.StartsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
                    throw new InvalidOperationException($"Procedure {procedure} not supported by the stand-in.");

                // The parameter declaration string is skipped unchecked, the return status is
                // always 0 and no output parameter values are sent back, unlike SQL Server, which
                // parses the declarations and returns output values.
                ExecuteStatements((string)parameters[0].Value, parameters.Skip(2).ToList(), response, 0xFF);
                response.Byte(0x79); response.Int(0);
                response.Done(0xFE, 0, 0);
            }
            catch (Exception ex) when (ex is SqliteException or InvalidOperationException) { response.Error(ex.Message, 0xFE); }
        }

        private void ExecuteStatements(string sql, List<(string Name, object Value)> parameters, TdsWriter response, byte doneToken)
        {
            var use = Regex.Match(sql, @"^\s*USE\s+(\[[^\]]+\]|\w+)\s*;?", RegexOptions.IgnoreCase);
            if (use.Success)
            {
                UseDatabase(use.Groups[1].Value);
                // The old value sent is the new database name, while SQL Server reports the
                // database that was in use before.
                response.EnvChange(1, _database, _database);
                sql = sql.Substring(use.Length);
            }
            if (_db == null) UseDatabase(_database);

            foreach (var statement in TSql.Split(TSql.Translate(sql)).Select(TSql.Statement))
            {
                if (Regex.IsMatch(statement, @"^\s*(INSERT|UPDATE|DELETE|CREATE|DROP|ALTER|REINDEX)\b", RegexOptions.IgnoreCase)) BeforeWrite();
                // This answer is only ever 0 or 1, unlike SQL Server, where @@trancount counts
                // nested transaction levels.
                if (Regex.IsMatch(statement, @"^\s*SELECT\s+@@trancount\s*$", RegexOptions.IgnoreCase))
                {
                    response.Result(new[] { new Column("", "INT") }, new List<object[]> { new object[] { _inTransaction ? 1L : 0L } }, doneToken);
                    continue;
                }
                // The stub returns only the column names and never any rows here, whereas SQL
                // Server returns the actual index statistics.
                if (statement.Contains("sys.dm_db_index_physical_stats", StringComparison.OrdinalIgnoreCase))
                {
                    var names = Regex.Matches(statement.Substring(0, statement.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase)), @"\bAS\s+(\w+)|\.(\w+)\s*$", RegexOptions.IgnoreCase);
                    var columns = names.Select(m => new Column(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, "NVARCHAR")).ToArray();
                    response.Result(columns, new List<object[]>(), doneToken);
                    continue;
                }

                using var cmd = _db.CreateCommand();
                cmd.CommandText = statement;
                foreach (var (name, value) in parameters ?? new List<(string, object)>())
                {
                    if (statement.Contains(name, StringComparison.OrdinalIgnoreCase)) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }
                using var reader = cmd.ExecuteReader();
                if (reader.FieldCount == 0)
                {
                    response.Done(doneToken, 0x11, Math.Max(reader.RecordsAffected, 0));
                    continue;
                }
                var schema = reader.GetSchemaTable();
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                var result = new Column[reader.FieldCount];
                var tables = new Dictionary<string, Column[]>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < result.Length; i++) result[i] = new Column(reader.GetName(i), DeclaredType(schema, i, rows, tables));
                response.Result(result, rows, doneToken);
            }
        }

        /// <summary>
        /// The declared type of a table column, or for a computed column the type of its values
        /// </summary>
        private string DeclaredType(System.Data.DataTable schema, int ordinal, List<object[]> rows, Dictionary<string, Column[]> tables)
        {
            if (schema.Rows[ordinal]["BaseColumnName"] is string column && column.Length > 0 && schema.Rows[ordinal]["BaseTableName"] is string table)
            {
                if (!tables.TryGetValue(table, out var columns)) tables[table] = columns = TableColumns(table);
                var declared = columns.FirstOrDefault(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
                if (declared != null) return declared.Type;
            }
            var values = rows.Select(r => r[ordinal]).Where(v => v != null && v != DBNull.Value).ToList();
            if (values.Any(v => v is double)) return "FLOAT";
            if (values.Any(v => v is string)) return "NVARCHAR";
            if (values.Any(v => v is byte[])) return "VARBINARY";
            if (values.OfType<long>().Any(v => v > int.MaxValue || v < int.MinValue)) return "BIGINT";
            return values.Count > 0 ? "INT" : "NVARCHAR";
        }

        #endregion

        #region Bulk copy

        private void BulkCopyQuery(string table, TdsWriter response)
        {
            if (_db == null) UseDatabase(_database);
            response.Result(new[] { new Column("", "INT") }, new List<object[]> { new object[] { _inTransaction ? 1L : 0L } }, 0xFD);
            var columns = TableColumns(TableName(table));
            response.Result(columns, new List<object[]>(), 0xFD);
            // Every text column gets the same fixed collation name and a null tds_collation here,
            // whereas SQL Server returns each column's own collation.
            var collations = columns.Select((c, i) => new object[] { (long)(i + 1), c.Name, null, c.IsText ? "Latin1_General_CI_AS" : null }).ToList();
            response.Result(new[] { new Column("colid", "INT"), new Column("name", "NVARCHAR"), new Column("tds_collation", "VARBINARY"), new Column("collation", "NVARCHAR") }, collations, 0xFD);
            response.Done(0xFD, 0, 0);
        }

        private void BulkLoad(byte[] p, TdsWriter response)
        {
            try
            {
                var reader = new TdsReader(p, 0);
                var types = new List<TdsType>();
                var names = new List<string>();
                var count = 0;
                while (!reader.End)
                {
                    var token = reader.Byte();
                    if (token == 0x81)
                    {
                        var columns = reader.UShort();
                        for (var i = 0; i < columns; i++)
                        {
                            reader.Int(); reader.UShort();
                            types.Add(reader.TypeInfo());
                            names.Add(reader.Unicode(reader.Byte()));
                        }
                    }
                    else if (token == 0xD1)
                    {
                        BeforeWrite();
                        using var cmd = _db.CreateCommand();
                        cmd.CommandText = $"INSERT INTO [{_bulkTable}] ({string.Join(", ", names.Select(n => $"[{n}]"))}) VALUES ({string.Join(", ", names.Select((n, i) => "@p" + i))})";
                        for (var i = 0; i < types.Count; i++) cmd.Parameters.AddWithValue("@p" + i, reader.Value(types[i]) ?? DBNull.Value);
                        cmd.ExecuteNonQuery();
                        count++;
                    }
                    else break;
                }
                response.Done(0xFD, 0x10, count);
            }
            catch (SqliteException ex) { response.Error(ex.Message, 0xFD); }
        }

        private Column[] TableColumns(string table)
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = $"SELECT name, type FROM pragma_table_info('{table.Replace("'", "''")}')";
            using var reader = cmd.ExecuteReader();
            var columns = new List<Column>();
            while (reader.Read()) columns.Add(new Column(reader.GetString(0), reader.GetString(1).ToUpperInvariant()));
            return columns.ToArray();
        }

        private static string TableName(string name) => Regex.Replace(TSql.Translate(name.Trim()), @"^.*\.", "").Trim('[', ']');

        #endregion
    }
}
