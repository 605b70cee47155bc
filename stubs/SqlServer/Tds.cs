// SQL Server stand-in. SQL Server cannot run on this machine, so this small program takes its
// place for the site: it speaks the part of TDS 7.4 (MS-TDS) that System.Data.SqlClient uses
// (PRELOGIN without TLS, LOGIN7, SQL batches, RPC and sp_executesql) on 127.0.0.1:14330 and keeps
// its data in SQLite (Engine.cs). It runs only the T-SQL the site and db/ send; it is not a
// general SQL Server.
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        string dbFolder = args.Length > 0 ? args[0] : "db";
        string dataFile = args.Length > 1 ? args[1] : "standin.db";
        int port = args.Length > 2 ? int.Parse(args[2]) : 14330;
        var engine = new Engine(dataFile, dbFolder);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new TdsSession(client, engine).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>Writes TDS tokens into a little-endian buffer.</summary>
class TokenWriter
{
    public readonly MemoryStream Stream = new MemoryStream();
    public readonly BinaryWriter Writer;
    public TokenWriter() { Writer = new BinaryWriter(Stream); }
    public void U8(int b) { Writer.Write((byte)b); }
    public void U16(int v) { Writer.Write((ushort)v); }
    public void BVarChar(string s) { U8(s.Length); Writer.Write(Encoding.Unicode.GetBytes(s)); }
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void Done(int token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); Writer.Write(count);
    }

    public void Error(string message)
    {
        var t = new TokenWriter();
        t.Writer.Write(50000); t.U8(1); t.U8(16);
        t.U16(message.Length); t.Writer.Write(Encoding.Unicode.GetBytes(message));
        t.BVarChar("standin"); t.BVarChar(""); t.Writer.Write(1);
        U8(0xAA); U16((int)t.Stream.Length); Writer.Write(t.Stream.ToArray());
    }

    // Column types: 'I' bigint, 'F' float, 'D' datetime, else nvarchar.
    public void TypeInfo(char type)
    {
        switch (type)
        {
            case 'I': U8(0x26); U8(8); break;
            case 'F': U8(0x6D); U8(8); break;
            case 'D': U8(0x6F); U8(8); break;
            // Every column that is not bigint, float or datetime is described as nvarchar(4000),
            // whatever its real type; a real server reports each column's declared type.
            default: U8(0xE7); U16(8000); Writer.Write(Collation); break;
        }
    }

    public void Value(char type, object v)
    {
        bool isNull = v == null || v is DBNull;
        switch (type)
        {
            case 'I': if (isNull) U8(0); else { U8(8); Writer.Write(Convert.ToInt64(v)); } break;
            case 'F': if (isNull) U8(0); else { U8(8); Writer.Write(Convert.ToDouble(v)); } break;
            case 'D':
                DateTime d;
                if (isNull || !Engine.TryDate(v, out d)) { U8(0); break; }
                U8(8);
                Writer.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                Writer.Write((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            default:
                if (isNull) { U16(0xFFFF); break; }
                string s = Engine.Text(v);
                // Text longer than 4000 characters is cut, where a real nvarchar(max) column would
                // return the whole value.
                if (s.Length > 4000) s = s.Substring(0, 4000);
                U16(s.Length * 2); Writer.Write(Encoding.Unicode.GetBytes(s)); break;
        }
    }

    public void ResultSet(ResultSet rs)
    {
        U8(0x81); U16(rs.Columns.Count);
        for (int i = 0; i < rs.Columns.Count; i++)
        {
            Writer.Write(0); U16(0x0001 | 0x0008); TypeInfo(rs.Types[i]); BVarChar(rs.Columns[i]);
        }
        foreach (var row in rs.Rows)
        {
            U8(0xD1);
            for (int i = 0; i < row.Length; i++) Value(rs.Types[i], row[i]);
        }
    }
}

/// <summary>One client connection: reads TDS messages and answers them.</summary>
class TdsSession
{
    const int PacketSize = 4096;
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly Engine engine;

    public TdsSession(TcpClient client, Engine engine)
    {
        this.client = client; this.engine = engine; stream = client.GetStream();
    }

    byte[] ReadExact(int n)
    {
        var buf = new byte[n];
        int got = 0;
        while (got < n)
        {
            int r = stream.Read(buf, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return buf;
    }

    int ReadMessage(out byte[] payload)
    {
        var ms = new MemoryStream();
        int type = 0;
        payload = null;
        while (true)
        {
            var h = ReadExact(8);
            if (h == null) return -1;
            type = h[0];
            int len = (h[2] << 8) | h[3];
            var body = ReadExact(len - 8);
            if (body == null) return -1;
            ms.Write(body, 0, body.Length);
            if ((h[1] & 1) != 0) break;
        }
        payload = ms.ToArray();
        return type;
    }

    void Send(byte[] data)
    {
        int offset = 0, id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = 4; p[1] = (byte)(last ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)((n + 8) & 0xFF);
            // The SPID bytes of each reply header are left at 0, whereas a real server puts the
            // session's process ID there.
            p[6] = (byte)(id++ & 0xFF);
            Buffer.BlockCopy(data, offset, p, 8, n);
            stream.Write(p, 0, p.Length);
            offset += n;
        } while (offset < data.Length);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                int type = ReadMessage(out var payload);
                if (type < 0) break;
                var t = new TokenWriter();
                switch (type)
                {
                    case 18: Send(PreLogin()); continue;
                    // The LOGIN7 payload is never read, so any user name and password are
                    // accepted; a real SQL Server checks the credentials and rejects a failed
                    // login.
                    case 16: LoginAck(t); break;
                    case 1: Batch(payload, t); break;
                    case 3: Rpc(payload, t); break;
                    case 6: t.Done(0xFD, 0x20, 0, 0); break;
                    default: t.Done(0xFD, 0, 0, 0); break;
                }
                Send(t.Stream.ToArray());
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { client.Close(); }
    }

    static byte[] PreLogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, then the terminator.
        byte[][] data = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var ms = new MemoryStream();
        int offset = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            ms.WriteByte((byte)i);
            ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte(0); ms.WriteByte((byte)data[i].Length);
            offset += data[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var d in data) ms.Write(d, 0, d.Length);
        return ms.ToArray();
    }

    static void EnvChange(TokenWriter t, int type, byte[] value)
    {
        t.U8(0xE3); t.U16(value.Length + 1); t.U8(type); t.Writer.Write(value);
    }

    static byte[] Pair(string newValue, string oldValue)
    {
        var t = new TokenWriter(); t.BVarChar(newValue); t.BVarChar(oldValue); return t.Stream.ToArray();
    }

    static void LoginAck(TokenWriter t)
    {
        // The database context is always reported as master; a real server switches to the
        // database named in LOGIN7.
        EnvChange(t, 1, Pair("master", "master"));
        var collation = new byte[] { 5 }.Concat(TokenWriter.Collation).Append((byte)0).ToArray();
        EnvChange(t, 7, collation);
        // The packet size is fixed at 4096 rather than the size the client asked for in LOGIN7.
        EnvChange(t, 4, Pair(PacketSize.ToString(), PacketSize.ToString()));
        var ack = new TokenWriter();
        ack.U8(1); ack.Writer.Write(new byte[] { 0x74, 0, 0, 4 }); ack.BVarChar("SQL Server stand-in"); ack.Writer.Write(new byte[] { 16, 0, 0, 0 });
        t.U8(0xAD); t.U16((int)ack.Stream.Length); t.Writer.Write(ack.Stream.ToArray());
        t.Done(0xFD, 0, 0, 0);
    }

    static int SkipHeaders(byte[] p)
    {
        return p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 0;
    }

    void Batch(byte[] p, TokenWriter t)
    {
        int start = SkipHeaders(p);
        string sql = Encoding.Unicode.GetString(p, start, p.Length - start);
        var results = new List<object>();
        string error = engine.RunBatch(sql, new Dictionary<string, object>(), results);
        WriteResults(t, results, 0xFD);
        if (error != null) { t.Error(error); t.Done(0xFD, 0x02, 0, 0); }
        else t.Done(0xFD, 0, 0, 0);
    }

    void WriteResults(TokenWriter t, List<object> results, int doneToken)
    {
        foreach (var r in results)
        {
            if (r is ResultSet rs) { t.ResultSet(rs); t.Done(doneToken, 0x01 | 0x10, 0xC1, rs.Rows.Count); }
            else t.Done(doneToken, 0x01 | 0x10, 0xC3, (int)r);
        }
    }

    void Rpc(byte[] p, TokenWriter t)
    {
        var r = new RpcReader(p, SkipHeaders(p));
        string name = r.ProcName();
        r.U16();
        var parameters = new List<(string name, object value, bool output)>();
        while (r.Pos < p.Length)
        {
            string pname = r.BVarChar();
            int status = r.U8();
            object value = r.TypedValue();
            if (pname != "" && !pname.StartsWith("@")) pname = "@" + pname;
            parameters.Add((pname, value, (status & 1) != 0));
        }
        var results = new List<object>();
        var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        string error;
        int returnStatus = 0;
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var vars = new Dictionary<string, object>();
            for (int i = 2; i < parameters.Count; i++) vars[parameters[i].name.ToLowerInvariant()] = parameters[i].value;
            error = engine.RunBatch(Engine.Text(parameters[0].value), vars, results);
        }
        else
        {
            var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var prm in parameters) args[prm.name] = prm.value;
            error = engine.RunProcedure(name, args, results, outputs, out returnStatus);
        }
        WriteResults(t, results, 0xFF);
        if (error != null) { t.Error(error); t.Done(0xFE, 0x02, 0, 0); return; }
        t.U8(0x79); t.Writer.Write(returnStatus);
        for (int i = 0; i < parameters.Count; i++)
        {
            if (!parameters[i].output) continue;
            outputs.TryGetValue(parameters[i].name, out var v);
            // An output parameter's type is guessed from the returned value, not taken from the
            // type the client declared; a missing value becomes a null string.
            char type = v is long || v is int ? 'I' : v is double ? 'F' : 'S';
            t.U8(0xAC); t.U16(i); t.BVarChar(parameters[i].name); t.U8(1); t.Writer.Write(0); t.U16(0x0001);
            t.TypeInfo(type); t.Value(type, v);
        }
        t.Done(0xFE, 0, 0xE0, 0);
    }
}

/// <summary>Reads the name and the typed parameters of an RPC request.</summary>
class RpcReader
{
    readonly byte[] p;
    public int Pos;
    public RpcReader(byte[] p, int pos) { this.p = p; Pos = pos; }
    public int U8() { return p[Pos++]; }
    public int U16() { int v = p[Pos] | (p[Pos + 1] << 8); Pos += 2; return v; }
    string Chars(int n) { string s = Encoding.Unicode.GetString(p, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() { return Chars(U8()); }

    public string ProcName()
    {
        int len = U16();
        if (len == 0xFFFF)
        {
            int id = U16();
            return id == 10 ? "sp_executesql" : "proc" + id;
        }
        return Chars(len);
    }

    byte[] Take(int n) { var b = new byte[n]; Buffer.BlockCopy(p, Pos, b, 0, n); Pos += n; return b; }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(p, Pos); Pos += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int chunk = BitConverter.ToInt32(p, Pos); Pos += 4;
            if (chunk == 0) break;
            ms.Write(p, Pos, chunk); Pos += chunk;
        }
        return ms.ToArray();
    }

    // The parameter types SqlClient sends for the pages' values: int, DateTime and strings.
    public object TypedValue()
    {
        int type = U8();
        switch (type)
        {
            case 0x26: case 0x6F:
                {
                    U8();
                    int len = U8();
                    if (len == 0) return null;
                    var b = Take(len);
                    if (type == 0x26) return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToInt32(b, 4) / 0.3));
                }
            case 0xE7: case 0xA7:
                {
                    int max = U16();
                    Pos += TokenWriter.Collation.Length;
                    byte[] b;
                    if (max == 0xFFFF) b = Plp();
                    else { int len = U16(); b = len == 0xFFFF ? null : Take(len); }
                    if (b == null) return null;
                    // varchar bytes are always read as Latin-1, whereas a real server uses the
                    // code page of the parameter's collation.
                    return type == 0xE7 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                }
            // Any other parameter type, such as bit, decimal or uniqueidentifier, is refused here;
            // a real server accepts it.
            default: throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }
}
