// TDS token reading and writing for the SQL Server stand-in (see Program.cs).
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Reads RPC parameters: names, TYPE_INFO and values as the client sends them.
/// </summary>
public class TdsReader
{
    readonly byte[] data;
    int at;

    public TdsReader(byte[] data, int at)
    {
        this.data = data;
        this.at = at;
    }

    public bool End => at >= data.Length;
    public byte Byte() => data[at++];
    public int UShort() { int v = BitConverter.ToUInt16(data, at); at += 2; return v; }
    byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(data, at, b, 0, n); at += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

    static long Little(byte[] b)
    {
        long v = 0;
        for (int i = b.Length - 1; i >= 0; i--) v = v << 8 | b[i];
        return v;
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(data, at);
        at += 8;
        if (total == ulong.MaxValue) return null;
        var result = new MemoryStream();
        while (true)
        {
            int chunk = BitConverter.ToInt32(data, at);
            at += 4;
            if (chunk == 0) break;
            result.Write(Bytes(chunk));
        }
        return result.ToArray();
    }

    byte[] Sized(bool longLength, bool plp)
    {
        if (plp) return Plp();
        int n = longLength ? UShort() : Byte();
        if (longLength ? n == 0xFFFF : n == 0) return null;
        return Bytes(n);
    }

    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: // INTN
                {
                    Byte();
                    var b = Sized(false, false);
                    if (b == null) return null;
                    long v = Little(b);
                    return b.Length == 1 ? (object)(byte)v : b.Length == 2 ? (short)v : b.Length == 4 ? (int)v : v;
                }
            case 0x68: { Byte(); var b = Sized(false, false); return b == null ? null : (object)(b[0] != 0); }
            case 0x6D:
                {
                    Byte();
                    var b = Sized(false, false);
                    if (b == null) return null;
                    return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                }
            case 0x6F:
                {
                    Byte();
                    var b = Sized(false, false);
                    if (b == null) return null;
                    if (b.Length == 4)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)BitConverter.ToUInt32(b, 4) * TimeSpan.TicksPerSecond / 300);
                }
            case 0x2A: // DATETIME2N
                {
                    int scale = Byte();
                    var b = Sized(false, false);
                    if (b == null) return null;
                    long time = Little(b[..^3]);
                    for (int i = scale; i < 7; i++) time *= 10;
                    return new DateTime(1, 1, 1).AddDays(Little(b[^3..])).AddTicks(time);
                }
            case 0x28: { var b = Sized(false, false); return b == null ? null : (object)new DateTime(1, 1, 1).AddDays(Little(b)); }
            case 0x6A:
            case 0x6C: // DECIMALN, NUMERICN
                {
                    Byte(); Byte();
                    int scale = Byte();
                    var b = Sized(false, false);
                    if (b == null) return null;
                    var value = new System.Numerics.BigInteger(b[1..], isUnsigned: true);
                    decimal d = (decimal)value / (decimal)Math.Pow(10, scale);
                    return b[0] == 1 ? d : -d;
                }
            case 0x6E: // MONEYN
                {
                    Byte();
                    var b = Sized(false, false);
                    if (b == null) return null;
                    long v = b.Length == 4 ? BitConverter.ToInt32(b, 0) : (long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4);
                    return v / 10000m;
                }
            case 0xE7:
            case 0xEF: // NVARCHAR, NCHAR
                {
                    int max = UShort();
                    Bytes(5);
                    var b = Sized(true, max == 0xFFFF);
                    return b == null ? null : Encoding.Unicode.GetString(b);
                }
            case 0xA7:
            case 0xAF: // BIGVARCHAR, BIGCHAR
                {
                    int max = UShort();
                    // The collation is skipped and VARCHAR bytes are always decoded as Latin-1,
                    // whatever code page the client's collation names, where SQL Server decodes by
                    // the collation.
                    Bytes(5);
                    var b = Sized(true, max == 0xFFFF);
                    return b == null ? null : Encoding.Latin1.GetString(b);
                }
            case 0xA5:
            case 0xAD: // BIGVARBINARY, BIGBINARY
                {
                    int max = UShort();
                    return Sized(true, max == 0xFFFF);
                }
            case 0x24: { Byte(); var b = Sized(false, false); return b == null ? null : (object)new Guid(b); }
            default:
                // Other TYPE_INFO, such as TIME, DATETIMEOFFSET, XML or table-valued parameters,
                // ends the session with this exception instead of an error token, since
                // Session.Run catches it and closes the connection.
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }
}

public enum SqlType { Int, TinyInt, SmallInt, BigInt, Bit, Real, Float, Decimal, NVarChar, NVarCharMax, VarBinaryMax, DateTime, DateTime2 }

/// <summary>
/// Writes the server's token stream.
/// </summary>
public class TokenWriter
{
    readonly MemoryStream stream = new MemoryStream();
    readonly BinaryWriter w;

    public TokenWriter() { w = new BinaryWriter(stream, Encoding.Unicode); }

    public byte[] ToArray() { w.Flush(); return stream.ToArray(); }

    void BVarChar(string s) { s ??= ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    byte[] Token(Action<BinaryWriter> body)
    {
        var inner = new MemoryStream();
        var iw = new BinaryWriter(inner);
        body(iw);
        iw.Flush();
        return inner.ToArray();
    }

    public TokenWriter Error(int number, byte severity, string message)
    {
        byte[] body = Token(b =>
        {
            b.Write(number); b.Write((byte)1); b.Write(severity);
            b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
            // The state is always 1, the server and procedure names are empty and the line number
            // is 1, where SQL Server fills in its own.
            b.Write((byte)0); b.Write((byte)0); b.Write(1);
        });
        w.Write((byte)0xAA); w.Write((ushort)body.Length); w.Write(body);
        return this;
    }

    public TokenWriter Done(ushort status, ushort command, long rows, byte token = 0xFD)
    {
        w.Write(token); w.Write(status); w.Write(command); w.Write(rows);
        return this;
    }

    public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        byte[] body = Token(b =>
        {
            b.Write(type);
            b.Write((byte)newValue.Length); b.Write(Encoding.Unicode.GetBytes(newValue));
            b.Write((byte)oldValue.Length); b.Write(Encoding.Unicode.GetBytes(oldValue));
        });
        w.Write((byte)0xE3); w.Write((ushort)body.Length); w.Write(body);
    }

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + newValue.Length + oldValue.Length));
        w.Write(type); w.Write((byte)newValue.Length); w.Write(newValue); w.Write((byte)oldValue.Length); w.Write(oldValue);
    }

    public void LoginAck()
    {
        const string name = "SQL Server stand-in";
        w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
        w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
        BVarChar(name);
        w.Write(new byte[] { 11, 0, 0x0C, 0x38 });
    }

    public void ColumnMetadata(IList<(string Name, SqlType Type)> columns)
    {
        w.Write((byte)0x81); w.Write((ushort)columns.Count);
        foreach (var (name, type) in columns)
        {
            w.Write(0); w.Write((ushort)0x0009); // user type; nullable, updatable unknown
            switch (type)
            {
                case SqlType.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case SqlType.TinyInt: w.Write((byte)0x26); w.Write((byte)1); break;
                case SqlType.SmallInt: w.Write((byte)0x26); w.Write((byte)2); break;
                case SqlType.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                case SqlType.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case SqlType.Real: w.Write((byte)0x6D); w.Write((byte)4); break;
                case SqlType.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                // Every DECIMAL column is announced as precision 38, scale 0, and Row rounds each
                // value to a whole number to match. Fractional digits therefore never reach the
                // client, unlike SQL Server, which uses the column's declared precision and scale.
                case SqlType.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write((byte)0); break;
                case SqlType.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                // DATETIME2 always has scale 7, so Row sends the time as 100-nanosecond ticks in
                // five bytes.
                case SqlType.DateTime2: w.Write((byte)0x2A); w.Write((byte)7); break;
                // NVARCHAR columns always report a maximum of 8000 bytes and the same collation,
                // whatever the table declares.
                case SqlType.NVarChar: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                case SqlType.NVarCharMax: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
                case SqlType.VarBinaryMax: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
            }
            BVarChar(name);
        }
    }

    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    void Plp(byte[] b)
    {
        if (b == null) { w.Write(ulong.MaxValue); return; }
        w.Write((ulong)b.Length);
        if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
        w.Write(0);
    }

    public void Row(IList<(string Name, SqlType Type)> columns, object[] values)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            object v = values[i] is DBNull ? null : values[i];
            switch (columns[i].Type)
            {
                case SqlType.Int: if (v == null) w.Write((byte)0); else { w.Write((byte)4); w.Write(Convert.ToInt32(v)); } break;
                case SqlType.TinyInt: if (v == null) w.Write((byte)0); else { w.Write((byte)1); w.Write(Convert.ToByte(v)); } break;
                case SqlType.SmallInt: if (v == null) w.Write((byte)0); else { w.Write((byte)2); w.Write(Convert.ToInt16(v)); } break;
                case SqlType.BigInt: if (v == null) w.Write((byte)0); else { w.Write((byte)8); w.Write(Convert.ToInt64(v)); } break;
                case SqlType.Bit: if (v == null) w.Write((byte)0); else { w.Write((byte)1); w.Write((byte)(Convert.ToInt64(v) != 0 ? 1 : 0)); } break;
                case SqlType.Real: if (v == null) w.Write((byte)0); else { w.Write((byte)4); w.Write(Convert.ToSingle(v)); } break;
                case SqlType.Float: if (v == null) w.Write((byte)0); else { w.Write((byte)8); w.Write(Convert.ToDouble(v)); } break;
                case SqlType.Decimal:
                    if (v == null) { w.Write((byte)0); break; }
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                        w.Write((byte)17); w.Write((byte)(d >= 0 ? 1 : 0));
                        var bytes = new System.Numerics.BigInteger(Math.Abs(d)).ToByteArray(isUnsigned: true);
                        var field = new byte[16];
                        Array.Copy(bytes, field, Math.Min(16, bytes.Length));
                        w.Write(field);
                    }
                    break;
                case SqlType.DateTime:
                    if (v == null) { w.Write((byte)0); break; }
                    {
                        DateTime t = ToDateTime(v);
                        w.Write((byte)8);
                        w.Write((int)(t.Date - new DateTime(1900, 1, 1)).TotalDays);
                        w.Write((uint)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    }
                    break;
                case SqlType.DateTime2:
                    if (v == null) { w.Write((byte)0); break; }
                    {
                        DateTime t = ToDateTime(v);
                        w.Write((byte)8);
                        long ticks = t.TimeOfDay.Ticks;
                        for (int k = 0; k < 5; k++) w.Write((byte)(ticks >> (8 * k)));
                        int days = (int)(t.Date - DateTime.MinValue).TotalDays;
                        for (int k = 0; k < 3; k++) w.Write((byte)(days >> (8 * k)));
                    }
                    break;
                case SqlType.NVarChar:
                    if (v == null) { w.Write((ushort)0xFFFF); break; }
                    {
                        byte[] b = Encoding.Unicode.GetBytes(Text(v));
                        w.Write((ushort)b.Length); w.Write(b);
                    }
                    break;
                case SqlType.NVarCharMax: Plp(v == null ? null : Encoding.Unicode.GetBytes(Text(v))); break;
                // A value that is not a byte array is sent as the UTF-8 bytes of its invariant
                // text.
                case SqlType.VarBinaryMax: Plp(v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Text(v))); break;
            }
        }
    }

    static string Text(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);

    public static DateTime ToDateTime(object v) =>
        v is DateTime t ? t : DateTime.Parse(Text(v), CultureInfo.InvariantCulture, DateTimeStyles.None);
}
