// Stand-in for Microsoft SQL Server: a small working replacement for the real server, which
// cannot be had here. It speaks TDS (SQL Server's protocol) on 127.0.0.1:1433 and hands the
// real work to SQLite: each statement is translated from T-SQL and run there.
// It serves what GalsaRa's clients ask of it (Mono's System.Data.SqlClient and EF 6), no more.
//
// Usage: dotnet SqlServer.dll [--listen 127.0.0.1] [--port 1433] [--db FinalDistributionDb.sqlite]
//                             [--schema src/App_Data/FinalDistributionDb.sql] [--log]
// A database without tables is created from the schema (T-SQL CREATE TABLEs). --log prints
// every batch to stderr; a statement that fails is always printed there.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        var o = new Dictionary<string, string> { { "--listen", "127.0.0.1" }, { "--port", "1433" }, { "--db", "FinalDistributionDb.sqlite" }, { "--schema", "src/App_Data/FinalDistributionDb.sql" } };
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--log") Sql.Log = true;
            else if (o.ContainsKey(args[i]) && i + 1 < args.Length) o[args[i]] = args[++i];
            else
            {
                Console.Error.WriteLine("usage: SqlServer [--listen ADDRESS] [--port N] [--db FILE] [--schema FILE] [--log]");
                return 2;
            }
        }
        TcpListener listener;
        try
        {
            OpenDatabase(o["--db"], o["--schema"]);
            listener = new TcpListener(IPAddress.Parse(o["--listen"]), int.Parse(o["--port"]));
            listener.Start();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("cannot start: " + e.Message);
            return 1;
        }
        Console.WriteLine("SQL Server stand-in listening on " + o["--listen"] + "," + o["--port"] + ", database " + Path.GetFullPath(o["--db"]));
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    // Opens the SQLite file; when it has no tables yet, creates them from the schema.
    static void OpenDatabase(string path, string schema)
    {
        Sql.ConnectionString = new SqliteConnectionStringBuilder { DataSource = path, DefaultTimeout = 30, Pooling = false }.ToString();
        string ddl = Sql.LoadSchema(File.ReadAllText(schema));
        using (var c = new SqliteConnection(Sql.ConnectionString))
        {
            c.Open();
            new SqliteCommand("PRAGMA journal_mode=WAL", c).ExecuteNonQuery();
            if ((long)new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table'", c).ExecuteScalar() > 0) return;
            using (var tx = c.BeginTransaction())
            {
                new SqliteCommand(ddl, c, tx).ExecuteNonQuery();
                tx.Commit();
            }
            Console.WriteLine("created the database from " + schema);
        }
    }
}

// One client connection: TDS messages in, token streams out.
sealed class Session
{
    readonly TcpClient client;
    Stream stream;
    Sql sql;
    int packetSize = 4096;
    byte packetId;

    public Session(TcpClient client) { this.client = client; }

    public void Run()
    {
        try
        {
            using (client)
            {
                stream = client.GetStream();
                for (byte[] msg; (msg = Read(out int type, out int status)) != null;)
                {
                    var w = new TdsWriter();
                    try
                    {
                        if ((status & 0x08) != 0) sql?.Reset();   // a pooled connection is reused
                        switch (type)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(msg, w); break;
                            case 0x01: Batch(msg, w); break;
                            case 0x03: Rpc(msg, w); break;
                            case 0x0E: Transaction(msg, w); break;
                            case 0x06: w.Done(0xFD, 0x20, 0, 0); break;   // attention: acknowledged
                            default: throw new NotSupportedException("TDS message type " + type + " is not supported");
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("FAILED: " + e.Message);
                        w = new TdsWriter();
                        w.Error(e is SqlError se ? se.Number : 50000, e.Message);
                        w.Done(0xFD, 0x02, 0, 0);
                    }
                    Send(w.ToArray());
                }
            }
        }
        catch (IOException)
        {
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("connection failed: " + e);
        }
        finally
        {
            try { sql?.Close(); } catch { }
        }
    }

    // A whole message: its packets up to the one marked END OF MESSAGE.
    byte[] Read(out int type, out int status)
    {
        type = status = -1;
        var ms = new MemoryStream();
        var header = new byte[8];
        do
        {
            if (!ReadFull(header)) return null;
            type = type < 0 ? header[0] : type;
            status = status < 0 ? header[1] : status;
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFull(body)) return null;
            ms.Write(body, 0, body.Length);
        }
        while ((header[1] & 0x01) == 0);
        return ms.ToArray();
    }

    bool ReadFull(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
        {
            if ((r = stream.Read(b, n, b.Length - n)) == 0) return false;
        }
        return true;
    }

    // Sends a reply as tabular result packets of the agreed size.
    void Send(byte[] data)
    {
        for (int off = 0, n; off == 0 || off < data.Length; off += n)
        {
            n = Math.Min(packetSize - 8, data.Length - off);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(off + n >= data.Length ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[5] = 0x34;   // SPID 52
            packet[6] = ++packetId;
            Array.Copy(data, off, packet, 8, n);
            stream.Write(packet, 0, packet.Length);
            if (n == 0) break;
        }
    }

    // PRELOGIN: version 11.0.3000 (SQL Server 2012), encryption not supported, no MARS.
    void PreLogin(TdsWriter w)
    {
        byte[][] options = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; offset += options[i++].Length)
        {
            w.Bytes(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
        }
        w.Byte(0xFF);
        foreach (var b in options) w.Bytes(b);
    }

    // LOGIN7: any login is accepted; the reply names the database and the packet size.
    void Login(byte[] msg, TdsWriter w)
    {
        var r = new Tds(msg, 8);
        int size = r.Int();
        packetSize = size >= 512 && size <= 32767 ? size : 4096;
        r.Pos = 68;
        int offset = r.UShort(), length = r.UShort();
        r.Pos = offset;
        string database = length > 0 ? r.Unicode(length) : "master";
        sql = new Sql();
        const string name = "Microsoft SQL Server";
        w.EnvChange(1, database, "master");
        w.EnvChange(7, TdsWriter.Collation, new byte[0]);
        w.EnvChange(2, "us_english", "");
        w.Byte(0xAD);   // LOGINACK: SQL, TDS 7.4, name, version 11.0.3000
        w.UShort(1 + 4 + 1 + name.Length * 2 + 4);
        w.Bytes(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
        w.BVarChar(name);
        w.Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
    }

    void Batch(byte[] msg, TdsWriter w)
    {
        var r = new Tds(msg);
        r.SkipAllHeaders();
        sql.Run(r.Unicode((msg.Length - r.Pos) / 2), new Dictionary<string, (SqlType, object)>(), w, false);
    }

    // RPC: sp_executesql (procedure id 10) with the statement, the parameters' declarations
    // and the parameters.
    void Rpc(byte[] msg, TdsWriter w)
    {
        var r = new Tds(msg);
        r.SkipAllHeaders();
        int nameLength = r.UShort();
        string proc = nameLength == 0xFFFF ? "#" + r.UShort() : r.Unicode(nameLength);
        r.UShort();   // option flags
        var args = new List<(string Name, SqlType Type, object Value)>();
        while (r.More)
        {
            string name = r.BVarChar();
            r.Byte();   // status flags
            var value = r.Param(out var type);
            args.Add((name.ToLowerInvariant(), type, value));
        }
        if ((proc != "#10" && !proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)) || args.Count == 0)
        {
            throw new SqlError(2812, "Could not find stored procedure '" + proc + "'.");
        }
        bool ok = sql.Run(args[0].Value as string ?? "", args.Skip(2).ToDictionary(a => a.Name, a => (a.Type, a.Value)), w, true);
        w.Byte(0x79);   // RETURNSTATUS
        w.Int(ok ? 0 : 1);
        w.Done(0xFE, ok ? 0 : 0x02, 0, 0);
    }

    // Transaction manager request: begin (5), commit (7) or rollback (8); others (save point,
    // DTC) are acknowledged.
    void Transaction(byte[] msg, TdsWriter w)
    {
        var r = new Tds(msg);
        r.SkipAllHeaders();
        int request = r.UShort();
        if (request == 5) sql.Begin(w);
        if (request == 7 || request == 8) sql.End(w, request == 7);
        w.Done(0xFD, 0, 0, 0);
    }
}
