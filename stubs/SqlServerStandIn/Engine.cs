// Part of the stand-in for Microsoft SQL Server, not SQL Server itself: runs the program's T-SQL
// batches and stored procedures on a SQLite database.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

class SqlError : Exception
{
    public int Number;
    public SqlError(string message, int number = 50000) : base(message) { Number = number; }
}

// One statement's outcome: a result set (Cols set) or a count of rows affected (-1: none to report).
class Result
{
    public List<string> Cols;
    public List<string[]> Rows = new();
    public long Affected = -1;
}

// Runs T-SQL batches and procedures on one SQLite connection; callers take turns through a lock.
class Engine
{
    readonly SqliteConnection conn;

    public Engine(string file)
    {
        conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
        conn.Open();
        NonQuery("PRAGMA trusted_schema = ON");
        NonQuery("CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");
        NonQuery("CREATE TABLE IF NOT EXISTS __funcs (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, expr TEXT)");
        Funcs.Register(conn);
        foreach (var f in Query("select name, params, expr from __funcs", null, null).Rows) RegisterFunction(f[0], f[1], f[2]);
    }

    public void Close() => conn.Close();

    void NonQuery(string sql, params (string, object)[] prms)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in prms) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    Result Query(string sql, HashSet<string> used, Dictionary<string, object> prms)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        if (used != null)
            foreach (var p in used)
                cmd.Parameters.AddWithValue(p, prms != null && prms.TryGetValue(p, out var v) && v != null ? v : DBNull.Value);
        using var r = cmd.ExecuteReader();
        if (r.FieldCount == 0) return new Result { Affected = r.RecordsAffected };
        var res = new Result { Cols = new List<string>() };
        for (int i = 0; i < r.FieldCount; i++) res.Cols.Add(ColumnName(r.GetName(i)));
        while (r.Read())
        {
            var row = new string[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = Funcs.Out(r.GetValue(i));
            res.Rows.Add(row);
        }
        return res;
    }

    // SQL Server names an expression without alias ''; SQLite names it by its text.
    static string ColumnName(string n) =>
        n.Length == 0 || char.IsDigit(n[0]) || n.IndexOfAny("()'\"=|+*,<>".ToCharArray()) >= 0 ? "" : n;

    static string Bare(string name) => name.Trim('"');

    // Runs a batch; results go into res as they come, so an error keeps what came before it.
    public void RunBatch(string sql, Dictionary<string, object> prms, List<Result> res)
    {
        lock (this)
        {
            var toks = Sql.Tokenize(sql);
            if (toks.Count == 0) return;
            if (CreateRoutine(sql, toks)) { res.Add(new Result()); return; }
            foreach (var st in Sql.Split(toks))
            {
                var r = Statement(st, prms);
                if (r != null) res.Add(r);
            }
        }
    }

    Result Statement(List<Node> t, Dictionary<string, object> prms)
    {
        string a = t[0].Low, b = t.Count > 1 ? t[1].Low : "";
        // USE, PRINT and SET statements made only of words are dropped without effect here. SQL
        // Server would switch the database, send the PRINT message or change the session option.
        if (a == "use" || a == "print" || (a == "set" && t.All(x => x.Kind == K.Word))) return null;
        if (a == "create" && b == "table") return CreateTable(t);
        if (a == "create" && b == "view")
        {
            int asAt = t.FindIndex(x => x.Is("as"));
            NonQuery("CREATE VIEW " + t[2].Text + " AS " + Sql.Translate(t.GetRange(asAt + 1, t.Count - asAt - 1), new HashSet<string>()));
            return new Result();
        }
        if (a == "drop" && (b == "procedure" || b == "proc" || b == "function"))
        {
            NonQuery("delete from " + (b == "function" ? "__funcs" : "__procs") + " where name = @n", ("@n", Bare(t[^1].Text)));
            return new Result();
        }
        if (a == "delete" && !t[1].Is("from")) t.Insert(1, Node.W("from"));
        var used = new HashSet<string>();
        return Query(Sql.Translate(t, used), used, prms);
    }

    static string MapType(string t, out bool isDate)
    {
        isDate = t is "datetime" or "smalldatetime" or "datetime2" or "date";
        return t switch
        {
            "int" or "bigint" or "smallint" or "tinyint" or "bit" => "INTEGER",
            "money" or "smallmoney" or "decimal" or "numeric" or "float" or "real" => "REAL",
            "varbinary" or "binary" or "image" or "timestamp" or "rowversion" => "BLOB",
            _ => isDate ? "TEXT" : "TEXT COLLATE NOCASE",
        };
    }

    // create table t (col type [identity(1,1)] [primary key] [not null] [default x], ...)
    Result CreateTable(List<Node> toks)
    {
        var tree = Sql.Tree(toks);
        string table = tree[2].Text;
        var defs = new List<List<Node>> { new() };
        foreach (var x in tree[3].Kids)
            if (x.IsOp(",")) defs.Add(new List<Node>()); else defs[^1].Add(x);
        var cols = new List<string>();
        var dates = new List<string>();
        foreach (var d in defs)
        {
            // Only PRIMARY KEY and UNIQUE table constraints reach SQLite; FOREIGN KEY and CHECK
            // definitions are dropped. SQL Server enforces those constraints, so rows it would
            // refuse are stored here.
            if (d[0].Low is "constraint" or "primary" or "unique" or "foreign" or "check" or "index")
            {
                var g = d.Find(x => x.Kind == K.Group);
                if (g != null && d.Any(x => x.Is("primary")) && !cols.Any(c => c.Contains("AUTOINCREMENT"))) cols.Add("PRIMARY KEY " + Sql.Emit(new List<Node> { g }));
                else if (g != null && d.Any(x => x.Is("unique"))) cols.Add("UNIQUE " + Sql.Emit(new List<Node> { g }));
                continue;
            }
            string type = MapType(d.Count > 1 ? d[1].Low : "", out bool isDate);
            if (isDate) dates.Add(d[0].Text);
            var mods = "";
            bool identity = false;
            for (int i = 2; i < d.Count; i++)
            {
                var x = d[i];
                // The seed and step inside IDENTITY(...) are never read, so the column numbers
                // rows through SQLite AUTOINCREMENT. SQL Server would start at the given seed and
                // step by the given increment.
                if (x.Is("identity")) identity = true;
                else if (x.Is("primary")) mods += " PRIMARY KEY";
                else if (x.Is("not")) mods += " NOT";
                else if (x.Is("null")) mods += " NULL";
                else if (x.Is("unique")) mods += " UNIQUE";
                else if (x.Is("constraint") || x.Is("collate")) i++;
                else if (x.Is("default") && i + 1 < d.Count)
                {
                    var v = d[++i];
                    if (v.IsOp("-") && i + 1 < d.Count) { mods += " DEFAULT -" + d[++i].Text; continue; }
                    var expr = Sql.Emit(new List<Node> { v });
                    if (v.Kind == K.Word && i + 1 < d.Count && d[i + 1].Kind == K.Group) expr += Sql.Emit(new List<Node> { d[++i] });
                    mods += expr.Contains("getdate", StringComparison.OrdinalIgnoreCase) ? " DEFAULT (datetime('now', 'localtime'))"
                        : " DEFAULT " + (v.Kind is K.Str or K.Num or K.Group ? expr : "(" + expr + ")");
                }
            }
            cols.Add(d[0].Text + " " + (identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : type + mods));
        }
        NonQuery("CREATE TABLE " + table + " (" + string.Join(", ", cols) + ")");
        // SQL Server keeps datetime as a date whatever text was written: store one ISO form.
        foreach (var c in dates)
            foreach (var (ev, tag) in new[] { ("INSERT", "i"), ("UPDATE OF " + c, "u") })
                NonQuery($"CREATE TRIGGER \"__dt_{Bare(table)}_{Bare(c)}_{tag}\" AFTER {ev} ON {table} FOR EACH ROW WHEN new.{c} IS NOT ts_dt(new.{c}) " +
                         $"BEGIN UPDATE {table} SET {c} = ts_dt(new.{c}) WHERE rowid = new.rowid; END");
        return new Result();
    }

    // create procedure / create function: the whole batch. Kept in __procs / __funcs of the database file.
    bool CreateRoutine(string sql, List<Node> t)
    {
        int i = 1;
        if (!(t[0].Is("create") || t[0].Is("alter")) || t.Count < 4) return false;
        if (t[1].Is("or")) i = 3;
        string kind = t[i].Low;
        if (kind != "proc" && kind != "procedure" && kind != "function") return false;
        string name = Bare(t[i + 1].Text);
        var prms = new List<string>();
        if (kind == "function")
        {
            int ret = t.FindIndex(x => x.Is("return"));
            if (ret < 0) throw new SqlError("The stand-in supports only functions of the form RETURNS type AS BEGIN RETURN (expr) END.");
            for (int j = i + 2; j < ret && !t[j].Is("returns"); j++) if (t[j].Kind == K.Param) prms.Add(t[j].Text);
            int begin = t.FindIndex(x => x.Is("begin"));
            int end = begin >= 0 && begin < ret && t[^1].Is("end") ? t[^1].Start : sql.Length;
            string expr = sql[t[ret + 1].Start..end].Trim().TrimEnd(';');
            NonQuery("insert or replace into __funcs values (@n, @p, @e)", ("@n", name), ("@p", string.Join(",", prms)), ("@e", expr));
            RegisterFunction(name, string.Join(",", prms), expr);
            return true;
        }
        int asAt = t.FindIndex(i + 2, x => x.Is("as"));
        if (asAt < 0 || asAt + 1 >= t.Count) throw new SqlError("Incorrect syntax in CREATE PROCEDURE.", 102);
        for (int j = i + 2; j < asAt; j++)
        {
            if (t[j].Kind != K.Param) continue;
            string def = "";
            int k = j + 1;
            while (k < asAt && t[k].Kind != K.Param && !t[k].IsOp("=")) k++;
            if (k < asAt && t[k].IsOp("=")) def = string.Join(" ", t.GetRange(k + 1, Math.Min(2, asAt - k - 1)).TakeWhile(x => !x.IsOp(",") && !x.Is("output") && !x.Is("out"))
                .Select(x => x.Kind == K.Str ? "'" + x.Text.Replace("'", "''") + "'" : x.Text));
            prms.Add(t[j].Text + (def.Length > 0 ? "=" + def : ""));
        }
        int start = t[asAt + 1].Start, stop = sql.Length;
        if (t[asAt + 1].Is("begin") && t[^1].Is("end")) { start = t[asAt + 1].End; stop = t[^1].Start; }
        NonQuery("insert or replace into __procs values (@n, @p, @b)", ("@n", name), ("@p", string.Join("\n", prms)), ("@b", sql[start..stop]));
        return true;
    }

    void RegisterFunction(string name, string prms, string expr)
    {
        var names = prms.Split(',', StringSplitOptions.RemoveEmptyEntries);
        string text = null;
        var used = new HashSet<string>();
        conn.CreateFunction<object>(name, args =>
        {
            lock (this)
            {
                text ??= Sql.Translate(Sql.Tokenize("select " + expr), used);
                var d = new Dictionary<string, object>();
                for (int i = 0; i < names.Length && i < args.Length; i++) d[names[i]] = args[i] is DBNull ? null : args[i];
                using var cmd = conn.CreateCommand();
                cmd.CommandText = text;
                foreach (var p in used) cmd.Parameters.AddWithValue(p, d.TryGetValue(p, out var v) && v != null ? v : DBNull.Value);
                var r = cmd.ExecuteScalar();
                return r is DBNull ? null : r;
            }
        });
    }

    // Runs a stored procedure: its statements in order; the last select is its result set.
    public void RunProc(string name, Dictionary<string, object> args, List<Result> res)
    {
        lock (this)
        {
            var found = Query("select params, body from __procs where name = @n", new HashSet<string> { "@n" }, new() { ["@n"] = name });
            if (found.Rows.Count == 0) throw new SqlError($"Could not find stored procedure '{name}'.", 2812);
            var prms = new Dictionary<string, object>();
            foreach (var p in found.Rows[0][0].Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = p.IndexOf('=');
                string n = eq < 0 ? p : p[..eq];
                prms[n] = args.TryGetValue(n, out var v) ? v
                    : eq < 0 ? null : Query(Sql.Translate(Sql.Tokenize("select " + p[(eq + 1)..]), null), null, null).Rows[0][0];
            }
            foreach (var kv in args) prms.TryAdd(kv.Key, kv.Value);
            var all = new List<Result>();
            try { RunBatch(found.Rows[0][1], prms, all); }
            finally
            {
                // Of the procedure's result sets, only the last one is handed back; row counts are
                // all kept. SQL Server returns every result set that the procedure's statements
                // produce.
                int last = all.FindLastIndex(r => r.Cols != null);
                res.AddRange(all.Where((r, i) => r.Cols == null || i == last));
            }
        }
    }
}
