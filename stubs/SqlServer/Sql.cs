// T-SQL text handling: tokens, statement splitting, and the small rewrites that let SQLite run what this project sends.
using System.Text;

namespace SqlServerStandIn;

public enum K { Word, QId, Str, Num, Var, SysVar, Op, LP, RP, Comma, Semi, Dot, Bin }

public readonly record struct Tok(K K, string V)
{
    public bool Is(string w) => (K == K.Word) && V.Equals(w, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] ws)
    {
        if (K != K.Word) return false;
        foreach (var w in ws) if (V.Equals(w, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }
    public bool IsName => K is K.Word or K.QId;
    public string Up => V.ToUpperInvariant();
    public override string ToString() => V;
}

/// <summary>A parsed statement: plain tokens, an IF, or a BEGIN…END block.</summary>
public sealed class Stmt
{
    public string Kind;
    public List<Tok> T = new();
    public List<Tok> Cond;
    public Stmt Then, Else;
    public List<Stmt> Body;
}

public static class Sql
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? s.Length : e + 2;
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(K.Str, sb.ToString()));
                continue;
            }
            // Double-quoted text always becomes an identifier here, while SQL Server reads it as
            // an identifier only with QUOTED_IDENTIFIER ON and as a string literal otherwise.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(K.QId, sb.ToString()));
                continue;
            }
            if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                int st = i + 2; i = st;
                while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                r.Add(new Tok(K.Bin, s[st..i]));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int st = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] is '+' or '-'))
                {
                    i += 2;
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                }
                r.Add(new Tok(K.Num, s[st..i]));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                int st = i;
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                var w = s[st..i];
                r.Add(new Tok(w.StartsWith("@@") ? K.SysVar : w.StartsWith('@') ? K.Var : K.Word, w));
                continue;
            }
            switch (c)
            {
                case '(': r.Add(new Tok(K.LP, "(")); i++; continue;
                case ')': r.Add(new Tok(K.RP, ")")); i++; continue;
                case ',': r.Add(new Tok(K.Comma, ",")); i++; continue;
                case ';': r.Add(new Tok(K.Semi, ";")); i++; continue;
                case '.': r.Add(new Tok(K.Dot, ".")); i++; continue;
            }
            var two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "||" or "+=" or "-=" or "!<" or "!>") { r.Add(new Tok(K.Op, two)); i += 2; continue; }
            r.Add(new Tok(K.Op, c.ToString()));
            i++;
        }
        return r;
    }

    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "CREATE", "ALTER", "DROP", "DECLARE",
        "EXEC", "EXECUTE", "USE", "RESTORE", "BACKUP", "KILL", "SET", "MERGE", "RETURN", "WHILE", "COMMIT", "ROLLBACK", "SAVE",
    };

    public static List<Stmt> Parse(List<Tok> t)
    {
        int i = 0;
        var list = new List<Stmt>();
        while (true)
        {
            while (i < t.Count && t[i].K == K.Semi) i++;
            if (i >= t.Count) break;
            list.Add(ParseOne(t, ref i));
        }
        return list;
    }

    static Stmt ParseOne(List<Tok> t, ref int i)
    {
        while (i < t.Count && t[i].K == K.Semi) i++;
        if (i >= t.Count) return new Stmt { Kind = "EMPTY" };
        var f = t[i];
        if (f.Is("IF") || f.Is("WHILE"))
        {
            var st = new Stmt { Kind = f.Up };
            i++;
            st.Cond = Scan(t, ref i, "IF");
            st.Then = ParseOne(t, ref i);
            while (i < t.Count && t[i].K == K.Semi) i++;
            if (i < t.Count && t[i].Is("ELSE")) { i++; st.Else = ParseOne(t, ref i); }
            return st;
        }
        if (f.Is("BEGIN") && !(i + 1 < t.Count && t[i + 1].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED")))
        {
            var st = new Stmt { Kind = "BLOCK", Body = new() };
            bool tc = i + 1 < t.Count && t[i + 1].IsAny("TRY", "CATCH");
            i += tc ? 2 : 1;
            while (true)
            {
                while (i < t.Count && t[i].K == K.Semi) i++;
                if (i >= t.Count) break;
                if (t[i].Is("END")) { i++; if (tc && i < t.Count && t[i].IsAny("TRY", "CATCH")) i++; break; }
                st.Body.Add(ParseOne(t, ref i));
            }
            return st;
        }
        var s = new Stmt { Kind = f.Up };
        if (f.Is("CREATE") && t.Skip(i + 1).Take(3).Any(x => x.IsAny("TRIGGER", "PROCEDURE", "PROC", "FUNCTION", "VIEW")))
        {
            s.T = t.GetRange(i, t.Count - i);
            i = t.Count;
            return s;
        }
        if (f.Is("USE"))
        {
            s.T = t.GetRange(i, Math.Min(2, t.Count - i));
            i += s.T.Count;
            return s;
        }
        i++;
        s.T = Scan(t, ref i, s.Kind);
        s.T.Insert(0, f);
        return s;
    }

    /// <summary>Tokens of the current statement (after its first word) up to a top-level ';' or the next statement.</summary>
    static List<Tok> Scan(List<Tok> t, ref int i, string kind)
    {
        var r = new List<Tok>();
        int depth = 0, cases = 0;
        bool usedSub = false, usedSet = false;
        for (; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == K.LP) depth++;
            else if (x.K == K.RP) depth--;
            else if (depth == 0 && x.K == K.Semi)
            {
                i++;
                break;
            }
            else if (depth == 0 && x.Is("CASE")) cases++;
            else if (depth == 0 && x.Is("END") && cases > 0) cases--;
            else if (depth == 0 && cases == 0 && x.K == K.Word && Starters.Contains(x.V) && kind != "MERGE")
            {
                var prev = r.Count > 0 ? r[^1] : default;
                var w = x.Up;
                bool cont = prev.IsAny("ON", "UNION", "ALL", "EXCEPT", "INTERSECT", "WITH")
                    || (kind == "INSERT" && !usedSub && w is "SELECT" or "EXEC" or "EXECUTE" && (usedSub = true))
                    || ((kind == "UPDATE" || kind == "ALTER") && w == "SET" && !usedSet && (usedSet = true))
                    || (kind == "ALTER" && w == "DROP")
                    || (kind == "DROP" && w == "IF" && prev.IsAny("TABLE", "DATABASE", "TRIGGER", "INDEX", "VIEW", "PROCEDURE", "FUNCTION"))
                    || (kind == "IF" && w == "SELECT" && prev.K == K.LP);
                if (!cont) break;
            }
            r.Add(x);
        }
        return r;
    }

    /// <summary>Splits at lines holding only GO.</summary>
    public static IEnumerable<string> SplitGo(string sql) =>
        System.Text.RegularExpressions.Regex.Split(sql, @"^\s*GO\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    public static string Render(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder();
        Tok prev = default;
        foreach (var x in toks)
        {
            if (sb.Length > 0 && x.K is not (K.Dot or K.Comma or K.RP) && prev.K is not (K.Dot or K.LP)) sb.Append(' ');
            sb.Append(x.K switch
            {
                K.QId => "\"" + x.V.Replace("\"", "\"\"") + "\"",
                K.Str => "'" + x.V.Replace("'", "''") + "'",
                K.Bin => "X'" + (x.V.Length % 2 == 1 ? "0" : "") + x.V + "'",
                _ => x.V
            });
            prev = x;
        }
        return sb.ToString();
    }

    /// <summary>Index of the matching ')' for the '(' at i.</summary>
    public static int Close(List<Tok> t, int i)
    {
        int d = 0;
        for (int j = i; j < t.Count; j++)
        {
            if (t[j].K == K.LP) d++;
            else if (t[j].K == K.RP && --d == 0) return j;
        }
        return t.Count - 1;
    }

    /// <summary>Splits at top-level commas.</summary>
    public static List<List<Tok>> SplitCommas(List<Tok> t)
    {
        var r = new List<List<Tok>> { new() };
        int d = 0;
        foreach (var x in t)
        {
            if (x.K == K.LP) d++;
            if (x.K == K.RP) d--;
            if (x.K == K.Comma && d == 0) { r.Add(new()); continue; }
            r[^1].Add(x);
        }
        if (r.Count == 1 && r[0].Count == 0) r.Clear();
        return r;
    }

    /// <summary>Name from tokens like [db].[dbo].[X] or dbo.X: the last part.</summary>
    public static string LastName(List<Tok> t, ref int i)
    {
        string name = t[i].V;
        i++;
        while (i + 1 < t.Count && t[i].K == K.Dot)
        {
            if (t[i + 1].K == K.Dot) { i++; continue; }
            name = t[i + 1].V;
            i += 2;
        }
        return name;
    }

    static readonly HashSet<string> StringTypes = new(StringComparer.OrdinalIgnoreCase) { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname", "xml" };
    public static bool IsStringType(string t) => StringTypes.Contains(t);

    /// <summary>The token rewrites for a statement run on SQLite. tableVars maps @T to its temp table.</summary>
    public static List<Tok> Rewrite(List<Tok> src, Func<string, bool> isStringVar, Dictionary<string, string> tableVars)
    {
        var t = new List<Tok>(src.Count + 8);
        for (int i = 0; i < src.Count; i++)
        {
            var x = src[i];
            // schema and database prefixes: dbo.X, [db].[dbo].[X], db..X
            if (x.IsName && i + 2 < src.Count && src[i + 1].K == K.Dot && src[i + 2].K == K.Dot) { i++; continue; }
            if (x.IsName && x.V.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < src.Count && src[i + 1].K == K.Dot) { i++; continue; }
            if (x.IsName && i + 3 < src.Count && src[i + 1].K == K.Dot && src[i + 2].IsName && src[i + 2].V.Equals("dbo", StringComparison.OrdinalIgnoreCase) && src[i + 3].K == K.Dot) { i += 3; continue; }
            if (x.K == K.SysVar)
            {
                var f = x.Up switch
                {
                    "@@ROWCOUNT" => "rowcount_", "@@VERSION" => "version_", "@@SPID" => "spid_", "@@TRANCOUNT" => "trancount_",
                    "@@IDENTITY" => "scope_identity", "@@SERVERNAME" => "servername_", "@@ERROR" => "error_", _ => null
                };
                // A system variable outside this list, such as @@LANGUAGE or @@FETCH_STATUS, fails
                // here with error 137, where SQL Server returns its value.
                if (f == null) throw new SqlErr(137, $"Must declare the scalar variable \"{x.V}\".", 15);
                t.Add(new Tok(K.Word, f)); t.Add(new Tok(K.LP, "(")); t.Add(new Tok(K.RP, ")"));
                continue;
            }
            if (x.K == K.Var && tableVars.TryGetValue(x.V, out var tv)) { t.Add(new Tok(K.QId, tv)); continue; }
            if (x.K == K.Word && i + 1 < src.Count && src[i + 1].K == K.LP)
            {
                var fn = x.Up switch { "ISNULL" => "ifnull", "LEFT" => "left_", "RIGHT" => "right_", "SUBSTRING" => "substr", "LEN" => "len_", _ => null };
                if (fn != null) { t.Add(new Tok(K.Word, fn)); continue; }
            }
            // Whatever collation is named becomes SQLite's NOCASE, which folds case for ASCII
            // letters only, so a case-sensitive collation still compares without case here, unlike
            // SQL Server.
            if (x.Is("COLLATE") && i + 1 < src.Count) { i++; t.Add(new Tok(K.Word, "COLLATE")); t.Add(new Tok(K.Word, "NOCASE")); continue; }
            // (max) in type names
            if (x.K == K.LP && i + 2 < src.Count && src[i + 1].Is("max") && src[i + 2].K == K.RP && t.Count > 0 && t[^1].K is K.Word or K.QId)
            {
                t.Add(x); t.Add(new Tok(K.Num, "-1")); t.Add(src[i + 2]); i += 2;
                continue;
            }
            t.Add(x);
        }
        Convert(t);
        Casts(t);
        Top(t);
        OffsetFetch(t);
        Concat(t, isStringVar);
        OpenJson(t);
        return t;
    }

    /// <summary>EF 8's OPENJSON(@p) WITH ([value] int '$') AS [v] → (SELECT value AS "value" FROM json_each(@p)) AS [v].</summary>
    static void OpenJson(List<Tok> t)
    {
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (!t[i].Is("OPENJSON") || t[i + 1].K != K.LP) continue;
            int c = Close(t, i + 1), end = c;
            var rep = new List<Tok> { new(K.LP, "("), new(K.Word, "SELECT") };
            if (c + 2 < t.Count && t[c + 1].Is("WITH") && t[c + 2].K == K.LP)
            {
                end = Close(t, c + 2);
                foreach (var col in SplitCommas(t.GetRange(c + 3, end - c - 3)))
                {
                    if (rep.Count > 2) rep.Add(new Tok(K.Comma, ","));
                    var path = col.LastOrDefault(x => x.K == K.Str).V ?? "$." + col[0].V;
                    if (path == "$") rep.Add(new Tok(K.Word, "value"));
                    else rep.AddRange(new Tok[] { new(K.Word, "json_extract"), new(K.LP, "("), new(K.Word, "value"), new(K.Comma, ","), new(K.Str, path), new(K.RP, ")") });
                    rep.Add(new Tok(K.Word, "AS")); rep.Add(new Tok(K.QId, col[0].V));
                }
            }
            else rep.AddRange(Lex("key, value, type"));
            rep.Add(new Tok(K.Word, "FROM")); rep.Add(new Tok(K.Word, "json_each")); rep.Add(new Tok(K.LP, "("));
            rep.AddRange(t.GetRange(i + 2, c - i - 2));
            rep.Add(new Tok(K.RP, ")")); rep.Add(new Tok(K.RP, ")"));
            t.RemoveRange(i, end - i + 1);
            t.InsertRange(i, rep);
        }
    }

    /// <summary>CONVERT(type, expr[, style]) → CAST(expr AS type).</summary>
    static void Convert(List<Tok> t)
    {
        for (int i = 0; i < t.Count - 1; i++)
        {
            if (!(t[i].Is("CONVERT") || t[i].Is("TRY_CONVERT")) || t[i + 1].K != K.LP) continue;
            int close = Close(t, i + 1);
            var args = SplitCommas(t.GetRange(i + 2, close - i - 2));
            if (args.Count < 2) continue;
            // Any third style argument is dropped, so CONVERT(varchar, d, 112) becomes a plain
            // cast of d, without the style formatting SQL Server would apply.
            var rep = new List<Tok> { new(K.Word, "CAST"), new(K.LP, "(") };
            rep.AddRange(args[1]);
            rep.Add(new Tok(K.Word, "AS"));
            rep.AddRange(args[0]);
            rep.Add(new Tok(K.RP, ")"));
            t.RemoveRange(i, close - i + 1);
            t.InsertRange(i, rep);
        }
    }

    /// <summary>CAST(x AS datetime…) keeps the text; bracketed type names are unquoted.</summary>
    static void Casts(List<Tok> t)
    {
        for (int i = 0; i < t.Count - 1; i++)
        {
            if (!(t[i].Is("CAST") || t[i].Is("TRY_CAST")) || t[i + 1].K != K.LP) continue;
            // TRY_CAST here, and TRY_CONVERT through Convert, end as plain CAST on SQLite, which
            // does not fail on bad input: CAST('abc' AS int) gives 0 there, where SQL Server's
            // TRY_CAST and TRY_CONVERT give NULL.
            if (t[i].Is("TRY_CAST")) t[i] = new Tok(K.Word, "CAST");
            int close = Close(t, i + 1), d = 0;
            for (int j = i + 2; j < close; j++)
            {
                if (t[j].K == K.LP) d++;
                if (t[j].K == K.RP) d--;
                if (d == 0 && t[j].Is("AS") && j + 1 < close)
                {
                    var ty = t[j + 1].V.ToLowerInvariant();
                    if (ty is "datetime" or "datetime2" or "date" or "smalldatetime" or "datetimeoffset" or "time" or "uniqueidentifier")
                    {
                        // Date, time and uniqueidentifier targets become TEXT with any precision
                        // dropped, so the value passes through unchecked and unformatted, where
                        // SQL Server converts it or raises a conversion error.
                        t.RemoveRange(j + 1, close - j - 1);
                        t.Insert(j + 1, new Tok(K.Word, "TEXT"));
                    }
                    else if (t[j + 1].K == K.QId) t[j + 1] = new Tok(K.Word, t[j + 1].V);
                    break;
                }
            }
        }
    }

    /// <summary>SELECT [DISTINCT] TOP (n) … → SELECT … LIMIT n, at the end of that SELECT's parentheses.</summary>
    static void Top(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("SELECT")) continue;
            int j = i + 1;
            if (j < t.Count && t[j].IsAny("DISTINCT", "ALL")) j++;
            if (j >= t.Count || !t[j].Is("TOP")) continue;
            List<Tok> n;
            int end;
            if (t[j + 1].K == K.LP) { int c = Close(t, j + 1); n = t.GetRange(j + 1, c - j); end = c + 1; }
            else { n = new() { t[j + 1] }; end = j + 2; }
            // PERCENT and WITH TIES are skipped and dropped, so TOP (10) PERCENT returns at most
            // 10 rows here, and no tied rows are added past the limit, unlike SQL Server.
            if (end < t.Count && t[end].Is("PERCENT")) end++;
            if (end + 1 < t.Count && t[end].Is("WITH") && t[end + 1].Is("TIES")) end += 2;
            t.RemoveRange(j, end - j);
            int d = 0, k = j;
            for (; k < t.Count; k++)
            {
                if (t[k].K == K.LP) d++;
                if (t[k].K == K.RP && --d < 0) break;
                if (d == 0 && t[k].IsAny("UNION", "EXCEPT", "INTERSECT")) break;
            }
            var lim = new List<Tok> { new(K.Word, "LIMIT") };
            lim.AddRange(n);
            t.InsertRange(k, lim);
        }
    }

    /// <summary>OFFSET n ROWS [FETCH NEXT m ROWS ONLY] → LIMIT m OFFSET n.</summary>
    static void OffsetFetch(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("OFFSET")) continue;
            int j = i + 1;
            int rows = j;
            while (rows < t.Count && !t[rows].IsAny("ROWS", "ROW")) rows++;
            if (rows >= t.Count) continue;
            var off = t.GetRange(j, rows - j);
            int end = rows + 1;
            List<Tok> lim = new() { new(K.Num, "-1") };
            if (end < t.Count && t[end].Is("FETCH"))
            {
                int s = end + 2, e = s;
                while (e < t.Count && !t[e].IsAny("ROWS", "ROW")) e++;
                lim = t.GetRange(s, e - s);
                end = Math.Min(t.Count, e + 2);
            }
            t.RemoveRange(i, end - i);
            var rep = new List<Tok> { new(K.Word, "LIMIT") };
            rep.AddRange(lim);
            rep.Add(new Tok(K.Word, "OFFSET"));
            rep.AddRange(off);
            t.InsertRange(i, rep);
        }
    }

    /// <summary>'a' + x → 'a' || x where an operand next to + is text.</summary>
    static void Concat(List<Tok> t, Func<string, bool> isStringVar)
    {
        bool Texty(int k, bool before)
        {
            if (k < 0 || k >= t.Count) return false;
            var x = t[k];
            if (x.K == K.Str) return true;
            if (x.K == K.Var) return isStringVar(x.V);
            if (!before && x.IsAny("CAST", "CONVERT", "CONCAT", "UPPER", "LOWER", "LTRIM", "RTRIM", "TRIM", "REPLACE", "SUBSTR", "LEFT_", "RIGHT_", "DB_NAME")) return true;
            if (before && x.K == K.RP)
            {
                int d = 0;
                for (int j = k; j >= 0; j--)
                {
                    if (t[j].K == K.RP) d++;
                    if (t[j].K == K.LP && --d == 0)
                    {
                        if (j > 0 && t[j - 1].IsAny("UPPER", "LOWER", "LTRIM", "RTRIM", "TRIM", "REPLACE", "SUBSTR", "LEFT_", "RIGHT_", "CONCAT", "DB_NAME")) return true;
                        if (j > 0 && t[j - 1].Is("CAST"))
                            return t.Skip(j).Take(k - j).Any(y => y.K == K.Word && IsStringType(y.V));
                        return false;
                    }
                }
            }
            return false;
        }
        // Only string literals, string variables and the listed functions and casts count as text,
        // so two text columns joined by + keep the +, which SQLite adds as numbers, while SQL
        // Server concatenates them.
        for (int i = 0; i < t.Count; i++)
            if (t[i].K == K.Op && t[i].V == "+" && (Texty(i - 1, true) || Texty(i + 1, false))) t[i] = new Tok(K.Op, "||");
        // a chain a + b || c: once one + of a chain is text, the whole chain is text
        bool Stop(Tok x) => x.K is K.Comma or K.Semi || x.IsAny("FROM", "WHERE", "AS", "AND", "OR", "THEN", "ELSE", "END", "WHEN", "ESCAPE", "SELECT", "LIKE", "ON", "IN", "IS", "NOT")
            || (x.K == K.Op && x.V is "=" or "<" or ">" or "<=" or ">=" or "<>" or "!=");
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].K != K.Op || t[i].V != "+") continue;
            bool text = false;
            for (int dir = -1; dir <= 1 && !text; dir += 2)
            {
                int d = 0;
                for (int j = i + dir; j >= 0 && j < t.Count; j += dir)
                {
                    if (t[j].K == (dir > 0 ? K.LP : K.RP)) d++;
                    if (t[j].K == (dir > 0 ? K.RP : K.LP) && --d < 0) break;
                    if (d == 0 && Stop(t[j])) break;
                    if (d == 0 && t[j].K == K.Op && t[j].V == "||") { text = true; break; }
                }
            }
            if (text) { t[i] = new Tok(K.Op, "||"); i = -1; }
        }
    }
}
