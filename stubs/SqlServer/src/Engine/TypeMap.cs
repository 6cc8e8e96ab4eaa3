// Stand-in for MS SQL Server (see ../../README.md): maps the declared T-SQL column types (SQLite
// keeps them as written in CREATE TABLE) to the CLR types SQL Server hands back, and converts
// values both ways: dates are stored as 'yyyy-MM-dd HH:mm:ss.fff' text (date: 'yyyy-MM-dd'),
// Guids as upper-case text, bits as 0/1, decimals as SQLite numbers.
using System;
using System.Globalization;

namespace SqlServerStandIn.Engine
{
    internal static class TypeMap
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public const string DateFormat = "yyyy-MM-dd";
        static readonly System.Text.RegularExpressions.Regex IsoDate = new System.Text.RegularExpressions.Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d{1,7})?$");

        /// <summary>Base name of a declared type: "nvarchar(50)" -> "nvarchar".</summary>
        public static string BaseName(string declType)
        {
            if (string.IsNullOrEmpty(declType)) return null;
            int p = declType.IndexOf('(');
            string name = (p >= 0 ? declType.Substring(0, p) : declType).Trim().Trim('[', ']').ToLowerInvariant();
            int sp = name.IndexOf(' ');
            return sp > 0 ? name.Substring(0, sp) : name;
        }

        public static Type ClrTypeOf(string declType)
        {
            switch (BaseName(declType))
            {
                case "int": case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "date": case "datetime": case "datetime2": case "smalldatetime": return typeof(DateTime);
                case "datetimeoffset": return typeof(DateTimeOffset);
                case "time": return typeof(TimeSpan);
                case "uniqueidentifier": return typeof(Guid);
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "xml": case "sysname": return typeof(string);
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": case "blob": return typeof(byte[]);
                default: return null;
            }
        }

        /// <summary>Converts a raw SQLite value (long, double, string, byte[]) to type; DBNull stays.</summary>
        public static object FromSqlite(object raw, Type type)
        {
            if (raw == null || raw is DBNull) return DBNull.Value;
            if (type == null)
            {
                // expression without a known type: T-SQL's integer arithmetic is int, its fractions decimal
                if (raw is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                if (raw is double d) return (decimal)d;
                // an expression over date columns (MAX(Datum), ..) comes back as the stored text
                if (raw is string s && IsoDate.IsMatch(s)) return ParseDate(s);
                return raw;
            }
            if (type == typeof(int)) return Convert.ToInt32(Numeric(raw), CultureInfo.InvariantCulture);
            if (type == typeof(long)) return Convert.ToInt64(Numeric(raw), CultureInfo.InvariantCulture);
            if (type == typeof(short)) return Convert.ToInt16(Numeric(raw), CultureInfo.InvariantCulture);
            if (type == typeof(byte)) return Convert.ToByte(Numeric(raw), CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return Convert.ToInt64(Numeric(raw), CultureInfo.InvariantCulture) != 0;
            if (type == typeof(decimal))
            {
                object n = Numeric(raw);
                return n is double dd ? decimal.Parse(dd.ToString("R", CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture)
                                      : Convert.ToDecimal(n, CultureInfo.InvariantCulture);
            }
            if (type == typeof(double)) return Convert.ToDouble(Numeric(raw), CultureInfo.InvariantCulture);
            if (type == typeof(float)) return Convert.ToSingle(Numeric(raw), CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return ParseDate(raw);
            if (type == typeof(DateTimeOffset)) return new DateTimeOffset(ParseDate(raw));
            if (type == typeof(TimeSpan)) return raw is string ts ? TimeSpan.Parse(ts, CultureInfo.InvariantCulture) : TimeSpan.FromTicks(Convert.ToInt64(raw));
            if (type == typeof(Guid)) return raw is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture));
            if (type == typeof(string)) return raw is byte[] sb ? System.Text.Encoding.UTF8.GetString(sb) : Convert.ToString(raw, CultureInfo.InvariantCulture);
            if (type == typeof(byte[])) return raw is string bs ? System.Text.Encoding.UTF8.GetBytes(bs) : raw;
            return raw;
        }

        static object Numeric(object raw)
        {
            if (raw is string s)
            {
                s = s.Trim();
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
                if (bool.TryParse(s, out bool b)) return b ? 1L : 0L;
            }
            return raw;
        }

        static DateTime ParseDate(object raw)
        {
            if (raw is string s)
            {
                return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
            }
            if (raw is long l) return DateTime.FromOADate(l);
            if (raw is double d) return DateTime.FromOADate(d);
            throw new InvalidCastException("Kein Datum: " + raw);
        }

        /// <summary>Value to bind for SQLite; dateOnly for OleDbType.DBDate / SqlDbType.Date.</summary>
        public static object ToSqlite(object value, bool dateOnly = false)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DBNull _: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case DateTime dt: return dt.ToString(dateOnly ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture);
                case DateTimeOffset dto: return dto.DateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                case TimeSpan ts: return ts.ToString("c", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case decimal m: return decimal.Truncate(m) == m && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m;
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case char c: return c.ToString();
                case byte _: case short _: case int _: case long _: case sbyte _: case ushort _: case uint _: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case float f: return (double)f;
                default: return value;
            }
        }
    }
}
