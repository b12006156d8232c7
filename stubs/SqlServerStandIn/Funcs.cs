// Part of the stand-in for Microsoft SQL Server, not SQL Server itself: the T-SQL built-in
// functions the program uses, written as SQLite functions.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

// The T-SQL built-ins the program uses, as SQLite functions. Dates are text 'yyyy-MM-dd HH:mm:ss'.
static class Funcs
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string Iso = "yyyy-MM-dd HH:mm:ss";
    static readonly string[] DateForms =
    {
        Iso, "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd",
        "M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm tt", "M/d/yyyy h:mm:ss tt", "MMM d yyyy h:mmtt", "MMM d yyyy",
    };

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("getdate", () => DateTime.Now.ToString(Iso, Inv));
        c.CreateFunction<object>("ts_convert", a => Convert(a[0] as string, a[1], a.Length > 2 ? a[2] : null), true);
        c.CreateFunction<object>("ts_dt", a => ToDate(a[0]), true);
        c.CreateFunction<object>("ts_add", a => Add(a[0], a[1]), true);
        c.CreateFunction<object>("ts_cmp", a => Cmp(a[0], a[1]), true);
        c.CreateFunction<object>("ts_replace", a => Nul(a[0]) || Nul(a[1]) || Nul(a[2]) ? null
            : Text(a[1]).Length == 0 ? Text(a[0]) : Text(a[0]).Replace(Text(a[1]), Text(a[2]), StringComparison.OrdinalIgnoreCase), true);
        c.CreateFunction<object>("ts_dateadd", a => DateAdd(a[0] as string, a[1], a[2]), true);
        c.CreateFunction<object>("isnumeric", a => IsNumeric(a[0]) ? 1L : 0L, true);
    }

    static bool Nul(object v) => v == null || v is DBNull;

    // A value as T-SQL would turn it into varchar (money and decimals with two places).
    public static string Text(object v) => v switch
    {
        double d => d.ToString("0.00", Inv),
        long l => l.ToString(Inv),
        byte[] b => "0x" + System.Convert.ToHexString(b),
        _ => v?.ToString(),
    };

    // A value as sent to the client.
    public static string Out(object v) => v switch
    {
        null or DBNull => null,
        double d => d.ToString("0.##########", Inv),
        _ => Text(v),
    };

    static bool IsNumber(object v) => v is long || v is double;

    static double Number(object v, string type)
    {
        if (v is long l) return l;
        if (v is double d) return d;
        string s = Text(v).Trim().Replace("$", "").Replace(",", "");
        if (s.Length == 0) return 0;
        if (double.TryParse(s, NumberStyles.Float, Inv, out d)) return d;
        throw new SqlError($"Error converting data type varchar to {type}.", 8114);
    }

    public static bool IsNumeric(object v)
    {
        if (Nul(v)) return false;
        if (IsNumber(v)) return true;
        string s = Text(v).Trim().TrimStart('$').Trim();
        if (s is "+" or "-" or "." or "") return s.Length > 0 || Text(v).Trim() == "$";
        return double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, Inv, out _);
    }

    static DateTime ParseDate(object v)
    {
        if (v is long l) return new DateTime(1900, 1, 1).AddDays(l);
        if (v is double d) return new DateTime(1900, 1, 1).AddDays(d);
        string s = Text(v).Trim();
        if (s.Length == 0) return new DateTime(1900, 1, 1);
        if (DateTime.TryParseExact(s, DateForms, Inv, DateTimeStyles.AllowWhiteSpaces, out var dt) ||
            DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out dt))
            return dt;
        throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
    }

    public static object ToDate(object v) => Nul(v) ? null : ParseDate(v).ToString(Iso, Inv);

    static bool IsIsoDate(string s) =>
        s.Length == 19 && s[4] == '-' && s[7] == '-' && s[10] == ' ' && s[13] == ':' && DateTime.TryParseExact(s, Iso, Inv, DateTimeStyles.None, out _);

    static string FormatDate(DateTime d, long style) => style switch
    {
        101 => d.ToString("MM/dd/yyyy", Inv),
        112 => d.ToString("yyyyMMdd", Inv),
        120 or 20 => d.ToString(Iso, Inv),
        _ => d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.Year + " "
             + (d.Hour % 12 == 0 ? 12 : d.Hour % 12).ToString(Inv).PadLeft(2) + ":" + d.ToString("mm", Inv) + (d.Hour < 12 ? "AM" : "PM"),
    };

    // convert(type, value[, style]) and cast(value as type).
    public static object Convert(string type, object v, object style)
    {
        if (Nul(v)) return null;
        int p = type.IndexOf('(');
        string bas = p < 0 ? type : type[..p];
        var size = p < 0 ? Array.Empty<string>() : type[(p + 1)..].TrimEnd(')').Split(',');
        switch (bas)
        {
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                // Any string in the 19-character ISO date form is reformatted by the style, even
                // when the source is already varchar. SQL Server leaves a varchar unchanged when
                // converting it to varchar.
                string s = v is string str && IsIsoDate(str) ? FormatDate(ParseDate(str), Nul(style) ? 0 : (long)Number(style, "int")) : Text(v);
                // With no length given, nothing is cut here. SQL Server's CAST or CONVERT to
                // varchar without a length gives at most 30 characters.
                if (size.Length > 0 && int.TryParse(size[0], out int n) && s.Length > n) s = s[..n];
                return s;
            case "datetime": case "smalldatetime": case "datetime2": case "date":
                return ToDate(v);
            case "money": case "smallmoney":
                return Math.Round(Number(v, "money"), 4);
            case "decimal": case "numeric":
                int scale = size.Length > 1 ? int.Parse(size[1].Trim()) : 0;
                double r = Math.Round(Number(v, "numeric"), scale, MidpointRounding.AwayFromZero);
                return scale == 0 ? (long)r : r;
            case "float": case "real":
                return Number(v, "float");
            case "int": case "bigint": case "smallint": case "tinyint":
                // Text such as '1.5' is truncated to 1 here. SQL Server raises a conversion error
                // when a varchar holding a decimal point is converted to an integer type.
                return (long)Math.Truncate(Number(v, bas));
            case "bit":
                return Number(v, "bit") != 0 ? 1L : 0L;
            default:
                return v;
        }
    }

    static object Add(object a, object b)
    {
        if (Nul(a) || Nul(b)) return null;
        if (a is long x && b is long y) return x + y;
        if (IsNumber(a) && IsNumber(b)) return System.Convert.ToDouble(a) + System.Convert.ToDouble(b);
        return Text(a) + Text(b);
    }

    // -1, 0 or 1 as T-SQL compares: numbers with numbers, text without case and trailing spaces.
    static object Cmp(object a, object b)
    {
        if (Nul(a) || Nul(b)) return null;
        if (IsNumber(a) || IsNumber(b))
        {
            if (double.TryParse(Text(a).Trim(), NumberStyles.Float, Inv, out var x) && double.TryParse(Text(b).Trim(), NumberStyles.Float, Inv, out var y))
                return (long)x.CompareTo(y) switch { < 0 => -1L, 0 => 0L, _ => 1L };
            if (!IsNumber(a) && Text(a).Trim().Length == 0) return Cmp(0L, b);
            if (!IsNumber(b) && Text(b).Trim().Length == 0) return Cmp(a, 0L);
        }
        int c = string.Compare(Text(a).TrimEnd(' '), Text(b).TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
        return c < 0 ? -1L : c > 0 ? 1L : 0L;
    }

    static object DateAdd(string unit, object n, object d)
    {
        if (Nul(n) || Nul(d)) return null;
        var dt = ParseDate(d);
        int k = (int)Math.Truncate(Number(n, "int"));
        // Any unit not listed, including quarter and qq, adds days. SQL Server adds three months
        // per quarter and rejects a datepart it does not know.
        dt = unit switch
        {
            "year" or "yy" or "yyyy" => dt.AddYears(k),
            "month" or "mm" or "m" => dt.AddMonths(k),
            "week" or "wk" or "ww" => dt.AddDays(7 * k),
            "hour" or "hh" => dt.AddHours(k),
            "minute" or "mi" or "n" => dt.AddMinutes(k),
            "second" or "ss" or "s" => dt.AddSeconds(k),
            _ => dt.AddDays(k),
        };
        return dt.ToString(Iso, Inv);
    }
}
