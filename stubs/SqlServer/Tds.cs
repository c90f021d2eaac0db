// The TDS side of the stand-in: packets, tokens, value encodings, login and the request loop.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Column types the stand-in sends.</summary>
public enum T { I1, I2, I4, I8, Bit, F8, F4, Dec, Dt, Dt2, Date, NVar, NVarMax, Bin, BinMax, Guid }

public sealed class Col
{
    public string Name;
    public T Type;
    public byte Prec = 38, Scale;
    public Col(string name, T type, byte scale = 0) { Name = name; Type = type; Scale = scale; }
}

public sealed class ResultSet
{
    public List<Col> Cols = new();
    public List<object[]> Rows = new();
}

/// <summary>Reads and writes TDS messages (one message may span several packets).</summary>
public sealed class TdsIo
{
    readonly Stream s;
    public int PacketSize = 4096;
    byte packetId;
    public TdsIo(Stream s) { this.s = s; }

    void Fill(byte[] buf, int n)
    {
        int got = 0;
        while (got < n)
        {
            int r = s.Read(buf, got, n - got);
            if (r <= 0) throw new EndOfStreamException();
            got += r;
        }
    }

    /// <summary>Type, status of the first packet, and the whole payload.</summary>
    public (byte type, byte status, byte[] data) Read()
    {
        var ms = new MemoryStream();
        var head = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            Fill(head, 8);
            int len = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2));
            var body = new byte[len - 8];
            Fill(body, body.Length);
            if (first) { type = head[0]; status = head[1]; first = false; }
            ms.Write(body);
            if ((head[1] & 1) != 0) break;
        }
        return (type, status, ms.ToArray());
    }

    public void Send(byte type, byte[] payload)
    {
        int max = PacketSize - 8, pos = 0;
        do
        {
            int n = Math.Min(max, payload.Length - pos);
            var pkt = new byte[n + 8];
            pkt[0] = type;
            pkt[1] = (byte)(pos + n >= payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            pkt[6] = ++packetId;
            Array.Copy(payload, pos, pkt, 8, n);
            s.Write(pkt);
            pos += n;
        } while (pos < payload.Length);
        s.Flush();
    }
}

/// <summary>Builds a token stream.</summary>
public sealed class W
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream ms = new();
    public void B(int b) => ms.WriteByte((byte)b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void Raw(byte[] b) => ms.Write(b);
    public void BVar(string s) { B(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public byte[] ToArray() => ms.ToArray();
    public void Clear() => ms.SetLength(0);

    void WithLength(Action<W> body)
    {
        var inner = new W();
        body(inner);
        var b = inner.ToArray();
        U16(b.Length);
        Raw(b);
    }

    public void Message(int number, int cls, string msg, int state = 1, int line = 1)
    {
        B(cls > 10 ? 0xAA : 0xAB);
        WithLength(w =>
        {
            w.I32(number); w.B(state); w.B(cls); w.UsVar(msg);
            w.BVar(Session.ServerName); w.BVar(""); w.I32(line);
        });
    }

    public void Done(int token, int status, int cmd, long count)
    {
        B(token); U16(status); U16(cmd); I64(count);
    }

    public void EnvChange(int type, string newV, string oldV) => WithLength(w => { w.B(type); w.BVar(newV); w.BVar(oldV); }, 0xE3);
    public void EnvChange(int type, byte[] newV, byte[] oldV) =>
        WithLength(w => { w.B(type); w.B(newV.Length); w.Raw(newV); w.B(oldV.Length); w.Raw(oldV); }, 0xE3);

    void WithLength(Action<W> body, int token) { B(token); WithLength(body); }

    public void LoginAck() => WithLength(w =>
    {
        w.B(1); w.Raw(new byte[] { 0x74, 0, 0, 4 }); w.BVar("Microsoft SQL Server");
        w.Raw(new byte[] { 16, 0, 0x03, 0xE8 });
    }, 0xAD);

    public void ReturnStatus(int v) { B(0x79); I32(v); }

    public void ColMetadata(List<Col> cols)
    {
        B(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0); U16(0x0001 | 0x0008);
            switch (c.Type)
            {
                case T.I1: B(0x26); B(1); break;
                case T.I2: B(0x26); B(2); break;
                case T.I4: B(0x26); B(4); break;
                case T.I8: B(0x26); B(8); break;
                case T.Bit: B(0x68); B(1); break;
                case T.F8: B(0x6D); B(8); break;
                case T.F4: B(0x6D); B(4); break;
                case T.Dec: B(0x6A); B(17); B(c.Prec); B(c.Scale); break;
                case T.Dt: B(0x6F); B(8); break;
                case T.Dt2: B(0x2A); B(7); break;
                case T.Date: B(0x28); break;
                // Every nvarchar column is announced with an 8000-byte maximum, whereas SQL Server
                // sends each column's declared length.
                case T.NVar: B(0xE7); U16(8000); Raw(Collation); break;
                case T.NVarMax: B(0xE7); U16(0xFFFF); Raw(Collation); break;
                case T.Bin: B(0xA5); U16(8000); break;
                case T.BinMax: B(0xA5); U16(0xFFFF); break;
                case T.Guid: B(0x24); B(16); break;
            }
            BVar(c.Name ?? "");
        }
    }

    public void Row(List<Col> cols, object[] vals)
    {
        B(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
    }

    void Plp(byte[] b)
    {
        I64(b.Length);
        if (b.Length > 0) { I32(b.Length); Raw(b); }
        I32(0);
    }

    /// <summary>One value, already converted by Conv.To to the column's CLR type (or null).</summary>
    void Value(Col c, object v)
    {
        if (v == null)
        {
            if (c.Type is T.NVar or T.Bin) U16(0xFFFF);
            else if (c.Type is T.NVarMax or T.BinMax) I64(-1);
            else B(0);
            return;
        }
        switch (c.Type)
        {
            case T.I1: B(1); B((byte)(long)v); break;
            case T.I2: B(2); U16((short)(long)v); break;
            case T.I4: B(4); I32((int)(long)v); break;
            case T.I8: B(8); I64((long)v); break;
            case T.Bit: B(1); B((long)v != 0 ? 1 : 0); break;
            case T.F8: B(8); I64(BitConverter.DoubleToInt64Bits((double)v)); break;
            case T.F4: B(4); I32(BitConverter.SingleToInt32Bits((float)(double)v)); break;
            case T.Dec:
                {
                    var d = (decimal)v;
                    var mag = new BigInteger(Math.Round(Math.Abs(d) * Pow10(c.Scale)));
                    B(17); B(d < 0 ? 0 : 1);
                    var bytes = new byte[16];
                    mag.ToByteArray(true).CopyTo(bytes, 0);
                    Raw(bytes);
                    break;
                }
            case T.Dt:
                {
                    var dt = (DateTime)v;
                    int days = (int)(dt.Date - new DateTime(1900, 1, 1)).TotalDays;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    B(8); I32(days); I32((int)ticks);
                    break;
                }
            case T.Dt2:
                {
                    var dt = (DateTime)v;
                    B(8);
                    long t = dt.TimeOfDay.Ticks;
                    for (int i = 0; i < 5; i++) B((int)(t >> (8 * i)));
                    Days3(dt);
                    break;
                }
            case T.Date: B(3); Days3((DateTime)v); break;
            case T.NVar: { var b = Encoding.Unicode.GetBytes((string)v); U16(b.Length); Raw(b); break; }
            case T.NVarMax: Plp(Encoding.Unicode.GetBytes((string)v)); break;
            case T.Bin: { var b = (byte[])v; U16(b.Length); Raw(b); break; }
            case T.BinMax: Plp((byte[])v); break;
            case T.Guid: B(16); Raw(((Guid)v).ToByteArray()); break;
        }
    }

    void Days3(DateTime dt)
    {
        int days = (int)(dt.Date - DateTime.MinValue).TotalDays;
        B(days); B(days >> 8); B(days >> 16);
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
}

/// <summary>Reads request payloads.</summary>
public sealed class R
{
    readonly byte[] d;
    public int Pos;
    public R(byte[] d, int pos = 0) { this.d = d; Pos = pos; }
    public bool End => Pos >= d.Length;
    public byte U8() => d[Pos++];
    public int U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = d.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string UStr(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public void SkipAllHeaders() { int total = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos)); Pos += total; }

    /// <summary>An RPC parameter value (TYPE_INFO then data), converted to what SQLite stores.</summary>
    public object Param()
    {
        byte t = U8();
        int scale = 0, maxLen = 0;
        bool plp = false, text = false, unicode = false;
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: U8(); break;
            case 0x6A: case 0x6C: U8(); U8(); scale = U8(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: scale = U8(); break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                maxLen = U16(); Pos += 5; plp = maxLen == 0xFFFF; text = true; unicode = t is 0xE7 or 0xEF; break;
            case 0xA5: case 0xAD: maxLen = U16(); plp = maxLen == 0xFFFF; break;
            default: throw new SqlErr(8016, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter type 0x{t:X2} is not supported by the stand-in.");
        }
        byte[] data;
        if (plp)
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(Bytes(n)); }
            data = ms.ToArray();
        }
        else if (maxLen > 0 || t is 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD)
        {
            int n = U16();
            if (n == 0xFFFF) return null;
            data = Bytes(n);
        }
        else
        {
            int n = U8();
            if (n == 0) return null;
            data = Bytes(n);
        }
        if (text) return unicode ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
        switch (t)
        {
            case 0xA5: case 0xAD: return data;
            case 0x26:
                return data.Length switch
                {
                    1 => (long)data[0], 2 => (long)BinaryPrimitives.ReadInt16LittleEndian(data),
                    4 => (long)BinaryPrimitives.ReadInt32LittleEndian(data), _ => BinaryPrimitives.ReadInt64LittleEndian(data)
                };
            case 0x68: return data[0] != 0 ? 1L : 0L;
            case 0x6D:
                return data.Length == 4 ? (double)BinaryPrimitives.ReadSingleLittleEndian(data) : BinaryPrimitives.ReadDoubleLittleEndian(data);
            case 0x6E:
                {
                    long m = data.Length == 4 ? BinaryPrimitives.ReadInt32LittleEndian(data)
                        : ((long)BinaryPrimitives.ReadInt32LittleEndian(data) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(4));
                    return (double)(m / 10000m);
                }
            case 0x6A: case 0x6C:
                {
                    var mag = new BigInteger(data.AsSpan(1), true);
                    var v = (decimal)mag;
                    for (int i = 0; i < scale; i++) v /= 10;
                    return (double)(data[0] == 0 ? -v : v);
                }
            case 0x6F:
                {
                    DateTime dt;
                    if (data.Length == 4)
                        dt = new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(data))
                            .AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2)));
                    else
                        dt = new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(data))
                            .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(4)) * (TimeSpan.TicksPerSecond / 300.0)));
                    return Conv.DateText(dt, false);
                }
            case 0x28: return Conv.Days3(data, 0).ToString("yyyy-MM-dd");
            case 0x29: case 0x2A: case 0x2B:
                {
                    int tl = data.Length - (t == 0x29 ? 0 : 3) - (t == 0x2B ? 2 : 0);
                    long units = 0;
                    for (int i = tl - 1; i >= 0; i--) units = (units << 8) | data[i];
                    for (int i = scale; i < 7; i++) units *= 10;
                    if (t == 0x29) return new TimeSpan(units).ToString(@"hh\:mm\:ss\.fffffff");
                    var dt = Conv.Days3(data, tl).AddTicks(units);
                    if (t == 0x2B)
                    {
                        int off = BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(tl + 3));
                        return new DateTimeOffset(dt.AddMinutes(off), TimeSpan.FromMinutes(off)).ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz");
                    }
                    return Conv.DateText(dt, true);
                }
            case 0x24: return new Guid(data).ToString().ToUpperInvariant();
        }
        return null;
    }
}

public sealed class SqlErr : Exception
{
    public int Number, Class;
    public SqlErr Next;
    public SqlErr(int number, string msg, int cls = 16, SqlErr next = null) : base(msg) { Number = number; Class = cls; Next = next; }
}

/// <summary>One client connection: login, then requests until the socket closes or the session is killed.</summary>
public sealed partial class Session
{
    public static string ServerName = Environment.MachineName;
    static int nextSpid = 51;
    public static readonly Dictionary<int, Session> All = new();

    readonly TcpClient client;
    readonly TdsIo io;
    public readonly W Out = new();
    public int Spid;
    public string User = "", Host = "", App = "", LoginDb = "master";
    public volatile bool Killed;
    public DateTime LoginTime = DateTime.Now;

    public Session(TcpClient client)
    {
        this.client = client;
        io = new TdsIo(client.GetStream());
        lock (All) { Spid = nextSpid++; All[Spid] = this; }
    }

    public static List<Session> Snapshot() { lock (All) return All.Values.ToList(); }

    public void Kill()
    {
        Killed = true;
        lock (All) All.Remove(Spid);
        try { client.Close(); } catch { }
    }

    public void Run()
    {
        try
        {
            var (type, _, data) = io.Read();
            if (type != 0x12) return;
            io.Send(0x04, Prelogin());
            (type, _, data) = io.Read();
            if (type != 0x10 || !Login(data)) return;
            while (!Killed)
            {
                (type, var status, data) = io.Read();
                if (Killed) break;
                Out.Clear();
                if ((status & 0x18) != 0 && type != 0x06) Reset((status & 0x10) != 0);
                switch (type)
                {
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: TransactionRequest(data); break;
                    case 0x06: Out.Done(0xFD, 0x20, 0, 0); break;
                    default: Out.Message(4014, 20, $"The stand-in does not handle TDS packet type 0x{type:X2}."); Out.Done(0xFD, 2, 0, 0); break;
                }
                io.Send(0x04, Out.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException or EndOfStreamException) { }
        catch (Exception e) { Console.Error.WriteLine($"session {Spid}: {e}"); }
        finally
        {
            lock (All) All.Remove(Spid);
            CloseDb();
            try { client.Close(); } catch { }
        }
    }

    static byte[] Prelogin()
    {
        var opts = new (byte tok, byte[] val)[]
        {
            (0, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }),
            (3, new byte[4]), (4, new byte[] { 0 }),
        };
        var w = new W();
        int off = opts.Length * 5 + 1;
        foreach (var (tok, val) in opts)
        {
            w.B(tok); w.B(off >> 8); w.B(off & 0xFF); w.B(0); w.B(val.Length);
            off += val.Length;
        }
        w.B(0xFF);
        foreach (var (_, val) in opts) w.Raw(val);
        return w.ToArray();
    }

    bool Login(byte[] d)
    {
        var r = new R(d);
        string Str(int at) { r.Pos = at; int off = r.U16(), n = r.U16(); r.Pos = off; return r.UStr(n); }
        r.Pos = 8;
        int packetSize = r.I32();
        Host = Str(36); User = Str(40); App = Str(48);
        var db = Str(68);
        if (db == "") db = "master";
        // LOGIN7 sends the password with each byte's nibbles swapped and XORed with 0xA5
        r.Pos = 44; int pwOff = r.U16(), pwLen = r.U16(); r.Pos = pwOff;
        var pw = r.Bytes(pwLen * 2).Select(x => (byte)(((x ^ 0xA5) << 4 | (x ^ 0xA5) >> 4) & 0xFF)).ToArray();
        try
        {
            // Only the sa login with the one configured password is accepted, whereas SQL Server
            // checks any login it has, including Windows logins.
            if (!string.Equals(User, "sa", StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(pw) != Program.SaPassword)
                throw new SqlErr(18456, $"Login failed for user '{User}'.", 14);
            var info = Catalog.Find(db);
            if (info == null || info.State != "ONLINE") throw new SqlErr(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11);
            CheckSingleUser(info);
            OpenDb(info);
        }
        catch (SqlErr e)
        {
            if (e.Number != 18456) Out.Message(e.Number, e.Class, e.Message);
            Out.Message(18456, 14, $"Login failed for user '{User}'.");
            Out.Done(0xFD, 2, 0, 0);
            io.Send(0x04, Out.ToArray());
            return false;
        }
        LoginDb = Db.Name;
        Out.EnvChange(1, Db.Name, "master");
        Out.EnvChange(7, W.Collation, Array.Empty<byte>());
        Out.EnvChange(2, "us_english", "");
        Out.LoginAck();
        if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
        Out.EnvChange(4, packetSize.ToString(), "4096");
        Out.Done(0xFD, 0, 0, 0);
        io.Send(0x04, Out.ToArray());
        io.PacketSize = packetSize;
        return true;
    }

    void Batch(byte[] d)
    {
        var r = new R(d);
        r.SkipAllHeaders();
        var sql = Encoding.Unicode.GetString(d, r.Pos, d.Length - r.Pos);
        RunBatch(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), false);
    }

    void Rpc(byte[] d)
    {
        var r = new R(d);
        r.SkipAllHeaders();
        while (!r.End)
        {
            int n = r.U16();
            string proc = n == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.UStr(n);
            r.U16();
            var pars = new List<(string name, object val)>();
            try
            {
                while (!r.End && r.U8() is var nl && nl != 0x80 && nl != 0xFF)
                {
                    var name = r.UStr(nl);
                    r.U8();
                    pars.Add((name, r.Param()));
                }
            }
            catch (SqlErr e) { Out.Message(e.Number, e.Class, e.Message); Out.Done(0xFE, 2, 0, 0); return; }
            // Any procedure other than sp_executesql is answered with error 2812, whereas SQL
            // Server runs stored procedures by name.
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Out.Message(2812, 16, $"Could not find stored procedure '{proc}'.");
                Out.Done(0xFE, 2, 0, 0);
                return;
            }
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The parameter definition string in the second parameter is skipped, so values are
            // bound by name without the checks SQL Server makes against those declarations.
            for (int i = 2; i < pars.Count; i++) vars[pars[i].name] = pars[i].val;
            RunBatch(pars.Count > 0 ? pars[0].val as string ?? "" : "", vars, true);
            if (r.End) break;
        }
    }

    void TransactionRequest(byte[] d)
    {
        var r = new R(d);
        r.SkipAllHeaders();
        int type = r.U16();
        try
        {
            if (type == 5) BeginTran();
            else if (type == 7) CommitTran();
            else if (type == 8) RollbackTran();
            else if (type == 9) { }
            else throw new SqlErr(4014, $"Transaction manager request {type} is not handled by the stand-in.");
            Out.Done(0xFD, 0, 0, 0);
        }
        catch (SqlErr e) { Out.Message(e.Number, e.Class, e.Message); Out.Done(0xFD, 2, 0, 0); }
    }
}

/// <summary>Conversions between SQLite values and the values sent.</summary>
public static class Conv
{
    public static string DateText(DateTime dt, bool seven) =>
        dt.ToString(seven ? "yyyy-MM-dd HH:mm:ss.fffffff" : "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);

    public static DateTime Days3(byte[] d, int at) => DateTime.MinValue.AddDays(d[at] | (d[at + 1] << 8) | (d[at + 2] << 16));

    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>A SQLite value (long, double, string, byte[] or null) as the CLR value W.Value expects for type t.</summary>
    public static object To(T t, object v)
    {
        if (v == null) return null;
        switch (t)
        {
            case T.I1: case T.I2: case T.I4: case T.I8: case T.Bit:
                return v switch
                {
                    long l => l, double d => (long)d,
                    string s when long.TryParse(s, out var l) => l,
                    string s when double.TryParse(s, System.Globalization.NumberStyles.Float, Inv, out var d) => (long)d,
                    string s when bool.TryParse(s, out var b) => b ? 1L : 0L,
                    _ => null
                };
            case T.F8: case T.F4:
                return v switch
                {
                    long l => (double)l, double d => d,
                    string s when double.TryParse(s, System.Globalization.NumberStyles.Float, Inv, out var d) => d, _ => null
                };
            case T.Dec:
                return v switch
                {
                    long l => (decimal)l, double d => (decimal)d,
                    string s when decimal.TryParse(s, System.Globalization.NumberStyles.Float, Inv, out var m) => m, _ => null
                };
            case T.Dt: case T.Dt2: case T.Date:
                if (v is string ds && DateTime.TryParse(ds, Inv, System.Globalization.DateTimeStyles.None, out var dt))
                    return t == T.Date ? dt.Date : dt;
                return null;
            case T.NVar: case T.NVarMax:
                return v switch
                {
                    string s => s, long l => l.ToString(Inv), double d => d.ToString("R", Inv),
                    byte[] b => Encoding.UTF8.GetString(b), _ => v.ToString()
                };
            case T.Bin: case T.BinMax:
                return v switch { byte[] b => b, string s => Encoding.UTF8.GetBytes(s), long l => BitConverter.GetBytes(l), _ => null };
            case T.Guid:
                return v switch
                {
                    string s when Guid.TryParse(s, out var g) => g, byte[] b when b.Length == 16 => new Guid(b), _ => null
                };
        }
        return null;
    }

    /// <summary>The type for a declared SQL type name such as "nvarchar(150)", or null when unknown.</summary>
    public static Col FromDecl(string name, string decl)
    {
        if (string.IsNullOrEmpty(decl)) return null;
        var m = System.Text.RegularExpressions.Regex.Match(decl.Trim().ToLowerInvariant(), @"^\[?([a-z_0-9 ]+?)\]?\s*(?:\(\s*(-?\w+)\s*(?:,\s*(\d+)\s*)?\))?$");
        if (!m.Success) return null;
        var b = m.Groups[1].Value.Trim();
        int.TryParse(m.Groups[2].Value, out var a1);
        bool max = m.Groups[2].Value is "-1" or "max" || a1 > 4000;
        switch (b)
        {
            case "int": case "integer": return new Col(name, T.I4);
            case "bigint": return new Col(name, T.I8);
            case "smallint": return new Col(name, T.I2);
            case "tinyint": return new Col(name, T.I1);
            case "bit": return new Col(name, T.Bit);
            case "float": case "double": case "double precision": return new Col(name, T.F8);
            case "real": return new Col(name, T.F4);
            case "decimal": case "numeric":
                // Precision is always 38 whatever is declared, whereas SQL Server reports the
                // column's declared precision.
                return new Col(name, T.Dec, (byte)(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0)) { Prec = 38 };
            // money and smallmoney go out as decimal with scale 4 rather than as the money types
            // SQL Server sends.
            case "money": case "smallmoney": return new Col(name, T.Dec, 4);
            case "datetime": case "smalldatetime": return new Col(name, T.Dt);
            // datetimeoffset is sent as datetime2 with no offset, unlike SQL Server, which sends
            // the offset with the value.
            case "datetime2": case "datetimeoffset": return new Col(name, T.Dt2);
            case "date": return new Col(name, T.Date);
            // char, varchar and time columns are sent as nvarchar text, whereas SQL Server sends
            // them with their own types.
            case "char": case "varchar": case "nchar": case "nvarchar": case "sysname": case "time":
                return new Col(name, max ? T.NVarMax : T.NVar);
            case "text": case "ntext": case "xml": return new Col(name, T.NVarMax);
            case "binary": case "varbinary": case "rowversion": case "timestamp":
                return new Col(name, max ? T.BinMax : T.Bin);
            case "image": return new Col(name, T.BinMax);
            case "uniqueidentifier": return new Col(name, T.Guid);
        }
        return null;
    }
}
