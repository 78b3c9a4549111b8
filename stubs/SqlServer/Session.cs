// Stand-in for SQL Server: one client connection speaking TDS 7.4 (MS-TDS), without TLS.
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public class Session(TcpClient client, Database database, int spid)
{
    const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    const int PacketSize = 4096;
    // LCID 1033, case-insensitive, sort order SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    readonly NetworkStream stream = client.GetStream();
    byte packetId;
    bool inTransaction;

    public void Run()
    {
        using (client)
        {
            try
            {
                while (ReadMessage() is var (type, payload))
                    Reply(type switch
                    {
                        PreLogin => PreLoginResponse(),
                        Login7 => LoginResponse(),
                        SqlBatch => Batch(payload),
                        Rpc => Call(payload),
                        TransactionManager => Transaction(payload),
                        Attention => Done(0xFD, DoneAttention, 0, 0),
                        _ => Error("TDS message type " + type + " is not served by the SQL Server stand-in", 0xFD),
                    });
            }
            catch (IOException)
            {
            }
            finally
            {
                if (inTransaction)
                    database.End(false);
            }
        }
    }

    (byte Type, byte[] Payload)? ReadMessage()
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExactly(header))
                return null;
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExactly(body))
                return null;
            payload.Write(body);
            if ((header[1] & 0x01) != 0)
                return (header[0], payload.ToArray());
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        try
        {
            stream.ReadExactly(buffer);
            return true;
        }
        catch (EndOfStreamException)
        {
            return false;
        }
    }

    void Reply(byte[] message)
    {
        int offset = 0;
        do
        {
            int length = Math.Min(PacketSize - 8, message.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = TabularResult;
            packet[1] = (byte)(offset + length == message.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)spid);
            packet[6] = ++packetId;
            message.AsSpan(offset, length).CopyTo(packet.AsSpan(8));
            stream.Write(packet);
            offset += length;
        }
        while (offset < message.Length);
    }

    /// <summary>
    /// Encryption is answered as not supported, so a client that requires TLS cannot connect to
    /// this stub, while SQL Server can offer TLS.
    /// </summary>
    static byte[] PreLoginResponse()
    {
        // options VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then their data
        byte[][] data = [[15, 0, 0x07, 0xD0, 0, 0], [0x02], [0x00], [0, 0, 0, 0], [0x00]];
        var w = new TokenWriter();
        int offset = data.Length * 5 + 1;
        for (int option = 0; option < data.Length; option++)
        {
            w.Byte((byte)option).UShortBigEndian((ushort)offset).UShortBigEndian((ushort)data[option].Length);
            offset += data[option].Length;
        }
        w.Byte(0xFF);
        foreach (var d in data)
            w.Bytes(d);
        return w.ToArray();
    }

    /// <summary>
    /// The LOGIN7 payload is never read, so this stub accepts any user name and password and always
    /// reports GasBooking_DB as the database, where SQL Server checks the credentials.
    /// </summary>
    static byte[] LoginResponse()
    {
        var w = new TokenWriter();
        w.EnvChange(1, w.BVarChar("GasBooking_DB"), w.BVarChar("master"));
        w.EnvChange(7, [(byte)Collation.Length, .. Collation], [0]);
        w.EnvChange(4, w.BVarChar(PacketSize.ToString()), w.BVarChar(PacketSize.ToString()));
        var ack = new TokenWriter().Byte(1).Bytes([0x74, 0x00, 0x00, 0x04]).Bytes(w.BVarChar("Microsoft SQL Server")).Bytes([15, 0, 0x07, 0xD0]).ToArray();
        w.Byte(0xAD).UShort((ushort)ack.Length).Bytes(ack);
        return w.Bytes(Done(0xFD, 0, 0, 0)).ToArray();
    }

    byte[] Batch(byte[] payload)
    {
        int start = BinaryPrimitives.ReadInt32LittleEndian(payload);
        return Run(Encoding.Unicode.GetString(payload, start, payload.Length - start), new Dictionary<string, string?>(), false);
    }

    /// <summary>An RPC call of sp_executesql: statement, parameter declarations, then the named NVARCHAR parameters.</summary>
    byte[] Call(byte[] payload)
    {
        var r = new TokenReader(payload, BinaryPrimitives.ReadInt32LittleEndian(payload));
        ushort nameLength = r.UShort();
        string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Unicode(nameLength);
        // This stub runs no stored procedure but sp_executesql and answers any other with an
        // error, while SQL Server runs the procedure named.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            return Error("only sp_executesql is served by the SQL Server stand-in", 0xFE);
        r.UShort();
        var values = new List<(string Name, string? Value)>();
        while (!r.AtEnd)
        {
            string name = r.Unicode(r.Byte());
            r.Byte();
            byte type = r.Byte();
            // Parameters of any type other than NVARCHAR are refused here, whereas SQL Server
            // accepts every TDS parameter type.
            if (type != 0xE7)
                return Error("parameter " + name + " has TDS type " + type + "; the SQL Server stand-in takes NVARCHAR only", 0xFE);
            ushort maxLength = r.UShort();
            r.Skip(Collation.Length);
            values.Add((name, maxLength == 0xFFFF ? r.PartiallyLengthPrefixed() : r.UnicodeOrNull()));
        }
        return Run(values[0].Value ?? "", values.Skip(2).ToDictionary(v => v.Name, v => v.Value), true);
    }

    /// <summary>A transaction manager request: TM_BEGIN_XACT, TM_COMMIT_XACT or TM_ROLLBACK_XACT of the session's one transaction.</summary>
    byte[] Transaction(byte[] payload)
    {
        ushort request = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(BinaryPrimitives.ReadInt32LittleEndian(payload)));
        byte[] descriptor = [8, .. BitConverter.GetBytes((long)spid)];
        var w = new TokenWriter();
        if (request == 5 && !inTransaction)
        {
            database.Begin();
            w.EnvChange(8, descriptor, [0]);
        }
        else if (request is 7 or 8 && inTransaction)
        {
            database.End(request == 7);
            w.EnvChange(request == 7 ? (byte)9 : (byte)10, [0], descriptor);
        }
        else
            return Error("transaction request " + request + " is not served by the SQL Server stand-in", 0xFD);
        inTransaction = request == 5;
        return w.Bytes(Done(0xFD, 0, 0, 0)).ToArray();
    }

    byte[] Run(string sql, Dictionary<string, string?> parameters, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            var (results, rowsAffected) = database.Execute(sql, parameters);
            var w = new TokenWriter();
            foreach (var set in results)
            {
                w.ResultSet(set, Collation);
                w.Bytes(Done(done, DoneMore | DoneCount, 0xC1, set.Rows.Count));
            }
            w.Bytes(Done(done, DoneCount, 0, Math.Max(rowsAffected, 0)));
            if (rpc)
                w.Byte(0x79).Int(0).Bytes(Done(0xFE, 0, 0, 0));
            return w.ToArray();
        }
        catch (SqliteException e)
        {
            return Error(e.Message, rpc ? (byte)0xFE : (byte)0xFD);
        }
    }

    static byte[] Error(string message, byte doneToken)
    {
        // Every error goes out as number 50000, severity 16, whatever failed, unlike SQL Server,
        // which sends each error's own number and severity.
        var body = new TokenWriter().Int(50000).Byte(1).Byte(16)
            .UShort((ushort)message.Length).Bytes(Encoding.Unicode.GetBytes(message))
            .Bytes(new TokenWriter().BVarChar("127.0.0.1")).Byte(0).Int(1).ToArray();
        return new TokenWriter().Byte(0xAA).UShort((ushort)body.Length).Bytes(body).Bytes(Done(doneToken, DoneError, 0, 0)).ToArray();
    }

    static byte[] Done(byte token, ushort status, ushort command, long rows) =>
        new TokenWriter().Byte(token).UShort(status).UShort(command).Long(rows).ToArray();
}

/// <summary>Little-endian TDS token writer.</summary>
public class TokenWriter
{
    readonly MemoryStream buffer = new();

    public TokenWriter Byte(byte value) { buffer.WriteByte(value); return this; }
    public TokenWriter Bytes(ReadOnlySpan<byte> value) { buffer.Write(value); return this; }
    public TokenWriter UShort(ushort value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, value); return Bytes(b); }
    public TokenWriter UShortBigEndian(ushort value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16BigEndian(b, value); return Bytes(b); }
    public TokenWriter Int(int value) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, value); return Bytes(b); }
    public TokenWriter Long(long value) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, value); return Bytes(b); }
    public byte[] ToArray() => buffer.ToArray();

    /// <summary>B_VARCHAR: a length in characters, then UTF-16.</summary>
    public byte[] BVarChar(string value) => [(byte)value.Length, .. Encoding.Unicode.GetBytes(value)];

    public TokenWriter EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Byte(0xE3).UShort((ushort)(1 + newValue.Length + oldValue.Length)).Byte(type).Bytes(newValue).Bytes(oldValue);

    /// <summary>COLMETADATA and ROW tokens: whole numbers as BIGINT, fractions as FLOAT, the rest NVARCHAR(MAX).</summary>
    public void ResultSet(ResultSet set, byte[] collation)
    {
        // Column types are guessed from the returned values, so a BIT or date column reaches the
        // client as NVARCHAR text, and an all-null column as NVARCHAR, unlike SQL Server, which
        // sends each column's declared type.
        var types = Enumerable.Range(0, set.Columns.Length)
            .Select(i => set.Rows.Select(row => row[i]).Where(v => v != null).ToList())
            .Select(values => values.Count > 0 && values.All(v => v is long) ? 0x26 : values.Count > 0 && values.All(v => v is long or double) ? 0x6D : 0xE7)
            .ToArray();
        Byte(0x81).UShort((ushort)set.Columns.Length);
        for (int i = 0; i < types.Length; i++)
        {
            Int(0).UShort(0x0001).Byte((byte)types[i]);
            if (types[i] == 0xE7)
                UShort(0xFFFF).Bytes(collation);
            else
                Byte(8);
            Bytes(BVarChar(set.Columns[i]));
        }
        foreach (var row in set.Rows)
        {
            Byte(0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                object? value = row[i];
                if (types[i] == 0x26)
                    _ = value == null ? Byte(0) : Byte(8).Long((long)value);
                else if (types[i] == 0x6D)
                    _ = value == null ? Byte(0) : Byte(8).Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                else if (value == null)
                    Long(-1);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)!);
                    Long(text.Length);
                    if (text.Length > 0)
                        Int(text.Length).Bytes(text);
                    Int(0);
                }
            }
        }
    }
}

/// <summary>Little-endian reader over a TDS message.</summary>
public class TokenReader(byte[] data, int position)
{
    public bool AtEnd => position >= data.Length;
    public byte Byte() => data[position++];
    public ushort UShort() { position += 2; return BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(position - 2)); }
    public void Skip(int count) => position += count;
    public string Unicode(int characters) { position += characters * 2; return Encoding.Unicode.GetString(data, position - characters * 2, characters * 2); }

    /// <summary>A USHORT byte length (0xFFFF for NULL), then UTF-16.</summary>
    public string? UnicodeOrNull() { ushort length = UShort(); return length == 0xFFFF ? null : Unicode(length / 2); }

    /// <summary>PLP: a ULONGLONG total length (all ones for NULL), then chunks each with a ULONG length, ending with 0.</summary>
    public string? PartiallyLengthPrefixed()
    {
        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(position));
        position += 8;
        if (total == ulong.MaxValue)
            return null;
        var text = new StringBuilder();
        for (int chunk; (chunk = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(position))) != 0;)
        {
            position += 4;
            text.Append(Unicode(chunk / 2));
        }
        position += 4;
        return text.ToString();
    }
}
