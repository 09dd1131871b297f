// SQL Server stand-in for 酒店猫 (not SQL Server itself): a small TDS 7.4 server that Mono's SqlClient
// talks to unchanged, doing the work on SQLite (Microsoft.Data.Sqlite). It answers PRELOGIN without TLS,
// LOGIN7 (any user), SQL batches, RPC sp_executesql and SqlBulkCopy; every column goes back as nvarchar.
// Start: dotnet run --project stubs/SqlServer -- <data folder> <port> [<port> ...]
// Each database a client logs in to is one SQLite file in the data folder, made from <database>.sql.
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

class Session
{
    static string folder;
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly Stream s;
    readonly BinaryWriter w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
    SqliteConnection db;
    string bulkTable;

    Session(Stream s) { this.s = s; }

    static void Main(string[] args)
    {
        folder = Directory.CreateDirectory(args[0]).FullName;
        foreach (string port in args.Skip(1))
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, int.Parse(port));
            l.Start();
            // This stub listens on the loopback address only. Any login name and password are
            // accepted here, unlike SQL Server, which rejects unknown logins.
            new Thread(() => { while (true) { TcpClient c = l.AcceptTcpClient(); new Thread(() => new Session(c.GetStream()).Run()).Start(); } }).Start();
        }
    }

    void Run()
    {
        try
        {
            for (byte[] m; (m = Read(out int type)) != null; Send())
            {
                if (type == 0x12) w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                else if (type == 0x10) Login(m);
                else if (type == 1) Batch(Encoding.Unicode.GetString(m, BitConverter.ToInt32(m, 0), m.Length - BitConverter.ToInt32(m, 0)));
                else if (type == 3) Rpc(m, BitConverter.ToInt32(m, 0));
                else if (type == 7) BulkLoad(m);
                else Done(0xFD, 0x20, 0);
            }
        }
        catch (Exception) { }
        finally { s.Dispose(); db?.Dispose(); }
    }

    byte[] Read(out int type)
    {
        MemoryStream m = new MemoryStream();
        byte[] h = new byte[8];
        type = 0;
        do
        {
            if (s.ReadAtLeast(h, 8, false) < 8) return null;
            type = h[0];
            byte[] body = new byte[(h[2] << 8 | h[3]) - 8];
            s.ReadExactly(body);
            m.Write(body);
        } while ((h[1] & 1) == 0);
        return m.ToArray();
    }

    void Send()
    {
        byte[] o = ((MemoryStream)w.BaseStream).ToArray();
        w.BaseStream.SetLength(0);
        int i = 0, id = 1;
        do
        {
            int n = Math.Min(4088, o.Length - i);
            s.Write(new byte[] { 4, (byte)(i + n == o.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 });
            s.Write(o, i, n);
            i += n;
        } while (i < o.Length);
    }

    void Login(byte[] m)
    {
        string name = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
        string file = Path.Combine(folder, name + ".db");
        lock (folder)
        {
            bool made = File.Exists(file);
            db = new SqliteConnection("Data Source=" + file);
            db.Open();
            // In this stub, a database with no file yet is created at first login. SQL Server
            // instead refuses a login to a database that does not exist.
            if (!made) Run(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name + ".sql")), null);
        }
        EnvChange(1, Utf16(name));
        EnvChange(7, new byte[] { 5 }.Concat(collation).ToArray());
        byte[] prog = Utf16("SQL Server");
        w.Write((byte)0xAD); w.Write((short)(prog.Length + 9)); w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 }); w.Write(prog); w.Write(new byte[] { 16, 0, 0, 0 });
        Done(0xFD, 0, 0);
    }

    void EnvChange(byte type, byte[] value)
    {
        w.Write((byte)0xE3); w.Write((short)(value.Length + 2)); w.Write(type); w.Write(value); w.Write((byte)0);
    }

    static byte[] Utf16(string v) => new byte[] { (byte)v.Length }.Concat(Encoding.Unicode.GetBytes(v)).ToArray();

    void Done(byte token, short status, long count)
    {
        w.Write(token); w.Write(status); w.Write((short)0); w.Write(count);
    }

    void Batch(string sql)
    {
        // SqlBulkCopy asks first for the target's columns and collations, then sends "insert bulk <table>".
        Match m = Regex.Match(sql, @"@@trancount.*?from\s+(\S+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (m.Success)
        {
            string table = Table(m.Groups[1].Value);
            List<object[]> columns = Query("select cid + 1, name, null, null from pragma_table_info(@t)", ("@t", table));
            Result(new[] { "" }, new[] { new object[] { 0 } }, 0xFD);
            Result(columns.Select(c => (string)c[1]).ToArray(), new object[0][], 0xFD);
            Result(new[] { "colid", "name", "tds_collation", "collation_name" }, columns, 0xFD);
            Done(0xFD, 0, 0);
        }
        else if ((m = Regex.Match(sql, @"^\s*insert\s+bulk\s+(\S+?)\s*\(", RegexOptions.IgnoreCase)).Success)
        {
            bulkTable = Table(m.Groups[1].Value);
            Done(0xFD, 0, 0);
        }
        else Execute(sql, new List<(string, object)>(), false);
    }

    static string Table(string name) => name.Split('.').Last().Trim('[', ']');

    void Rpc(byte[] m, int p)
    {
        // sp_executesql: @stmt, @params, then the values of the statement's parameters.
        p += BitConverter.ToUInt16(m, p) == 0xFFFF ? 4 : 2 + 2 * BitConverter.ToUInt16(m, p);
        p += 2;
        List<(string, object)> ps = new List<(string, object)>();
        while (p < m.Length)
        {
            string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += 2 + m[p] * 2;
            var t = Type(m, ref p);
            ps.Add((name, Value(m, ref p, t)));
        }
        Execute((string)ps[0].Item2, ps.Skip(2).ToList(), true);
    }

    static (byte, int) Type(byte[] m, ref int p)
    {
        byte t = m[p++];
        if (t == 0x26 || t == 0x68) return (t, m[p++]);
        int max = BitConverter.ToUInt16(m, p);
        p += 7;
        return (t, max);
    }

    static object Value(byte[] m, ref int p, (byte type, int max) t)
    {
        if (t.type == 0x26 || t.type == 0x68)
        {
            int n = m[p++];
            p += n;
            return n == 0 ? null : n == 1 ? m[p - 1] : n == 2 ? BitConverter.ToInt16(m, p - 2) : n == 4 ? BitConverter.ToInt32(m, p - 4) : (object)BitConverter.ToInt64(m, p - 8);
        }
        MemoryStream v = new MemoryStream();
        if (t.max == 0xFFFF)
        {
            // PLP: total length, then chunks up to a chunk of length 0
            if (BitConverter.ToInt64(m, p) == -1) { p += 8; return null; }
            for (p += 8; BitConverter.ToInt32(m, p) > 0; p += 4 + BitConverter.ToInt32(m, p)) v.Write(m, p + 4, BitConverter.ToInt32(m, p));
            p += 4;
        }
        else
        {
            int n = BitConverter.ToUInt16(m, p);
            p += 2;
            if (n == 0xFFFF) return null;
            v.Write(m, p, n);
            p += n;
        }
        return (t.type == 0xE7 || t.type == 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(v.ToArray());
    }

    void BulkLoad(byte[] m)
    {
        int p = 1, n = BitConverter.ToUInt16(m, p);
        string[] names = new string[n];
        var types = new (byte, int)[n];
        p += 2;
        for (int i = 0; i < n; i++)
        {
            p += 6;
            types[i] = Type(m, ref p);
            names[i] = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += 1 + m[p] * 2;
        }
        string sql = "insert into [" + bulkTable + "] ([" + string.Join("],[", names) + "]) values (" + string.Join(",", names.Select((c, i) => "@p" + i)) + ")";
        int count = 0;
        using (SqliteTransaction tr = db.BeginTransaction())
        {
            for (; m[p] == 0xD1; count++)
            {
                p++;
                Run(sql, types.Select((t, i) => ("@p" + i, Value(m, ref p, t))).ToList());
            }
            tr.Commit();
        }
        Done(0xFD, 0x10, count);
    }

    void Run(string sql, List<(string, object)> ps)
    {
        using SqliteCommand c = Command(sql, ps);
        c.ExecuteNonQuery();
    }

    SqliteCommand Command(string sql, List<(string, object)> ps)
    {
        SqliteCommand c = db.CreateCommand();
        c.CommandText = sql;
        foreach (var (name, value) in ps ?? new List<(string, object)>()) c.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return c;
    }

    List<object[]> Query(string sql, params (string, object)[] ps)
    {
        using SqliteCommand c = Command(sql, ps.ToList());
        using SqliteDataReader r = c.ExecuteReader();
        return Rows(r);
    }

    static List<object[]> Rows(SqliteDataReader r)
    {
        List<object[]> rows = new List<object[]>();
        while (r.Read()) rows.Add(Enumerable.Range(0, r.FieldCount).Select(r.GetValue).ToArray());
        return rows;
    }

    void Execute(string sql, List<(string, object)> ps, bool rpc)
    {
        try
        {
            using SqliteCommand c = Command(Sqlite(sql), ps);
            using SqliteDataReader r = c.ExecuteReader();
            do
            {
                if (r.FieldCount == 0) continue;
                Result(Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray(), Rows(r), (byte)(rpc ? 0xFF : 0xFD));
            } while (r.NextResult());
            End(rpc, 0x10, Math.Max(r.RecordsAffected, 0));
        }
        catch (Exception e)
        {
            byte[] text = Encoding.Unicode.GetBytes(e.Message);
            // Every error is sent as number 50000, severity 16, whatever SQLite reported. SQL
            // Server gives the real error number, such as 208 for a missing object.
            w.Write((byte)0xAA); w.Write((short)(text.Length + 14)); w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((short)(text.Length / 2)); w.Write(text); w.Write((short)0); w.Write(0);
            End(rpc, 2, 0);
        }
    }

    void End(bool rpc, short status, long count)
    {
        if (rpc) { w.Write((byte)0x79); w.Write(0); }
        Done((byte)(rpc ? 0xFE : 0xFD), status, count);
    }

    void Result(string[] names, IEnumerable<object[]> rows, byte done)
    {
        w.Write((byte)0x81); w.Write((short)names.Length);
        foreach (string name in names)
        {
            // Every column is described as nvarchar in this stub, so readers get strings such as
            // "16" where SQL Server would give typed values like int.
            w.Write(0); w.Write((short)1); w.Write((byte)0xE7); w.Write((short)8000); w.Write(collation); w.Write(Utf16(name));
        }
        int count = 0;
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            foreach (object v in row)
            {
                byte[] b = v is DBNull || v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                w.Write((short)(b == null ? -1 : b.Length));
                if (b != null) w.Write(b);
            }
            count++;
        }
        Done(done, 0x11, count);
    }

    // T-SQL on SQLite: only what 酒店猫's SQL uses.
    static string Sqlite(string sql)
    {
        RegexOptions o = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        sql = Regex.Replace(sql, @"\[?dbo\]?\.", "", o);
        sql = Regex.Replace(sql, @"DATEADD\((\w+),\s*(-?\d+),\s*GETDATE\(\)\)", m => "datetime('now','localtime','" + m.Groups[2] + " " + m.Groups[1].Value.ToLower() + "')", o);
        sql = Regex.Replace(sql, @"GETDATE\(\)", "datetime('now','localtime')", o);
        sql = Regex.Replace(sql, @"CAST\((.+?) AS DATE\)", "date($1)", o);
        sql = Regex.Replace(sql, @"TOP (\d+) (.*?)(\)|;|$)", "$2 LIMIT $1$3", o);
        sql = Regex.Replace(sql, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", o);
        return Regex.Replace(sql, @"(?<=(?:SELECT|,)\s*)(\w+)\s*=\s*('[^']*'|\d+)", "$2 AS $1", o);
    }
}
