// Part of the stand-in for Microsoft SQL Server, not SQL Server itself: the TDS protocol side,
// speaking to one client connection.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

// One client connection speaking TDS 7.4 ([MS-TDS]) without encryption.
class Tds
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };  // SQL_Latin1_General_CP1_CI_AS
    const byte DoneTok = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly Engine engine;
    byte packetId;

    public Tds(TcpClient client, Engine engine)
    {
        this.client = client;
        this.engine = engine;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, msg) = Read();
                if (msg == null) break;
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                switch (type)
                {
                    case 0x12: Prelogin(w); break;
                    case 0x10: Login(w); break;
                    case 0x01: Batch(w, msg); break;
                    case 0x03: Rpc(w, msg); break;
                    case 0x06: Done(w, DoneTok, 0x20, 0); break;  // attention: acknowledge
                    default: Error(w, 50000, $"The stand-in does not support TDS message type {type}."); Done(w, DoneTok, 0x02, 0); break;
                }
                w.Flush();
                Send(ms.ToArray());
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { client.Close(); }
    }

    // A message: packets joined until the end-of-message status bit.
    (byte, byte[]) Read()
    {
        var body = new MemoryStream();
        var h = new byte[8];
        while (true)
        {
            if (!Fill(h)) return (0, null);
            var d = new byte[((h[2] << 8) | h[3]) - 8];
            if (!Fill(d)) return (0, null);
            body.Write(d);
            if ((h[1] & 1) != 0) return (h[0], body.ToArray());
        }
    }

    bool Fill(byte[] b)
    {
        for (int o = 0; o < b.Length;)
        {
            int n = net.Read(b, o, b.Length - o);
            if (n <= 0) return false;
            o += n;
        }
        return true;
    }

    void Send(byte[] data)
    {
        const int max = 4096 - 8;
        int off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            net.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x34, ++packetId, 0 });
            net.Write(data, off, n);
            off += n;
        } while (off < data.Length);
    }

    static void Prelogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, MARS off; then the terminator and the data.
        byte[][] opts = { new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.Write(new byte[] { ids[i], (byte)(off >> 8), (byte)off, 0, (byte)opts[i].Length });
            off += opts[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var o in opts) w.Write(o);
    }

    /// <summary>
    /// Any login is accepted. The LOGIN7 message is never read, so user name, password and database
    /// are ignored, unlike SQL Server, which checks them.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        w.Write((byte)0xE3);  // ENVCHANGE: collation
        w.Write((ushort)8);
        w.Write((byte)7);
        w.Write((byte)5);
        w.Write(Collation);
        w.Write((byte)0);
        var prog = Encoding.Unicode.GetBytes("SqlServerStandIn");
        w.Write((byte)0xAD);  // LOGINACK
        w.Write((ushort)(1 + 4 + 1 + prog.Length + 4));
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0, 0, 4 });
        w.Write((byte)(prog.Length / 2));
        w.Write(prog);
        w.Write(new byte[] { 16, 0, 0x03, 0xE8 });
        Done(w, DoneTok, 0, 0);
    }

    static void Done(BinaryWriter w, byte token, ushort status, long count, ushort cmd = 0)
    {
        w.Write(token);
        w.Write(status);
        w.Write(cmd);
        w.Write(count);
    }

    static void Error(BinaryWriter w, int number, string msg)
    {
        if (msg.Length > 2000) msg = msg[..2000];
        var m = Encoding.Unicode.GetBytes(msg);
        var server = Encoding.Unicode.GetBytes("SqlServerStandIn");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + m.Length + 1 + server.Length + 1 + 4));
        w.Write(number);
        w.Write((byte)1);   // state
        w.Write((byte)16);  // class
        w.Write((ushort)(m.Length / 2));
        w.Write(m);
        w.Write((byte)(server.Length / 2));
        w.Write(server);
        w.Write((byte)0);   // proc name
        w.Write(1);         // line
    }

    static void WriteResult(BinaryWriter w, Result r, byte token)
    {
        if (r.Cols == null)
        {
            Done(w, token, (ushort)(r.Affected >= 0 ? 0x11 : 0x01), Math.Max(0, r.Affected));
            return;
        }
        // Every column is described as nullable nvarchar(max) and each value is sent as text. A
        // client therefore reads strings where SQL Server would send int, datetime or other typed
        // columns.
        w.Write((byte)0x81);  // COLMETADATA: every column nvarchar(max), nullable
        w.Write((ushort)r.Cols.Count);
        foreach (var c in r.Cols)
        {
            w.Write(0);
            w.Write((ushort)0x0001);
            w.Write((byte)0xE7);
            w.Write((ushort)0xFFFF);
            w.Write(Collation);
            var name = Encoding.Unicode.GetBytes(c);
            w.Write((byte)(name.Length / 2));
            w.Write(name);
        }
        foreach (var row in r.Rows)
        {
            w.Write((byte)0xD1);  // ROW, values as PLP
            foreach (var v in row)
            {
                if (v == null) { w.Write(ulong.MaxValue); continue; }
                var b = Encoding.Unicode.GetBytes(v);
                w.Write((ulong)b.Length);
                if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                w.Write(0);
            }
        }
        Done(w, token, 0x11, r.Rows.Count, 0xC1);
    }


    // SQLite wraps its messages as "SQLite Error 1: 'text'."; the client gets the text.
    static string Message(Exception e)
    {
        var m = System.Text.RegularExpressions.Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.$", System.Text.RegularExpressions.RegexOptions.Singleline);
        return m.Success ? m.Groups[1].Value : e.Message;
    }

    void Batch(BinaryWriter w, byte[] m)
    {
        int hl = BitConverter.ToInt32(m, 0);
        string sql = Encoding.Unicode.GetString(m, hl, m.Length - hl);
        var res = new List<Result>();
        Exception err = null;
        try { engine.RunBatch(sql, null, res); } catch (Exception e) { err = e; }
        foreach (var r in res) WriteResult(w, r, DoneTok);
        if (err != null) { Error(w, (err as SqlError)?.Number ?? 50000, Message(err)); Done(w, DoneTok, 0x02, 0); }
        else Done(w, DoneTok, 0, 0);
    }

    void Rpc(BinaryWriter w, byte[] m)
    {
        var res = new List<Result>();
        Exception err = null;
        try
        {
            int p = BitConverter.ToInt32(m, 0);
            int nl = BitConverter.ToUInt16(m, p);
            p += 2;
            string proc;
            // Of the numbered special procedures, only id 10 is mapped, to sp_executesql. Any
            // other id becomes a name such as #13, which is passed to RunProc unchanged.
            if (nl == 0xFFFF) { proc = BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, p); p += 2; }
            else { proc = Encoding.Unicode.GetString(m, p, nl * 2); p += nl * 2; }
            p += 2;  // option flags
            var names = new List<string>();
            var vals = new List<object>();
            while (p < m.Length && m[p] != 0xFF)
            {
                int l = m[p++];
                names.Add(Encoding.Unicode.GetString(m, p, l * 2).ToLowerInvariant());
                p += l * 2 + 1;  // name, status flags
                vals.Add(Value(m, ref p));
            }
            var prms = new Dictionary<string, object>();
            proc = proc.Replace("[", "").Replace("]", "");
            if (proc.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) proc = proc[4..];
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // The second argument, the parameter declarations, is skipped. Declared types and
                // OUTPUT markers therefore have no effect, and values keep the types read off the
                // wire.
                for (int i = 2; i < vals.Count; i++) prms[names[i]] = vals[i];
                engine.RunBatch(vals[0] as string ?? "", prms, res);
            }
            else
            {
                for (int i = 0; i < vals.Count; i++) prms[names[i]] = vals[i];
                engine.RunProc(proc, prms, res);
            }
        }
        catch (Exception e) { err = e; }
        foreach (var r in res) WriteResult(w, r, DoneInProc);
        if (err != null) { Error(w, (err as SqlError)?.Number ?? 50000, Message(err)); Done(w, DoneProc, 0x02, 0); return; }
        // The return status is always 0, and no output parameter values are sent back, unlike SQL
        // Server.
        w.Write((byte)0x79);  // RETURNSTATUS 0
        w.Write(0);
        Done(w, DoneProc, 0, 0);
    }

    // A parameter value: TYPE_INFO then the value.
    static object Value(byte[] m, ref int p)
    {
        byte t = m[p++];
        switch (t)
        {
            case 0x26: case 0x68:  // INTN, BITN
            {
                p++;
                int l = m[p++];
                long v = l switch { 0 => 0, 1 => m[p], 2 => BitConverter.ToInt16(m, p), 4 => BitConverter.ToInt32(m, p), _ => BitConverter.ToInt64(m, p) };
                p += l;
                return l == 0 ? null : v;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:  // NVARCHAR, NCHAR, VARCHAR, CHAR
            {
                int max = BitConverter.ToUInt16(m, p);
                p += 2 + 5;
                var enc = t is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (max != 0xFFFF)
                {
                    int l = BitConverter.ToUInt16(m, p);
                    p += 2;
                    if (l == 0xFFFF) return null;
                    p += l;
                    return enc.GetString(m, p - l, l);
                }
                if (BitConverter.ToUInt64(m, p) == ulong.MaxValue) { p += 8; return null; }
                p += 8;
                var buf = new MemoryStream();
                for (int cl; (cl = BitConverter.ToInt32(m, p)) != 0; p += cl) { p += 4; buf.Write(m, p, cl); }
                p += 4;
                return enc.GetString(buf.ToArray());
            }
            case 0x63: case 0x23:  // NTEXT, TEXT
            {
                p += 4 + 5;
                int l = BitConverter.ToInt32(m, p);
                p += 4;
                if (l < 0) return null;
                p += l;
                return (t == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(m, p - l, l);
            }
            // Parameters of any other type, such as datetime, decimal, float or binary, are
            // refused here, where SQL Server accepts them.
            default:
                throw new SqlError($"The stand-in does not support parameter type 0x{t:X2}.");
        }
    }
}
