// Stand-in for SQL Server (not the real product), for running Starter here.
// Speaks TDS on 127.0.0.1 (port 1433 by default) and keeps each database in its own SQLite file.
// Usage: SqlServerStub <data folder> [--port N] [--init Database=script.sql ...]
// A database named with --init is created from its T-SQL script when its file does not exist yet.
using System.Net;
using System.Net.Sockets;
using SqlServerStub;

var dataDir = args.Length > 0 ? args[0] : "data";
var port = 1433;
var scripts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (var i = 1; i < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else if (args[i] == "--init") { var kv = args[++i].Split('=', 2); scripts[kv[0]] = kv[1]; }
}

var store = new Store(dataDir, scripts);
foreach (var name in scripts.Keys) store.Open(name).Dispose();

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, data in {Path.GetFullPath(dataDir)}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, store).Run());
}
