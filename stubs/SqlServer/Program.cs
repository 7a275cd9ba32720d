// Stand-in for SQL Server, which is not on this machine. It listens on 127.0.0.1 and speaks the part
// of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches and
// sp_executesql), and runs each statement on a SQLite file after rewriting the T-SQL that DrariNix
// uses. Usage: SqlServer [port, default 1433] [database file, default drarinix.db]; a missing file is
// created from schema.sql.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        string file = args.Length > 1 ? args[1] : "drarinix.db";
        string connectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();

        if (!File.Exists(file))
        {
            using var db = new SqliteConnection(connectionString);
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
            cmd.ExecuteNonQuery();
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", data in " + file);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, connectionString).Run()) { IsBackground = true }.Start();
        }
    }
}

class Session
{
    const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10;
    const byte INTN = 0x26, TIMEN = 0x29, FLTN = 0x6D, NVARCHAR = 0xE7;
    // CAST(GETDATE() as Time) comes back as SQL Server's TIME type; this name marks its column.
    const string TimeColumn = "CAST AS TIME";
    // Latin1_General, case-insensitive, accent-sensitive; the client needs a default collation.
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient _client;
    readonly Stream _stream;
    readonly SqliteConnection _db;
    int _packetSize = 4096;

    public Session(TcpClient client, string connectionString)
    {
        _client = client;
        _stream = client.GetStream();
        _db = new SqliteConnection(connectionString);
    }

    public void Run()
    {
        try
        {
            _db.Open();
            byte type;
            byte[] data;
            while (ReadMessage(out type, out data))
            {
                switch (type)
                {
                    case 0x12: Send(PreLogin()); break;
                    case 0x10: Login(data); break;
                    case 0x01:
                        int headers = BitConverter.ToInt32(data, 0);
                        Send(Execute(Encoding.Unicode.GetString(data, headers, data.Length - headers), new List<KeyValuePair<string, object>>(), false));
                        break;
                    case 0x03: Send(Rpc(data)); break;
                    // Any other message type gets an error here. SQL Server also serves attention
                    // messages, which SqlClient sends to cancel a command or on a timeout, and
                    // transaction manager requests, which SqlClient's BeginTransaction sends.
                    default: Send(Error("Not served by the stand-in: TDS message type " + type, false)); break;
                }
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException) { }
        finally
        {
            _db.Dispose();
            _client.Close();
        }
    }

    bool ReadMessage(out byte type, out byte[] data)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (_stream.ReadAtLeast(header, 8, false) < 8)
            {
                data = null;
                return false;
            }
            type = header[0];
            var chunk = new byte[((header[2] << 8) | header[3]) - 8];
            _stream.ReadExactly(chunk);
            body.Write(chunk);
        } while ((header[1] & 0x01) == 0);
        data = body.ToArray();
        return true;
    }

    // Splits the response into packets of the negotiated size; the last one carries end-of-message.
    void Send(byte[] payload)
    {
        int max = _packetSize - 8;
        byte packetId = 1;
        for (int offset = 0; ; offset += max)
        {
            int n = Math.Min(max, payload.Length - offset);
            bool last = offset + n >= payload.Length;
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = packetId++;
            Array.Copy(payload, offset, packet, 8, n);
            _stream.Write(packet);
            if (last)
                break;
        }
    }

    static byte[] PreLogin()
    {
        // VERSION 14.0, ENCRYPTION not supported, INSTOPT accepted, MARS off.
        byte[][] options = { new byte[] { 14, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, null, new byte[] { 0x00 } };
        var head = new MemoryStream();
        var values = new MemoryStream();
        int offset = 4 * 5 + 1;
        for (int option = 0; option < options.Length; option++)
        {
            if (options[option] == null)
                continue;
            head.Write(new byte[] { (byte)option, (byte)(offset >> 8), (byte)offset, 0, (byte)options[option].Length });
            values.Write(options[option]);
            offset += options[option].Length;
        }
        head.WriteByte(0xFF);
        values.WriteTo(head);
        return head.ToArray();
    }

    void Login(byte[] data)
    {
        // Only the packet size is read from LOGIN7; user name, password and database are ignored
        // and every login succeeds, whereas SQL Server checks them and answers a bad login with an
        // error.
        int requested = BitConverter.ToInt32(data, 8);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)Collation.Length); t.Write(Collation); t.Write((byte)0); });
        Token(w, 0xAD, t =>
        {
            t.Write((byte)1);
            t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(t, "SQL Server stand-in");
            t.Write(new byte[] { 14, 0, 0, 0 });
        });
        int size = requested >= 512 ? Math.Min(requested, 32767) : _packetSize;
        Token(w, 0xE3, t => { t.Write((byte)4); BVarChar(t, size.ToString(CultureInfo.InvariantCulture)); BVarChar(t, _packetSize.ToString(CultureInfo.InvariantCulture)); });
        Done(w, DONE, 0, 0, 0);
        // The acknowledgement itself still goes out in packets of the login size.
        Send(ms.ToArray());
        _packetSize = size;
    }

    byte[] Rpc(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data));
        r.BaseStream.Position = r.ReadInt32();
        ushort nameLength = r.ReadUInt16();
        bool executeSql = nameLength == 0xFFFF ? r.ReadUInt16() == 10
            : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2)).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
        if (!executeSql)
            return Error("Not served by the stand-in: stored procedures other than sp_executesql", true);
        r.ReadUInt16();

        // The statement and the parameter declarations come first; the values follow by name.
        var parameters = new List<KeyValuePair<string, object>>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            byte type = r.ReadByte();
            object value;
            // Only INTN and NVARCHAR values are read. SqlClient sends other types, such as bit,
            // datetime or decimal, for matching .NET values; SQL Server accepts them and this stub
            // rejects them.
            if (type == INTN)
            {
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: value = null; break;
                    case 1: value = (int)r.ReadByte(); break;
                    case 2: value = (int)r.ReadInt16(); break;
                    case 4: value = r.ReadInt32(); break;
                    default: value = r.ReadInt64(); break;
                }
            }
            else if (type == NVARCHAR)
            {
                ushort maxLength = r.ReadUInt16();
                r.ReadBytes(Collation.Length);
                value = maxLength == 0xFFFF ? ReadPlp(r) : ReadUShortText(r);
            }
            else
                return Error("Not served by the stand-in: parameter type 0x" + type.ToString("X2"), true);
            parameters.Add(new KeyValuePair<string, object>(name, value));
        }
        if (parameters.Count == 0)
            return Error("sp_executesql without a statement", true);
        string sql = (string)parameters[0].Value;
        // The declaration string at index 1 is skipped, so values are bound as sent, not converted
        // to the declared types as SQL Server does.
        return Execute(sql, parameters.Skip(2).ToList(), true);
    }

    static string ReadUShortText(BinaryReader r)
    {
        ushort length = r.ReadUInt16();
        return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
    }

    static string ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
            return null;
        var text = new MemoryStream();
        for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
            text.Write(r.ReadBytes((int)chunk));
        return Encoding.Unicode.GetString(text.ToArray());
    }

    // The T-SQL that DrariNix's statements use, in SQLite's words.
    static string Rewrite(string sql)
    {
        sql = Regex.Replace(sql, @"ISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"convert\(varchar\(10\),getdate\(\),8\)", "time('now','localtime')", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"CAST\(GETDATE\(\) as Time\)", "time('now','localtime') AS \"" + TimeColumn + "\"", RegexOptions.IgnoreCase);
        // GETDATE here yields text with whole seconds, which comes back as NVARCHAR, while SQL
        // Server returns a datetime value with milliseconds.
        return Regex.Replace(sql, @"GETDATE\(\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
    }

    byte[] Execute(string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
    {
        var sets = new List<KeyValuePair<string[], List<object[]>>>();
        int affected;
        try
        {
            using var cmd = _db.CreateCommand();
            cmd.CommandText = Rewrite(sql);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var names = new string[reader.FieldCount];
                for (int i = 0; i < names.Length; i++)
                    names[i] = reader.GetName(i);
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[names.Length];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                sets.Add(new KeyValuePair<string[], List<object[]>>(names, rows));
            } while (reader.NextResult());
            affected = Math.Max(0, reader.RecordsAffected);
        }
        catch (SqliteException e)
        {
            return Error(e.Message, rpc);
        }

        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        byte done = rpc ? DONEINPROC : DONE;
        for (int i = 0; i < sets.Count; i++)
        {
            WriteResult(w, sets[i].Key, sets[i].Value);
            bool last = !rpc && i == sets.Count - 1;
            Done(w, done, (ushort)(DONE_COUNT | (last ? 0 : DONE_MORE)), 0xC1, sets[i].Value.Count);
        }
        if (sets.Count == 0)
            Done(w, done, (ushort)(DONE_COUNT | (rpc ? DONE_MORE : 0)), 0, affected);
        if (rpc)
        {
            w.Write((byte)0x79);
            w.Write(0);
            Done(w, DONEPROC, 0, 0, 0);
        }
        return ms.ToArray();
    }

    // TIME(7) for the marked column; INT while every integer fits, else BIGINT; FLOAT for real
    // numbers; NVARCHAR for the rest and for a column without values.
    static byte[] ColumnType(string name, List<object[]> rows, int column)
    {
        if (name == TimeColumn)
            return new byte[] { TIMEN, 7 };
        // Types follow the returned values, so one column can be INT in one result and BIGINT or
        // NVARCHAR in another, and an empty result reports every column as NVARCHAR; SQL Server
        // reports the declared column types whatever the rows hold.
        bool any = false, integers = true, fits = true, numbers = true;
        foreach (object[] row in rows)
        {
            object v = row[column];
            if (v is DBNull)
                continue;
            any = true;
            if (v is long l)
                fits &= l >= int.MinValue && l <= int.MaxValue;
            else
            {
                integers = false;
                numbers &= v is double;
            }
        }
        if (any && integers)
            return new byte[] { INTN, (byte)(fits ? 4 : 8) };
        if (any && numbers)
            return new byte[] { FLTN, 8 };
        return new byte[] { NVARCHAR, 0xFF, 0xFF };
    }

    static void WriteResult(BinaryWriter w, string[] names, List<object[]> rows)
    {
        var types = new byte[names.Length][];
        w.Write((byte)0x81);
        w.Write((ushort)names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            types[i] = ColumnType(names[i], rows, i);
            w.Write(0u);
            w.Write((ushort)0x0001);
            w.Write(types[i]);
            if (types[i][0] == NVARCHAR)
                w.Write(Collation);
            BVarChar(w, types[i][0] == TIMEN ? "" : names[i]);
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < names.Length; i++)
            {
                object v = row[i];
                if (types[i][0] == NVARCHAR)
                {
                    if (v is DBNull)
                    {
                        w.Write(ulong.MaxValue);
                        continue;
                    }
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    w.Write((ulong)text.Length);
                    if (text.Length > 0)
                    {
                        w.Write((uint)text.Length);
                        w.Write(text);
                    }
                    w.Write(0u);
                }
                else if (v is DBNull)
                    w.Write((byte)0);
                else if (types[i][0] == TIMEN)
                {
                    // Scale 7 counts 100 ns units since midnight, in five bytes.
                    w.Write((byte)5);
                    w.Write(BitConverter.GetBytes(TimeSpan.Parse((string)v, CultureInfo.InvariantCulture).Ticks), 0, 5);
                }
                else if (types[i][0] == FLTN)
                {
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                }
                else if (types[i][1] == 4)
                {
                    w.Write((byte)4);
                    w.Write((int)(long)v);
                }
                else
                {
                    w.Write((byte)8);
                    w.Write((long)v);
                }
            }
        }
    }

    static byte[] Error(string message, bool rpc)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        Token(w, 0xAA, t =>
        {
            t.Write(50000);
            t.Write((byte)1);
            t.Write((byte)16);
            t.Write((ushort)message.Length);
            t.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(t, "");
            BVarChar(t, "");
            t.Write(1);
        });
        Done(w, rpc ? DONEPROC : DONE, DONE_ERROR, 0, 0);
        return ms.ToArray();
    }

    static void Token(BinaryWriter w, byte type, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        body(new BinaryWriter(ms));
        w.Write(type);
        w.Write((ushort)ms.Length);
        w.Write(ms.ToArray());
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }
}
