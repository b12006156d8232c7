// Part of the stand-in for Microsoft SQL Server, not SQL Server itself: translates the program's
// T-SQL statements into SQLite.
using System.Text;

namespace SqlServerStandIn;

// Tokens and the small tree built from them: parentheses and CASE ... END become nodes.
enum K { Word, Str, Num, Param, Op, Group, Case }

class Node
{
    public K Kind;
    public string Text;      // Word: SQLite form; Str: the value; Num, Param, Op: as written
    public string Low = "";  // a plain one-part word in lower case, else ""
    public List<Node> Kids;  // Group, Case
    public int Start, End;   // place in the source text
    public Node(K kind, string text) { Kind = kind; Text = text; }
    public bool Is(string low) => Kind == K.Word && Low == low;
    public bool IsOp(string op) => Kind == K.Op && Text == op;
    public static Node W(string name) => new Node(K.Word, name) { Low = name.ToLowerInvariant() };
    public static Node Op(string op) => new Node(K.Op, op);
    public static Node Group(List<Node> kids) => new Node(K.Group, null) { Kids = kids };
    public Node Clone() => new Node(Kind, Text) { Low = Low, Kids = Kids?.Select(k => k.Clone()).ToList() };
}

// Translation of the program's T-SQL into SQLite: a tokenizer and a few rewrites, not a full parser.
static class Sql
{
    static readonly HashSet<string> Keywords = new(("select from where and or not when then else end case as on in is like between " +
        "set values into by order group having top distinct union all join inner left right outer cross exists with desc asc " +
        "insert update delete create drop return begin if declare print exec execute limit escape table view procedure proc function returns").Split(' '));
    static readonly HashSet<string> Hints = new("nolock rowlock updlock holdlock readpast readuncommitted paglock tablock tablockx xlock nowait".Split(' '));
    static readonly HashSet<string> CmpOps = new() { "=", "!=", "<>", "<", ">", "<=", ">=" };
    /// <summary>
    /// ISNULL becomes SQLite ifnull, which does not cast the result to the first argument's type as
    /// T-SQL does. SCOPE_IDENTITY becomes last_insert_rowid, which gives 0 where SCOPE_IDENTITY
    /// gives NULL when no row was inserted.
    /// </summary>
    static readonly Dictionary<string, string> Renames = new()
    {
        ["isnull"] = "ifnull", ["replace"] = "ts_replace", ["scope_identity"] = "last_insert_rowid", ["substring"] = "substr",
    };

    static bool IsIdent(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';

    public static List<Node> Tokenize(string s)
    {
        var list = new List<Node>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            int start = i;
            Node t;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                    if (s[i] == '\'')
                    {
                        if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    sb.Append(s[i++]);
                }
                t = new Node(K.Str, sb.ToString());
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                {
                    i += 2;
                    while (i < n && char.IsDigit(s[i])) i++;
                }
                t = new Node(K.Num, s[start..i]);
            }
            else if (c == '@')
            {
                i++;
                while (i < n && IsIdent(s[i])) i++;
                t = new Node(K.Param, s[start..i].ToLowerInvariant());
            }
            else if (char.IsLetter(c) || c == '_' || c == '#' || c == '[' || c == '"')
            {
                var parts = new List<(string name, bool quoted)>();
                while (true)
                {
                    if (s[i] == '[' || s[i] == '"')
                    {
                        int e = s.IndexOf(s[i] == '[' ? ']' : '"', i + 1);
                        if (e < 0) throw new SqlError("Unclosed quoted name.", 102);
                        parts.Add((s[(i + 1)..e], true));
                        i = e + 1;
                    }
                    else if (s[i] == '*') { parts.Add(("*", false)); i++; }
                    else
                    {
                        int b = i;
                        while (i < n && IsIdent(s[i])) i++;
                        parts.Add((s[b..i], false));
                    }
                    if (i + 1 < n && s[i] == '.' && (char.IsLetter(s[i + 1]) || "_[\"*#".Contains(s[i + 1]))) { i++; continue; }
                    break;
                }
                // A leading dbo part is dropped, so dbo.T and T reach SQLite as the same table.
                // Any other schema or database prefix is passed through as written.
                if (parts.Count > 1 && parts[0].name.Equals("dbo", StringComparison.OrdinalIgnoreCase)) parts.RemoveAt(0);
                t = new Node(K.Word, string.Join(".", parts.Select(p => p.quoted ? "\"" + p.name.Replace("\"", "\"\"") + "\"" : p.name)));
                if (parts.Count == 1 && !parts[0].quoted) t.Low = parts[0].name.ToLowerInvariant();
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "!=" or "<>" or "<=" or ">=" or "||") { i += 2; t = Node.Op(two); }
                else { i++; t = Node.Op(c.ToString()); }
            }
            t.Start = start;
            t.End = i;
            list.Add(t);
        }
        return list;
    }

    // Splits a batch into statements: at ';' and where a new statement visibly starts.
    public static List<List<Node>> Split(List<Node> toks)
    {
        var res = new List<List<Node>>();
        var cur = new List<Node>();
        int depth = 0;
        foreach (var t in toks)
        {
            if (t.IsOp("(")) depth++;
            else if (t.IsOp(")")) depth--;
            if (depth == 0 && t.IsOp(";")) { if (cur.Count > 0) res.Add(cur); cur = new List<Node>(); continue; }
            if (depth == 0 && cur.Count > 0 && StartsStatement(t, cur)) { res.Add(cur); cur = new List<Node>(); }
            cur.Add(t);
        }
        if (cur.Count > 0) res.Add(cur);
        return res;
    }

    static bool StartsStatement(Node t, List<Node> cur)
    {
        string first = cur[0].Low;
        var prev = cur[^1];
        switch (t.Low)
        {
            case "insert": case "update": case "delete": case "create": case "drop": case "exec": case "execute":
            case "declare": case "print": case "use":
                return true;
            case "set":
                return first != "update";
            case "select":
                if (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect") || first == "create") return false;
                if (first == "insert") return cur.Any(x => x.Is("values"));
                return true;
        }
        return false;
    }

    public static List<Node> Tree(List<Node> toks)
    {
        int i = 0;
        var r = Level(toks, ref i, null);
        if (i < toks.Count) throw new SqlError("Incorrect syntax near ')'.", 102);
        return r;
    }

    static List<Node> Level(List<Node> t, ref int i, string until)
    {
        var list = new List<Node>();
        while (i < t.Count)
        {
            var x = t[i];
            if (x.IsOp("(")) { i++; list.Add(Node.Group(Level(t, ref i, ")"))); continue; }
            if (x.IsOp(")"))
            {
                if (until == ")") { i++; return list; }
                if (until == null) return list;
                throw new SqlError("Incorrect syntax near ')'.", 102);
            }
            if (x.Is("case")) { i++; list.Add(new Node(K.Case, null) { Kids = Level(t, ref i, "end") }); continue; }
            if (x.Is("end") && until == "end") { i++; return list; }
            list.Add(x);
            i++;
        }
        if (until != null) throw new SqlError("Incorrect syntax near the end of the statement (missing '" + until + "').", 102);
        return list;
    }

    public static string Emit(List<Node> list, HashSet<string> prms = null)
    {
        var sb = new StringBuilder();
        EmitTo(sb, list, prms);
        return sb.ToString().TrimEnd();
    }

    static void EmitTo(StringBuilder sb, List<Node> list, HashSet<string> prms)
    {
        foreach (var x in list)
        {
            switch (x.Kind)
            {
                case K.Group: sb.Append('('); EmitTo(sb, x.Kids, prms); sb.Append(") "); break;
                case K.Case: sb.Append("case "); EmitTo(sb, x.Kids, prms); sb.Append("end "); break;
                case K.Str: sb.Append('\'').Append(x.Text.Replace("'", "''")).Append("' "); break;
                case K.Param: prms?.Add(x.Text); sb.Append(x.Text).Append(' '); break;
                default: sb.Append(x.Text).Append(' '); break;
            }
        }
    }

    // Translates one statement (its tokens) into SQLite text; the @parameters it uses go into prms.
    public static string Translate(List<Node> toks, HashSet<string> prms)
    {
        var tree = Tree(toks);
        Rewrite(tree);
        return Emit(tree, prms);
    }

    static bool IsKw(Node x) => x.Kind == K.Word && Keywords.Contains(x.Low);
    static bool IsOperand(Node x) => x.Kind is K.Num or K.Str or K.Param or K.Group or K.Case || (x.Kind == K.Word && !IsKw(x));

    static void Rewrite(List<Node> list)
    {
        foreach (var x in list)
        {
            if (x.Kind == K.Case) SimpleCase(x.Kids);
            if (x.Kids != null) Rewrite(x.Kids);
        }
        LockHints(list);
        Functions(list);
        Aliases(list);
        Top(list);
        Plus(list);
        Compare(list);
    }

    /// <summary>
    /// Table hints such as NOLOCK are removed, not emulated, so they take no effect on locking as
    /// they would in SQL Server. Only a parenthesised group made up solely of hint names and commas
    /// counts as hints.
    /// </summary>
    static void LockHints(List<Node> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            var g = list[i];
            if (g.Kind != K.Group || g.Kids.Count == 0 || !g.Kids.All(k => k.IsOp(",") || (k.Kind == K.Word && Hints.Contains(k.Low)))) continue;
            list.RemoveAt(i);
            if (i > 0 && list[i - 1].Is("with")) list.RemoveAt(--i);
            i--;
        }
    }

    static void Functions(List<Node> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            var x = list[i];
            if (x.Kind != K.Word || i + 1 >= list.Count || list[i + 1].Kind != K.Group) continue;
            var g = list[i + 1].Kids;
            if (Renames.TryGetValue(x.Low, out var to)) list[i] = Node.W(to);
            else if (x.Low == "dateadd")
            {
                list[i] = Node.W("ts_dateadd");
                if (g.Count > 0 && g[0].Kind == K.Word) g[0] = new Node(K.Str, g[0].Low);
            }
            else if (x.Low == "convert")
            {
                int c = g.FindIndex(k => k.IsOp(","));
                if (c < 1) throw new SqlError("Incorrect syntax near 'convert'.", 102);
                string type = Emit(g.GetRange(0, c)).Replace(" ", "").ToLowerInvariant();
                g.RemoveRange(0, c);
                g.Insert(0, new Node(K.Str, type));
                list[i] = Node.W("ts_convert");
            }
            else if (x.Low == "cast")
            {
                int a = g.FindLastIndex(k => k.Is("as"));
                if (a < 1) throw new SqlError("Incorrect syntax near 'cast'.", 102);
                string type = Emit(g.GetRange(a + 1, g.Count - a - 1)).Replace(" ", "").ToLowerInvariant();
                var expr = g.GetRange(0, a);
                g.Clear();
                g.Add(new Node(K.Str, type));
                g.Add(Node.Op(","));
                g.AddRange(expr);
                list[i] = Node.W("ts_convert");
            }
        }
    }

    // 'alias' after AS or right after an expression names a column.
    static void Aliases(List<Node> list)
    {
        for (int i = 1; i < list.Count; i++)
            if (list[i].Kind == K.Str && (list[i - 1].Is("as") || IsOperand(list[i - 1])))
                list[i] = new Node(K.Word, "\"" + list[i].Text.Replace("\"", "\"\"") + "\"");
    }

    // select [distinct] top N ... -> select ... limit N
    static void Top(List<Node> list)
    {
        // Only the first SELECT at this level is rewritten. LIMIT is added at the end of the
        // level, so in a UNION it limits the combined result, whereas T-SQL TOP limits only its
        // own SELECT. TOP ... PERCENT and WITH TIES get no rewrite.
        int s = list.FindIndex(x => x.Is("select"));
        if (s < 0) return;
        int j = s + 1;
        if (j < list.Count && list[j].Is("distinct")) j++;
        if (j + 1 < list.Count && list[j].Is("top"))
        {
            var count = list[j + 1];
            list.RemoveRange(j, 2);
            list.Add(Node.W("limit"));
            list.Add(count);
        }
    }

    // case x when v then ... -> case when ts_cmp(x, v) = 0 then ... (T-SQL converts types when comparing)
    static void SimpleCase(List<Node> k)
    {
        int w = k.FindIndex(x => x.Is("when"));
        if (w <= 0) return;
        var operand = k.GetRange(0, w);
        var r = new List<Node>();
        for (int i = w; i < k.Count;)
        {
            if (!k[i].Is("when")) { r.Add(k[i++]); continue; }
            int t = k.FindIndex(i, x => x.Is("then"));
            if (t < 0) throw new SqlError("Incorrect syntax near 'when'.", 102);
            var args = operand.Select(o => o.Clone()).ToList();
            args.Add(Node.Op(","));
            args.AddRange(k.GetRange(i + 1, t - i - 1));
            r.Add(k[i]);
            r.Add(Node.W("ts_cmp"));
            r.Add(Node.Group(args));
            r.Add(Node.Op("="));
            r.Add(new Node(K.Num, "0"));
            i = t;
        }
        k.Clear();
        k.AddRange(r);
    }

    static bool Chains(Node x, string ops) => x.Kind == K.Op && ops.Split(' ').Contains(x.Text);

    // Start of the operand that ends at index j.
    static int Back(List<Node> list, int j, string ops)
    {
        while (true)
        {
            if (list[j].Kind == K.Group && j > 0 && list[j - 1].Kind == K.Word && !IsKw(list[j - 1])) j--;
            int k = j - 1;
            while (k >= 0 && (list[k].IsOp("-") || list[k].IsOp("+")) && (k == 0 || !IsOperand(list[k - 1]))) j = k--;
            if (k >= 1 && Chains(list[k], ops) && IsOperand(list[k - 1])) { j = k - 1; continue; }
            return j;
        }
    }

    // End (exclusive) of the operand that starts at index j.
    static int Fwd(List<Node> list, int j, string ops)
    {
        while (j < list.Count)
        {
            while (j < list.Count && (list[j].IsOp("-") || list[j].IsOp("+"))) j++;
            if (j >= list.Count || !IsOperand(list[j])) return j;
            j += list[j].Kind == K.Word && j + 1 < list.Count && list[j + 1].Kind == K.Group ? 2 : 1;
            if (j < list.Count && Chains(list[j], ops)) { j++; continue; }
            return j;
        }
        return j;
    }

    static Node Call(string name, List<Node> a, List<Node> b)
    {
        var args = new List<Node>(a) { Node.Op(",") };
        args.AddRange(b);
        return Node.Group(args);
    }

    // a + b -> ts_add(a, b): concatenation when either side is text, else addition.
    static void Plus(List<Node> list)
    {
        for (int i = 1; i < list.Count; i++)
        {
            if (!list[i].IsOp("+") || !IsOperand(list[i - 1])) continue;
            int ls = Back(list, i - 1, "* / % -"), re = Fwd(list, i + 1, "* / %");
            if (re == i + 1) continue;
            var g = Call("ts_add", list.GetRange(ls, i - ls), list.GetRange(i + 1, re - i - 1));
            list.RemoveRange(ls, re - ls);
            list.Insert(ls, Node.W("ts_add"));
            list.Insert(ls + 1, g);
            i = ls + 1;
        }
    }

    // a = b where neither side is a plain column -> ts_cmp(a, b) = 0, comparing as T-SQL would.
    static void Compare(List<Node> list)
    {
        const string arith = "+ - * / % ||";
        for (int i = 1; i < list.Count; i++)
        {
            if (list[i].Kind != K.Op || !CmpOps.Contains(list[i].Text) || !IsOperand(list[i - 1])) continue;
            int ls = Back(list, i - 1, arith), re = Fwd(list, i + 1, arith);
            // When either side is a bare column, the comparison is left to SQLite. SQLite applies
            // that column's affinity instead of T-SQL's data type precedence.
            if (re == i + 1 || (i - ls == 1 && list[ls].Kind == K.Word) || (re - i == 2 && list[i + 1].Kind == K.Word) || list[ls].Is("ts_cmp")) continue;
            var g = Call("ts_cmp", list.GetRange(ls, i - ls), list.GetRange(i + 1, re - i - 1));
            var op = list[i];
            list.RemoveRange(ls, re - ls);
            list.InsertRange(ls, new[] { Node.W("ts_cmp"), g, op, new Node(K.Num, "0") });
            i = ls + 3;
        }
    }
}
