/*
 * Gives tests direct access to the API's database for seeding rows and checking them. Every call
 * opens its own connection, runs one command and disposes it, so the calls share nothing but the
 * connection string. Insert, Clear and Query all reach the database through the same parameter
 * handling, each value bound as a string.
 */
using System.Data.SqlClient;
using System.Xml.Linq;

namespace CylinderRegisterAPI.Tests;

/// <summary>The API's database, reached as the API reaches it: the connection string in src/Web.config.</summary>
public static class Db
{
    /// <summary>
    /// Single throws unless the config holds exactly one add entry under connectionStrings.
    /// </summary>
    static readonly string ConnectionString = Api.WebConfig
        .Descendants("connectionStrings").Elements("add").Single().Attribute("connectionString")!.Value;

    /// <summary>
    /// The tables Clear empties, sent as one batch of DELETE statements joined by semicolons.
    /// </summary>
    static readonly string[] Tables =
    {
        "Login_Master", "Customer_Master", "Complaint_Master", "Comodity_Master", "CylinderType_Master", "GasOrder_Master",
        "Order_Details", "DeliveryLocation_Master", "LocationMapping_Master", "DeliveryPlan_Master", "Cylinder_Master",
        "CylinderTransaction_Log", "QRCodeTransaction_Log", "Vehicle_Master", "DeportUser_Mapping", "DepotLocation_Master",
    };

    /// <summary>Empties every table but the status lists that the schema fills.</summary>
    public static void Clear() => Execute(string.Join(";", Tables.Select(t => "DELETE FROM " + t)));

    /// <summary>Inserts one row: the properties of row are the columns, their values are sent as NVARCHAR.</summary>
    public static void Insert(string table, object row)
    {
        // The row's property names serve as both column names and parameter names. For example,
        // new { UserID = "D1" } gives INSERT INTO t (UserID) VALUES (@UserID).
        var columns = row.GetType().GetProperties();
        // A property whose value is null throws NullReferenceException while the parameters are
        // built, before anything is sent.
        Execute($"INSERT INTO {table} ({string.Join(", ", columns.Select(c => c.Name))}) VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))})",
            columns.Select(c => ("@" + c.Name, c.GetValue(row)!.ToString()!)).ToArray());
    }

    /// <summary>
    /// Returns the count of affected rows that ExecuteNonQuery reports.
    /// </summary>
    public static int Execute(string sql, params (string Name, string Value)[] parameters)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// Returns each row as a dictionary from column name to the value's text. A NULL column reads
    /// as DBNull, whose text is empty, and a result with two columns of the same name makes
    /// ToDictionary throw.
    /// </summary>
    public static List<Dictionary<string, string>> Query(string sql, params (string Name, string Value)[] parameters)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        using var command = new SqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        using var reader = command.ExecuteReader();
        var rows = new List<Dictionary<string, string>>();
        while (reader.Read())
            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader[i].ToString()!));
        return rows;
    }
}
