// Stand-in for SQL Server: runs T-SQL statements on a SQLite file, mapping what SQLite lacks.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>One result set: column names and rows (values are long, double, string or null).</summary>
public record ResultSet(string[] Columns, List<object?[]> Rows);

public class Database
{
    readonly SqliteConnection connection;

    public Database(string file, string schemaFile)
    {
        bool create = !File.Exists(file);
        connection = new SqliteConnection("Data Source=" + file);
        connection.Open();
        // GETDATE gives text in this stub, while SQL Server returns a datetime.
        connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
        connection.CreateFunction("YEAR", (string? date) => date == null ? (long?)null : ParseDate(date).Year);
        connection.CreateFunction("FORMAT", (string? date, string format) => date == null ? null : ParseDate(date).ToString(format, CultureInfo.InvariantCulture));
        connection.CreateCollation("BIT", (x, y) => string.CompareOrdinal(BitValue(x), BitValue(y)));
        if (create) // a BIT column is TEXT compared by the bit's value, as SQL Server converts 'True' and 1 alike
            Execute(Regex.Replace(File.ReadAllText(schemaFile), @"\bBIT\b", "TEXT COLLATE BIT"), new Dictionary<string, string?>());
    }

    static DateTime ParseDate(string date) => DateTime.Parse(date, CultureInfo.InvariantCulture);

    static string BitValue(string value) => value.Trim().ToLowerInvariant() switch { "true" => "1", "false" => "0", var other => other };

    /// <summary>T-SQL that SQLite lacks: TOP(n) becomes LIMIT n, INT IDENTITY an INTEGER key, (MAX) lengths go.</summary>
    public static string Map(string sql)
    {
        var top = Regex.Match(sql, @"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase);
        // Only the first TOP(n) in a batch becomes LIMIT.
        if (top.Success)
            sql = sql.Remove(top.Index, top.Length).Insert(top.Index, " ").TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
    }

    /// <summary>Begins a session's transaction: the session has the database to itself until End, on the same thread.</summary>
    public void Begin()
    {
        // A transaction here locks out every other session until End, unlike SQL Server, which
        // runs transactions side by side.
        Monitor.Enter(connection);
        Execute("BEGIN", new Dictionary<string, string?>());
    }

    /// <summary>Commits or rolls back the transaction that Begin started, and lets the other sessions in.</summary>
    public void End(bool commit)
    {
        try
        {
            Execute(commit ? "COMMIT" : "ROLLBACK", new Dictionary<string, string?>());
        }
        finally
        {
            Monitor.Exit(connection);
        }
    }

    /// <summary>Runs a batch; returns its result sets and the rows that INSERT, UPDATE and DELETE changed.</summary>
    public (List<ResultSet> Results, int RowsAffected) Execute(string sql, Dictionary<string, string?> parameters)
    {
        lock (connection)
        {
            using var command = connection.CreateCommand();
            command.CommandText = Map(sql);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, (object?)value ?? DBNull.Value);
            var results = new List<ResultSet>();
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var set = new ResultSet(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), new List<object?[]>());
                while (reader.Read())
                    set.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
                results.Add(set);
            }
            while (reader.NextResult());
            return (results, reader.RecordsAffected);
        }
    }
}
