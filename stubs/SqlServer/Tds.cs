// Stand-in for SQL Server used to run this library here, handing the work to PostgreSQL.
// This file: the TDS 7.4 wire format (packets, reply tokens, RPC parameters) that
// System.Data.SqlClient uses.
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>Reads whole messages (joined from packets) and sends replies split into packets.</summary>
sealed class TdsStream
{
    readonly Stream s;
    public TdsStream(Stream s) { this.s = s; }

    /// <summary>Returns null at end of stream; status is that of the first packet.</summary>
    public (byte type, byte status, byte[] data)? Read()
    {
        var ms = new MemoryStream();
        byte type = 0, status = 0; bool first = true;
        var hdr = new byte[8];
        while (true)
        {
            if (!Fill(hdr, 8)) return null;
            int len = hdr[2] << 8 | hdr[3];
            var body = new byte[len - 8];
            if (!Fill(body, body.Length)) return null;
            ms.Write(body);
            if (first) { type = hdr[0]; status = hdr[1]; first = false; }
            if ((hdr[1] & 0x01) != 0) break;
        }
        return (type, status, ms.ToArray());
    }

    bool Fill(byte[] b, int n)
    {
        int got = 0;
        while (got < n) { int r = s.Read(b, got, n - got); if (r <= 0) return false; got += r; }
        return true;
    }

    public void Send(byte type, byte[] payload)
    {
        // Packets are always 4096 bytes, matching the size the login reply announces whatever the
        // client requested, where SQL Server honours the requested size within its limits.
        const int max = 4096 - 8;
        int pos = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, payload.Length - pos);
            bool last = pos + n >= payload.Length;
            var pk = new byte[n + 8];
            pk[0] = type; pk[1] = (byte)(last ? 1 : 0);
            pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[6] = id++;
            Array.Copy(payload, pos, pk, 8, n);
            s.Write(pk);
            pos += n;
        } while (pos < payload.Length);
        s.Flush();
    }
}

/// <summary>Builds the reply token stream.</summary>
sealed class TokenWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream m = new();
    int lastDone = -1;
    public bool Empty => m.Length == 0;

    public void U8(int v) => m.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) => m.Write(b);
    public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public byte[] ToArray() => m.ToArray();

    public void EnvChange(int type, string nw, string old)
    {
        U8(0xE3); U16(3 + 2 * nw.Length + 2 * old.Length); U8(type); BVarChar(nw); BVarChar(old);
    }

    public void LoginAck()
    {
        const string prog = "SQL stand-in";
        U8(0xAD); U16(1 + 4 + 1 + 2 * prog.Length + 4); U8(1);
        Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(prog); Bytes(new byte[] { 16, 0, 0, 0 });
    }

    /// <summary>token: 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC; status 0x01 more, 0x02 error, 0x10 count.</summary>
    public void Done(int token, int status, int cmd, long count)
    {
        U8(token); lastDone = (int)m.Length; U16(status); U16(cmd); I64(count);
    }

    /// <summary>Clears the "more" bit of the last DONE written.</summary>
    public void EndBatch()
    {
        if (lastDone < 0) return;
        var buf = m.GetBuffer();
        buf[lastDone] = (byte)(buf[lastDone] & ~0x01);
    }

    public void Error(int number, string msg)
    {
        const string server = "standin";
        U8(0xAA); U16(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 4);
        I32(number); U8(1); U8(16); UsVarChar(msg); BVarChar(server); BVarChar(""); I32(1);
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    /// <summary>COLMETADATA and ROWs for one result set; column types are chosen from the CLR types.</summary>
    public void Result(string[] names, Type[] types, List<object[]> rows)
    {
        int n = names.Length;
        var scale = new int[n];
        for (int c = 0; c < n; c++)
            if (types[c] == typeof(decimal))
                foreach (var r in rows)
                    if (r[c] is decimal d) scale[c] = Math.Max(scale[c], (decimal.GetBits(d)[3] >> 16) & 0xFF);
        U8(0x81); U16(n);
        for (int c = 0; c < n; c++)
        {
            I32(0); U16(0x0001);
            var t = types[c];
            // Column types come from the CLR value types: every column is flagged nullable, text
            // arrives as nvarchar(max), and dates and date-time offsets arrive as datetime, unlike
            // SQL Server, which describes each column's declared type and nullability.
            if (t == typeof(int)) { U8(0x26); U8(4); }
            else if (t == typeof(short)) { U8(0x26); U8(2); }
            else if (t == typeof(long)) { U8(0x26); U8(8); }
            else if (t == typeof(byte)) { U8(0x26); U8(1); }
            else if (t == typeof(bool)) { U8(0x68); U8(1); }
            else if (t == typeof(double) || t == typeof(float)) { U8(0x6D); U8(8); }
            else if (t == typeof(decimal)) { U8(0x6A); U8(17); U8(38); U8(scale[c]); }
            else if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset)) { U8(0x6F); U8(8); }
            else if (t == typeof(Guid)) { U8(0x24); U8(16); }
            else if (t == typeof(byte[])) { U8(0xA5); U16(0xFFFF); }
            else { U8(0xE7); U16(0xFFFF); Bytes(Collation); }
            BVarChar(names[c]);
        }
        foreach (var r in rows)
        {
            U8(0xD1);
            for (int c = 0; c < n; c++) Value(types[c], r[c], scale[c]);
        }
    }

    void Value(Type t, object v, int scale)
    {
        bool nul = v == null || v is DBNull;
        if (t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(byte))
        {
            int len = t == typeof(int) ? 4 : t == typeof(short) ? 2 : t == typeof(long) ? 8 : 1;
            if (nul) { U8(0); return; }
            long x = Convert.ToInt64(v); U8(len);
            for (int i = 0; i < len; i++) U8((int)(x >> (8 * i)));
        }
        else if (t == typeof(bool)) { if (nul) U8(0); else { U8(1); U8((bool)v ? 1 : 0); } }
        else if (t == typeof(double) || t == typeof(float))
        { if (nul) U8(0); else { U8(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } }
        else if (t == typeof(decimal))
        {
            if (nul) { U8(0); return; }
            var d = (decimal)v; var bits = decimal.GetBits(d);
            var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
            mag *= BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
            var b = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
            U8(17); U8(d < 0 ? 0 : 1);
            var b16 = new byte[16]; Array.Copy(b, b16, Math.Min(16, b.Length)); Bytes(b16);
        }
        else if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset))
        {
            if (nul) { U8(0); return; }
            DateTime dt = v switch
            {
                DateOnly o => o.ToDateTime(TimeOnly.MinValue),
                DateTimeOffset o => o.LocalDateTime,
                DateTime x when x.Kind == DateTimeKind.Utc => x.ToLocalTime(),
                _ => (DateTime)v
            };
            var (days, ticks) = DateTimes.Encode(dt);
            U8(8); I32(days); I32(ticks);
        }
        else if (t == typeof(Guid)) { if (nul) U8(0); else { U8(16); Bytes(((Guid)v).ToByteArray()); } }
        else
        {
            if (nul) { I64(-1); return; }
            var b = v as byte[] ?? Encoding.Unicode.GetBytes(v is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            I64(b.Length);
            if (b.Length > 0) { I32(b.Length); Bytes(b); }
            I32(0);
        }
    }
}

/// <summary>datetime as SQL Server keeps it: days since 1900-01-01 and 1/300 s ticks, converted as SqlClient does.</summary>
static class DateTimes
{
    static readonly DateTime Base = new(1900, 1, 1);

    public static (int days, int ticks) Encode(DateTime v)
    {
        var ts = v - Base;
        int day = ts.Days;
        long t = ts.Ticks - day * TimeSpan.TicksPerDay;
        if (t < 0) { day--; t += TimeSpan.TicksPerDay; }
        int time = (int)((double)t / TimeSpan.TicksPerMillisecond * 0.3 + 0.5);
        if (time > 25919999) { time = 0; day++; }
        return (day, time);
    }

    public static DateTime Decode(int days, int ticks) =>
        new(Base.Ticks + days * TimeSpan.TicksPerDay + (long)(ticks / 0.3 + 0.5) * TimeSpan.TicksPerMillisecond);
}

/// <summary>One parameter of an sp_executesql call, as PostgreSQL will get it.</summary>
sealed record Param(string Name, NpgsqlDbType Type, object Value);

/// <summary>Reads the parameters of an RPC request.</summary>
sealed class RpcReader
{
    readonly byte[] d; int p;
    public RpcReader(byte[] data) { d = data; p = BitConverter.ToInt32(d, 0); }

    int U8() => d[p++];
    int U16() { int v = d[p] | d[p + 1] << 8; p += 2; return v; }
    byte[] Take(int n) { var b = d.AsSpan(p, n).ToArray(); p += n; return b; }

    /// <summary>Procedure id (10 for sp_executesql), then the parameters.</summary>
    public List<Param> ReadCall()
    {
        int nameLen = U16();
        // The procedure's name or id is skipped, so any RPC is run as sp_executesql with its first
        // parameter as the statement text; SQL Server runs the procedure that is named.
        if (nameLen == 0xFFFF) U16(); else p += 2 * nameLen;
        U16();
        var list = new List<Param>();
        while (p < d.Length) list.Add(ReadParam());
        return list;
    }

    Param ReadParam()
    {
        string name = Encoding.Unicode.GetString(Take(2 * U8()));
        // The status byte is dropped, so output parameters are read like input ones and never get
        // a value back, whereas SQL Server returns them after the call.
        U8();
        int type = U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                U8();
                int len = U8();
                var b = Take(len);
                NpgsqlDbType t = type switch
                {
                    0x26 => len == 8 ? NpgsqlDbType.Bigint : len == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint,
                    0x68 => NpgsqlDbType.Smallint,
                    0x6D => NpgsqlDbType.Double,
                    0x6E => NpgsqlDbType.Numeric,
                    0x6F => NpgsqlDbType.Timestamp,
                    _ => NpgsqlDbType.Uuid
                };
                if (len == 0) return new Param(name, t, DBNull.Value);
                object v = type switch
                {
                    0x26 => len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b) : len == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b),
                    0x68 => (short)(b[0] != 0 ? 1 : 0),
                    0x6D => len == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x6E => len == 4 ? BitConverter.ToInt32(b) / 10000m : ((long)BitConverter.ToInt32(b) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m,
                    0x6F => len == 8 ? DateTimes.Decode(BitConverter.ToInt32(b), BitConverter.ToInt32(b, 4))
                                     : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)),
                    _ => new Guid(b)
                };
                return new Param(name, t, v);
            }
            case 0x6A: case 0x6C:
            {
                U8(); U8(); int scale = U8();
                int len = U8();
                if (len == 0) return new Param(name, NpgsqlDbType.Numeric, DBNull.Value);
                int sign = U8();
                var mag = new BigInteger(Take(len - 1), isUnsigned: true, isBigEndian: false);
                decimal v = (decimal)mag;
                for (int i = 0; i < scale; i++) v /= 10;
                return new Param(name, NpgsqlDbType.Numeric, sign == 0 ? -v : v);
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
            {
                bool text = type is 0xE7 or 0xA7 or 0xEF or 0xAF;
                int max = U16();
                // The five collation bytes are skipped; single-byte text is then decoded as
                // Latin-1 whatever the collation, where SQL Server uses the collation's code page.
                if (text) p += 5;
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { int len = U16(); b = len == 0xFFFF ? null : Take(len); }
                var t = text ? NpgsqlDbType.Citext : NpgsqlDbType.Bytea;
                if (b == null) return new Param(name, t, DBNull.Value);
                object v = !text ? b : type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                return new Param(name, t, v);
            }
            default:
                throw new NotSupportedException($"parameter type 0x{type:X2} of {name} is not supported by the stand-in");
        }
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(d, p); p += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int n = BitConverter.ToInt32(d, p); p += 4;
            if (n == 0) break;
            ms.Write(d, p, n); p += n;
        }
        return ms.ToArray();
    }
}
