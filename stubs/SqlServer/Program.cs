// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1:1433 and speaks the part of
// TDS 7.4 that System.Data.SqlClient (managed SNI, no TLS) uses: PRELOGIN, LOGIN7, SQL batches,
// sp_executesql RPC calls with NVARCHAR parameters and transaction manager requests (begin, commit,
// roll back). Each statement runs on a SQLite file through Microsoft.Data.Sqlite; the T-SQL the API
// uses that SQLite lacks is mapped in Database.cs.
// Usage: SqlServer <database file> <schema .sql, run when the file does not exist yet>
using System.Net;
using System.Net.Sockets;

var database = new SqlServerStandIn.Database(args[0], args[1]);
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433, database " + args[0]);
int spid = 50;
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    var session = new SqlServerStandIn.Session(client, database, Interlocked.Increment(ref spid));
    // Sessions run at once, yet Database runs one statement at a time, unlike SQL Server.
    _ = Task.Run(session.Run);
}
