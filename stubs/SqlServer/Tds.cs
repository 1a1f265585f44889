/*
 * Models SQL Server column types and reads and writes the TDS wire format. SqlType.Parse maps a
 * type name to one of six kinds. TdsWriter appends little-endian tokens (column metadata, rows,
 * errors, DONE, ENVCHANGE) to a memory stream. Tds reads request fields by advancing Pos, and it
 * converts RPC parameters and stored values to long, double, string or DBNull.
 */
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

// A SQL Server type, e.g. bigint, decimal(18,2), nvarchar(max). Kind says how it is sent:
// I(nt), B(it), D(ecimal), F(loat), T(datetime) or S(tring).
public sealed class SqlType
{
    public char Kind;
    public int Size = -1;   // bytes of an int, characters of a string (-1: max)
    public int Precision, Scale;

    public static readonly SqlType Int = Parse("int"), BigInt = Parse("bigint"), Bit = Parse("bit"), Float = Parse("float"),
        DateTime = Parse("datetime"), NVarChar = Parse("nvarchar(4000)"), NVarCharMax = Parse("nvarchar(max)");

    public static SqlType Parse(string text)
    {
        text = text.ToLowerInvariant().Replace(" ", "");
        int open = text.IndexOf('(');
        var args = open < 0 ? new string[0] : text.Substring(open + 1).TrimEnd(')').Split(',');
        int Arg(int i, int d) => args.Length > i && int.TryParse(args[i], out var v) ? v : d;
        switch (open < 0 ? text : text.Substring(0, open))
        {
            case "bigint": case "integer": return new SqlType { Kind = 'I', Size = 8 };
            case "int": return new SqlType { Kind = 'I', Size = 4 };
            case "smallint": return new SqlType { Kind = 'I', Size = 2 };
            case "tinyint": return new SqlType { Kind = 'I', Size = 1 };
            case "bit": return new SqlType { Kind = 'B' };
            case "decimal": case "numeric": return Decimal(Arg(0, 18), Arg(1, 0));
            case "money": case "smallmoney": return Decimal(19, 4);
            // real maps to the same 8-byte float as float, whereas SQL Server's real is a 4-byte
            // type.
            case "float": case "real": return new SqlType { Kind = 'F' };
            // datetime2, date and smalldatetime all become the datetime kind and are sent as
            // 8-byte datetime. SQL Server gives each of these its own type and range.
            case "datetime": case "datetime2": case "date": case "smalldatetime": return new SqlType { Kind = 'T' };
            // Any other name, known or not, is taken as a string, whereas SQL Server rejects a
            // type name it does not know.
            default: return new SqlType { Kind = 'S', Size = Arg(0, -1) };
        }
    }

    public static SqlType Decimal(int precision, int scale)
    {
        return new SqlType { Kind = 'D', Precision = Math.Min(38, Math.Max(1, precision)), Scale = scale };
    }

    // SQL Server's data type precedence: the higher wins in an expression.
    public int Rank { get { return "SBIDFT".IndexOf(Kind) * 100 + (Kind == 'I' ? Size : Scale); } }
}

// Builds a reply: a stream of TDS tokens, later cut into packets.
public sealed class TdsWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream ms = new MemoryStream();

    public byte[] ToArray() { return ms.ToArray(); }
    public void Byte(int b) { ms.WriteByte((byte)b); }
    public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
    public void UShort(int v) { Byte(v); Byte(v >> 8); }
    public void Int(int v) { UShort(v); UShort(v >> 16); }
    public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
    public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    // DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); status 1 more, 2 error, 0x10 count valid.
    public void Done(int token, int status, int command, long count)
    {
        Byte(token);
        UShort(status);
        UShort(command);
        Long(count);
    }

    public void Error(int number, string message)
    {
        message = message.Length > 2000 ? message.Substring(0, 2000) : message;
        Byte(0xAA);
        UShort(14 + message.Length * 2);
        Int(number);
        Byte(1);    // state
        Byte(16);   // severity
        UShort(message.Length);
        Bytes(Encoding.Unicode.GetBytes(message));
        Byte(0);    // server name
        Byte(0);    // procedure name
        Int(1);     // line
    }

    // ENVCHANGE: strings for database, language, packet size; bytes for collation, transactions.
    public void EnvChange(int type, object newValue, object oldValue)
    {
        int Size(object v) => v is string s ? 1 + s.Length * 2 : 1 + ((byte[])v).Length;
        Byte(0xE3);
        UShort(1 + Size(newValue) + Size(oldValue));
        Byte(type);
        foreach (var v in new[] { newValue, oldValue })
        {
            if (v is string s) BVarChar(s);
            else { Byte(((byte[])v).Length); Bytes((byte[])v); }
        }
    }

    static int DecimalBytes(int precision)
    {
        return precision <= 9 ? 4 : precision <= 19 ? 8 : precision <= 28 ? 12 : 16;
    }

    public void ColMetadata(string[] names, SqlType[] types)
    {
        Byte(0x81);
        UShort(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            var t = types[i];
            Int(0);          // user type
            UShort(0x0009);  // nullable
            switch (t.Kind)
            {
                case 'I': Byte(0x26); Byte(t.Size); break;
                case 'B': Byte(0x68); Byte(1); break;
                case 'D': Byte(0x6A); Byte(1 + DecimalBytes(t.Precision)); Byte(t.Precision); Byte(t.Scale); break;
                case 'F': Byte(0x6D); Byte(8); break;
                case 'T': Byte(0x6F); Byte(8); break;
                default: Byte(0xE7); UShort(t.Size < 0 || t.Size > 4000 ? 0xFFFF : t.Size * 2); Bytes(Collation); break;
            }
            BVarChar(names[i]);
        }
    }

    // A ROW; a value that does not convert to the column's type is sent as NULL.
    public void Row(SqlType[] types, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < types.Length; i++)
        {
            var t = types[i];
            var v = values[i] is DBNull ? null : values[i];
            var d = t.Kind == 'S' || t.Kind == 'T' ? null : Tds.ToDecimal(v);
            if (v == null || (t.Kind == 'T' ? Tds.ToDateTime(v) == null : t.Kind != 'S' && d == null))
            {
                if (t.Kind != 'S') Byte(0);
                else if (t.Size < 0 || t.Size > 4000) Long(-1);   // PLP NULL
                else UShort(0xFFFF);
                continue;
            }
            switch (t.Kind)
            {
                case 'I':
                    long l = (long)Math.Round(d.Value);
                    Byte(t.Size);
                    for (int k = 0; k < t.Size; k++) Byte((int)(l >> (8 * k)));
                    break;
                case 'B':
                    Byte(1);
                    Byte(d.Value != 0 ? 1 : 0);
                    break;
                case 'D':
                    int n = DecimalBytes(t.Precision);
                    var scaled = new BigInteger(Math.Round(d.Value, t.Scale, MidpointRounding.AwayFromZero) * Tds.Pow10(t.Scale));
                    Byte(1 + n);
                    Byte(scaled.Sign < 0 ? 0 : 1);
                    var mag = BigInteger.Abs(scaled).ToByteArray();
                    for (int k = 0; k < n; k++) Byte(k < mag.Length ? mag[k] : 0);
                    break;
                case 'F':
                    Byte(8);
                    Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture)));
                    break;
                case 'T':
                    // days since 1900-01-01 and 1/300 seconds since midnight
                    var dt = Tds.ToDateTime(v).Value;
                    int ticks = (int)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                    Byte(8);
                    Int((int)(dt.Date - Tds.Epoch).TotalDays + ticks / 25920000);
                    Int(ticks % 25920000);
                    break;
                default:
                    var bytes = Encoding.Unicode.GetBytes(v is byte[] b ? Convert.ToBase64String(b) : Convert.ToString(v, CultureInfo.InvariantCulture));
                    if (t.Size >= 0 && t.Size <= 4000)
                    {
                        UShort(Math.Min(bytes.Length, 8000));
                        ms.Write(bytes, 0, Math.Min(bytes.Length, 8000));
                        break;
                    }
                    Long(bytes.Length);   // PLP: total length, one chunk, terminator
                    if (bytes.Length > 0) { Int(bytes.Length); Bytes(bytes); }
                    Int(0);
                    break;
            }
        }
    }
}

// Reads a request, and converts values between TDS and what SQLite stores.
public sealed class Tds
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    public static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    readonly byte[] buf;
    public int Pos;

    public Tds(byte[] data, int pos = 0) { buf = data; Pos = pos; }
    public bool More { get { return Pos < buf.Length; } }
    public int Byte() { return buf[Pos++]; }
    public int UShort() { Pos += 2; return buf[Pos - 2] | buf[Pos - 1] << 8; }
    public int Int() { Pos += 4; return BitConverter.ToInt32(buf, Pos - 4); }
    public long Long() { Pos += 8; return BitConverter.ToInt64(buf, Pos - 8); }
    public byte[] Bytes(int n) { Pos += n; return buf.AsSpan(Pos - n, n).ToArray(); }
    public string Unicode(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
    public string BVarChar() { return Unicode(Byte()); }

    // Skips ALL_HEADERS (its transaction descriptor is not needed: one transaction per connection).
    public void SkipAllHeaders()
    {
        int total = BitConverter.ToInt32(buf, Pos);
        Pos += total >= 4 && Pos + total <= buf.Length ? total : 0;
    }

    // One RPC parameter value, as SQLite binds it: long, double, string (dates as DateFormat) or DBNull.
    public object Param(out SqlType type)
    {
        int t = Byte(), len;
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:   // INTN, BITN, FLTN, MONEYN, DATETIMN
            {
                int max = Byte();
                type = t == 0x26 ? SqlType.Parse(max == 1 ? "tinyint" : max == 2 ? "smallint" : max == 4 ? "int" : "bigint")
                    : t == 0x68 ? SqlType.Bit : t == 0x6D ? SqlType.Float : t == 0x6E ? SqlType.Parse("money") : SqlType.DateTime;
                len = Byte();
                if (len == 0) return DBNull.Value;
                long v = len == 1 ? Byte() : len == 2 ? (short)UShort() : len == 4 ? Int() : Long();
                switch (t)
                {
                    case 0x6D: return len == 4 ? BitConverter.Int32BitsToSingle((int)v) : BitConverter.Int64BitsToDouble(v);
                    // Money comes back as a double, so large amounts can lose digits, unlike SQL
                    // Server, which keeps money exact to four decimal places.
                    case 0x6E: return (double)((len == 4 ? v : v << 32 | (uint)(v >> 32)) / 10000m);
                    case 0x6F:
                        var d = len == 4 ? Epoch.AddDays((ushort)v).AddMinutes((ushort)(v >> 16)) : Epoch.AddDays((int)v).AddMilliseconds(Math.Round((int)(v >> 32) / 0.3));
                        return d.ToString(DateFormat);
                    default: return v;
                }
            }
            case 0x6A: case 0x6C:   // DECIMALN, NUMERICN
            {
                Byte();
                type = SqlType.Decimal(Byte(), Byte());
                len = Byte();
                if (len == 0) return DBNull.Value;
                int sign = Byte();
                var d = (decimal)new BigInteger(Bytes(len - 1), true) / Pow10(type.Scale);
                return (double)(sign == 0 ? -d : d);
            }
            case 0x28: case 0x2A:   // DATE, DATETIME2
            {
                int scale = t == 0x28 ? 0 : Byte();
                type = SqlType.DateTime;
                len = Byte();
                if (len == 0) return DBNull.Value;
                long time = 0;
                for (int k = 0; k < len - 3; k++) time |= (long)Byte() << (8 * k);
                return new DateTime(time * (long)Math.Pow(10, 7 - scale)).AddDays(Byte() | Byte() << 8 | Byte() << 16).ToString(DateFormat);
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0x23: case 0x63:   // (N)VARCHAR, (N)CHAR, TEXT, NTEXT
            {
                bool wide = t == 0xE7 || t == 0xEF || t == 0x63, text = t == 0x23 || t == 0x63;
                int max = text ? Int() : UShort();
                Pos += 5;   // collation
                bool plp = max == 0xFFFF && !text;
                type = plp || text ? SqlType.NVarCharMax : SqlType.Parse("nvarchar(" + Math.Max(1, wide ? max / 2 : max) + ")");
                byte[] data = plp ? Plp() : text ? ((len = Int()) < 0 ? null : Bytes(len)) : (len = UShort()) == 0xFFFF ? null : Bytes(len);
                return data == null ? DBNull.Value : (wide ? Encoding.Unicode : Encoding.Latin1).GetString(data);
            }
            default:
                throw new NotSupportedException("parameter type 0x" + t.ToString("X2") + " is not supported");
        }
    }

    // A partially length-prefixed value (max types): total length, then chunks ended by 0.
    byte[] Plp()
    {
        if (Long() == -1) return null;
        var ms = new MemoryStream();
        for (int n = Int(); n > 0; n = Int()) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    public static decimal Pow10(int n) { return (decimal)Math.Pow(10, n); }

    public static decimal? ToDecimal(object v)
    {
        switch (v)
        {
            case long l: return l;
            case double d: return double.IsFinite(d) && Math.Abs(d) < 7.9e28 ? (decimal)d : null;
            case string s: return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : null;
            default: return null;
        }
    }

    public static DateTime? ToDateTime(object v)
    {
        return v is string s && (DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) ? d : null;
    }
}
