// Statement execution: each session runs its statements on the SQLite file of its current database.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>Per-batch state: variables (and RPC parameters), table variables, and result capture for INSERT … EXEC.</summary>
public sealed class Ctx
{
    public bool Rpc;
    public Dictionary<string, object> Vars;
    public Dictionary<string, string> TableVars = new(StringComparer.OrdinalIgnoreCase);
    public List<ResultSet> Capture;
    public Ctx(bool rpc, Dictionary<string, object> vars) { Rpc = rpc; Vars = vars; }
}

/// <summary>Rows as SQLite gives them.</summary>
public sealed class RawRows
{
    public List<string> Names = new(), Decls = new();
    public List<object[]> Rows = new();
    public long Changes;
}

public sealed partial class Session
{
    public const string Version = "Microsoft SQL Server 2022 (RTM) - 16.0.1000.6 (X64) \n\tOct  8 2022 05:58:25 \n\tCopyright (C) 2022 Microsoft Corporation\n\tDeveloper Edition (64-bit) on Linux (SQL Server stand-in for BrimeRix, SQLite based)";
    public DbInfo Db;
    SqliteConnection conn;
    sqlite3 H => conn.Handle;
    public bool NoCount;
    public long RowCount;
    object identity;
    int tranCount;
    long tranId;

    // ---------- connection to the current database ----------

    public void OpenDb(DbInfo info)
    {
        var c = Open(info.DataPath, false);
        CloseDb();
        conn = c;
        Db = info;
        raw.sqlite3_busy_timeout(H, 20000);
        // an attention packet waiting on the socket interrupts the running statement
        raw.sqlite3_progress_handler(H, 100000, _ => client.Available > 0 ? 1 : 0, null);
        Functions.Register(c, this);
        RawExec("ATTACH DATABASE ':memory:' AS sys");
        RawExec("ATTACH DATABASE ':memory:' AS INFORMATION_SCHEMA");
        foreach (var ddl in SysViews.Ddl) RawExec(ddl);
        tranCount = 0;
    }

    public static SqliteConnection Open(string path, bool readOnly)
    {
        var cs = new SqliteConnectionStringBuilder
        {
            DataSource = path, Pooling = false,
            Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate
        };
        var c = new SqliteConnection(cs.ToString());
        try { c.Open(); }
        catch (SqliteException e)
        {
            c.Dispose();
            throw new SqlErr(5120, $"Unable to open the physical file \"{path}\". Operating system error: {e.Message}");
        }
        return c;
    }

    public void CloseDb()
    {
        try { conn?.Dispose(); } catch { }
        conn = null;
    }

    void CheckSingleUser(DbInfo info)
    {
        if (info.UserAccess == "SINGLE_USER" && Others(info).Any())
            throw new SqlErr(924, $"Database '{info.Name}' is already open and can only have one user at a time.", 14);
    }

    List<Session> Others(DbInfo info) => Snapshot().Where(s => s != this && s.Db?.Id == info.Id).ToList();

    void Reset(bool keepTran)
    {
        if (!keepTran && tranCount > 0) { if (raw.sqlite3_get_autocommit(H) == 0) RawExec("ROLLBACK"); tranCount = 0; }
        NoCount = false;
        if (!Db.Name.Equals(LoginDb, StringComparison.OrdinalIgnoreCase) && Catalog.Find(LoginDb) is { State: "ONLINE" } login)
            OpenDb(login);
        foreach (var t in RawQuery("SELECT name FROM sqlite_temp_master WHERE type = 'table'", null).Rows)
            RawExec($"DROP TABLE temp.\"{t[0]}\"");
        Out.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
    }

    public void BeginTran()
    {
        if (tranCount++ > 0) return;
        RawExec("BEGIN");
        tranId++;
        Out.EnvChange(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
    }

    public void CommitTran()
    {
        if (tranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        if (raw.sqlite3_get_autocommit(H) == 0) RawExec("COMMIT");
        Out.EnvChange(9, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
    }

    public void RollbackTran()
    {
        if (tranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        if (raw.sqlite3_get_autocommit(H) == 0) RawExec("ROLLBACK");
        Out.EnvChange(10, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
    }

    public int TranCount => tranCount;
    public object Identity => identity;

    // ---------- raw SQLite ----------

    public void RawExec(string sql) => RawQuery(sql, null);

    public RawRows RawQuery(string sql, Dictionary<string, object> vars, bool sys = false)
    {
        if (sys) SysViews.Refresh(this, sql);
        if (raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt st) != raw.SQLITE_OK)
        {
            var msg = raw.sqlite3_errmsg(H).utf8_to_string();
            st?.Dispose();
            throw MapError(msg);
        }
        using (st)
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
            {
                var name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                if (name == null || vars == null || !vars.TryGetValue(name, out var v))
                    throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".", 15);
                Bind(st, i, v);
            }
            var r = new RawRows();
            int n = raw.sqlite3_column_count(st);
            for (int i = 0; i < n; i++)
            {
                r.Names.Add(raw.sqlite3_column_name(st, i).utf8_to_string());
                r.Decls.Add(raw.sqlite3_column_decltype(st, i).utf8_to_string());
            }
            int rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = raw.sqlite3_column_type(st, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                        _ => null
                    };
                r.Rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw MapError(raw.sqlite3_errmsg(H).utf8_to_string());
            r.Changes = raw.sqlite3_changes(H);
            return r;
        }
    }

    static void Bind(sqlite3_stmt st, int i, object v)
    {
        switch (v)
        {
            case null: case DBNull: raw.sqlite3_bind_null(st, i); break;
            case long l: raw.sqlite3_bind_int64(st, i, l); break;
            case int n: raw.sqlite3_bind_int64(st, i, n); break;
            case bool b: raw.sqlite3_bind_int64(st, i, b ? 1 : 0); break;
            case double d: raw.sqlite3_bind_double(st, i, d); break;
            case decimal m when m == Math.Truncate(m) && Math.Abs(m) < long.MaxValue: raw.sqlite3_bind_int64(st, i, (long)m); break;
            case decimal m: raw.sqlite3_bind_double(st, i, (double)m); break;
            case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
            case DateTime dt: raw.sqlite3_bind_text(st, i, Conv.DateText(dt, false)); break;
            case Guid g: raw.sqlite3_bind_text(st, i, g.ToString().ToUpperInvariant()); break;
            default: raw.sqlite3_bind_text(st, i, v.ToString()); break;
        }
    }

    static SqlErr MapError(string msg)
    {
        Match m;
        if ((m = Regex.Match(msg, @"no such table: (?:\w+\.)?(.+)")).Success) return new SqlErr(208, $"Invalid object name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(msg, @"no such column: (.+)")).Success) return new SqlErr(207, $"Invalid column name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(msg, @"(?:table|index|trigger|view) (""?)(.+)\1 already exists")).Success) return new SqlErr(2714, $"There is already an object named '{m.Groups[2].Value}' in the database.");
        if ((m = Regex.Match(msg, @"duplicate column name: (.+)")).Success) return new SqlErr(2705, $"Column names in each table must be unique. Column name '{m.Groups[1].Value}' is specified more than once.");
        if ((m = Regex.Match(msg, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return new SqlErr(515, $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{m.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        // Every SQLite UNIQUE failure becomes 2627 here. SQL Server gives 2601 instead when the
        // duplicate hits a unique index rather than a PRIMARY KEY or UNIQUE constraint.
        if (msg.Contains("UNIQUE constraint failed")) return new SqlErr(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({msg}).", 14);
        if (msg.Contains("FOREIGN KEY")) return new SqlErr(547, $"The statement conflicted with a FOREIGN KEY constraint ({msg}).");
        if ((m = Regex.Match(msg, @"near ""(.*?)"": syntax error")).Success) return new SqlErr(102, $"Incorrect syntax near '{m.Groups[1].Value}'. ({msg})", 15);
        if (msg.Contains("no such function")) return new SqlErr(195, $"'{msg.Split(':').Last().Trim()}' is not a recognized built-in function name.", 15);
        return new SqlErr(50000, msg);
    }

    // ---------- batches ----------

    public void RunBatch(string sql, Dictionary<string, object> vars, bool rpc)
    {
        Program.Log($"[{Spid} {Db?.Name}] {(rpc ? "rpc" : "batch")}: {sql.Trim()}" + (vars.Count > 0 ? "  -- " + string.Join(", ", vars.Select(v => $"{v.Key}={v.Value ?? "NULL"}")) : ""));
        var ctx = new Ctx(rpc, vars);
        bool failed = false;
        // Any SqlErr ends the rest of the batch here, including the statements of every later
        // GO-separated part. In SQL Server, many statement-level errors, such as a key violation,
        // end only that statement, and the batch goes on unless XACT_ABORT is on.
        try { RunText(sql, ctx); }
        catch (SqlErr e)
        {
            for (var x = e; x != null; x = x.Next) Out.Message(x.Number, x.Class, x.Message);
            failed = true;
            Program.Log($"[{Spid}] error {e.Number}: {e.Message}");
        }
        catch (Exception e) when (e is not IOException)
        {
            Out.Message(50000, 16, "The SQL Server stand-in failed on this statement: " + e.Message);
            Console.Error.WriteLine($"session {Spid}: {e}");
            failed = true;
        }
        finally
        {
            foreach (var tv in ctx.TableVars.Values)
                try { RawExec($"DROP TABLE IF EXISTS temp.\"{tv}\""); } catch { }
        }
        if (rpc) { Out.ReturnStatus(failed ? -6 : 0); Out.Done(0xFE, failed ? 2 : 0, 0, 0); }
        else Out.Done(0xFD, failed ? 2 : 0, 0, 0);
    }

    void RunText(string sql, Ctx ctx)
    {
        foreach (var part in Sql.SplitGo(sql))
            foreach (var st in Sql.Parse(Sql.Lex(part)))
                Exec(st, ctx);
    }

    void Done(Ctx ctx, int cmd, long count, bool counted)
    {
        if (ctx.Capture != null) return;
        Out.Done(ctx.Rpc ? 0xFF : 0xFD, 0x01 | (counted && !NoCount ? 0x10 : 0), cmd, count);
    }

    void Emit(Ctx ctx, ResultSet rs)
    {
        if (ctx.Capture != null) { ctx.Capture.Add(rs); return; }
        Out.ColMetadata(rs.Cols);
        foreach (var row in rs.Rows) Out.Row(rs.Cols, row);
    }

    void Info(Ctx ctx, string msg)
    {
        if (ctx.Capture == null) Out.Message(0, 0, msg);
    }

    void Exec(Stmt st, Ctx ctx)
    {
        var t = st.T;
        switch (st.Kind)
        {
            case "EMPTY": return;
            case "IF":
                if (Cond(st.Cond, ctx)) Exec(st.Then, ctx);
                else if (st.Else != null) Exec(st.Else, ctx);
                return;
            case "BLOCK": foreach (var s in st.Body) Exec(s, ctx); return;
            case "SELECT": Select(t, ctx); return;
            case "INSERT": case "UPDATE": case "DELETE": Dml(t, ctx); return;
            case "MERGE": Merge(t, ctx); return;
            case "DECLARE": Declare(t, ctx); return;
            case "SET": SetStmt(t, ctx); return;
            case "EXEC": case "EXECUTE": ExecProc(t, ctx); return;
            case "USE": UseDb(Value(t, 1, ctx)); return;
            case "CREATE": Create(t, ctx); return;
            case "ALTER": Alter(t, ctx); return;
            case "DROP": Drop(t, ctx); return;
            case "BACKUP": Backup(t, ctx); return;
            case "RESTORE": Restore(t, ctx); return;
            case "KILL": KillStmt(t, ctx); return;
            case "BEGIN": BeginTran(); return;
            case "COMMIT": CommitTran(); return;
            case "ROLLBACK": RollbackTran(); return;
            // SAVE, GRANT, DBCC and RETURN are accepted and do nothing in this stub. SQL Server
            // sets a savepoint for SAVE TRANSACTION and changes permissions for GRANT. It also
            // stops the batch at RETURN, whereas here the statements after RETURN still run.
            case "SAVE": case "GRANT": case "DBCC": case "RETURN": return;
        }
        throw new SqlErr(102, $"Incorrect syntax near '{t.FirstOrDefault().V}'. The SQL Server stand-in does not handle this statement.", 15);
    }

    List<Tok> Rw(List<Tok> t, Ctx ctx) => Sql.Rewrite(t, v => ctx.Vars.TryGetValue(v, out var x) && x is string, ctx.TableVars);

    object Eval(List<Tok> expr, Ctx ctx)
    {
        var r = RawQuery("SELECT " + Sql.Render(Rw(expr, ctx)), ctx.Vars, true);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    bool Cond(List<Tok> cond, Ctx ctx)
    {
        var t = new List<Tok> { new(K.Word, "CASE"), new(K.Word, "WHEN"), new(K.LP, "(") };
        t.AddRange(cond);
        t.AddRange(new Tok[] { new(K.RP, ")"), new(K.Word, "THEN"), new(K.Num, "1"), new(K.Word, "ELSE"), new(K.Num, "0"), new(K.Word, "END") });
        return Eval(t, ctx) is long l && l == 1;
    }

    /// <summary>A name or value at t[i]: a variable's value, a literal, or an identifier.</summary>
    string Value(List<Tok> t, int i, Ctx ctx)
    {
        if (i >= t.Count) throw new SqlErr(102, "Incorrect syntax near the end of the statement.", 15);
        var x = t[i];
        if (x.K == K.Var)
        {
            if (!ctx.Vars.TryGetValue(x.V, out var v)) throw new SqlErr(137, $"Must declare the scalar variable \"{x.V}\".", 15);
            return v?.ToString();
        }
        return x.V;
    }

    // ---------- queries and DML ----------

    ResultSet Query(List<Tok> rw, Ctx ctx, out long changes)
    {
        var r = RawQuery(Sql.Render(rw), ctx.Vars, true);
        changes = r.Changes;
        var hints = Hints(rw);
        var rs = new ResultSet { Rows = r.Rows };
        for (int i = 0; i < r.Names.Count; i++)
        {
            var name = r.Names[i] ?? "";
            if (!Regex.IsMatch(name, @"^[A-Za-z_@#$][\w@#$]*$")) name = "";
            rs.Cols.Add(Decide(name, r.Decls[i], i < hints.Count ? hints[i] : null, r.Rows, i, rw));
        }
        foreach (var row in rs.Rows)
            for (int i = 0; i < row.Length; i++) row[i] = Conv.To(rs.Cols[i].Type, row[i]);
        return rs;
    }

    Col Decide(string name, string decl, string hint, List<object[]> rows, int i, List<Tok> stmt)
    {
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        var c = Conv.FromDecl(name, decl);
        if (c == null && hint != null)
        {
            if (hint.StartsWith("col:"))
            {
                var d = Conv.FromDecl(name, ColumnType(hint[4..], stmt));
                bool fits = d != null && vals.All(v => d.Type switch
                {
                    T.I1 or T.I2 or T.I4 or T.I8 or T.Bit => v is long,
                    T.F8 or T.F4 or T.Dec => v is long or double,
                    T.Dt or T.Dt2 or T.Date => v is string,
                    T.Bin or T.BinMax => v is byte[],
                    _ => true
                });
                if (fits) c = d;
            }
            else c = Conv.FromDecl(name, hint);
        }
        if (c == null)
        {
            if (vals.Any(v => v is string)) c = new Col(name, T.NVar);
            else if (vals.Any(v => v is byte[])) c = new Col(name, T.Bin);
            else if (vals.Any(v => v is double)) c = new Col(name, T.F8);
            else c = new Col(name, vals.Count > 0 ? T.I8 : T.I4);
        }
        if (c.Type == T.NVar && vals.Any(v => v is string s && s.Length > 4000)) c.Type = T.NVarMax;
        if (c.Type == T.Bin && vals.Any(v => v is byte[] b && b.Length > 8000)) c.Type = T.BinMax;
        return c;
    }

    /// <summary>The declared type of a column of that name, preferring tables the statement names.</summary>
    string ColumnType(string col, List<Tok> stmt)
    {
        var r = RawQuery("SELECT m.name, p.type FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.name = @c COLLATE NOCASE " +
                         "UNION ALL SELECT m.name, p.type FROM sqlite_temp_master m JOIN pragma_table_info(m.name, 'temp') p WHERE m.type = 'table' AND p.name = @c COLLATE NOCASE",
            new Dictionary<string, object> { ["@c"] = col });
        var named = new HashSet<string>(stmt.Where(x => x.IsName).Select(x => x.V), StringComparer.OrdinalIgnoreCase);
        return (r.Rows.FirstOrDefault(x => named.Contains((string)x[0])) ?? r.Rows.FirstOrDefault())?[1] as string;
    }

    /// <summary>Type hints for the top-level select list (or RETURNING list).</summary>
    static List<string> Hints(List<Tok> t)
    {
        int d = 0, start = -1;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].K == K.LP) d++;
            if (t[i].K == K.RP) d--;
            if (d == 0 && t[i].IsAny("SELECT", "RETURNING")) { start = i + 1; break; }
        }
        var r = new List<string>();
        if (start < 0) return r;
        if (start < t.Count && t[start].IsAny("DISTINCT", "ALL")) start++;
        int end = start;
        for (d = 0; end < t.Count; end++)
        {
            if (t[end].K == K.LP) d++;
            if (t[end].K == K.RP) d--;
            if (d == 0 && t[end].IsAny("FROM", "WHERE", "ORDER", "GROUP", "LIMIT", "UNION", "HAVING", "EXCEPT", "INTERSECT")) break;
        }
        foreach (var item in Sql.SplitCommas(t.GetRange(start, end - start))) r.Add(Hint(item));
        return r;
    }

    static readonly HashSet<string> IntFns = new(StringComparer.OrdinalIgnoreCase)
    { "COUNT", "rowcount_", "spid_", "trancount_", "object_id", "db_id", "len_", "charindex", "datalength", "error_" };

    static string Hint(List<Tok> it)
    {
        if (it.Count >= 3 && it[^2].Is("AS")) it = it.GetRange(0, it.Count - 2);
        else if (it.Count >= 2 && it[^1].IsName && !it[^1].Is("END") && it[^2].K is K.RP or K.QId or K.Num or K.Str or K.Word && !it[^2].IsAny("CASE", "ELSE", "THEN", "NOT")) it = it.GetRange(0, it.Count - 1);
        if (it.Count == 0) return null;
        var f = it[0];
        // A numeric literal with a decimal point is typed decimal(38, scale), and every literal
        // without one is typed int. SQL Server sizes a decimal literal's precision to its digits,
        // so 1.5 is numeric(2,1). It also types an integer literal beyond the int range, such as
        // 3000000000, as numeric.
        if (it.Count == 1 && f.K == K.Num) return f.V.Contains('.') ? $"decimal(38,{f.V.Length - f.V.IndexOf('.') - 1})" : "int";
        if (it.Count == 1 && f.K == K.Str) return "nvarchar";
        if (f.Is("COUNT_BIG")) return "bigint";
        if (f.K == K.Word && IntFns.Contains(f.V) && it.Count > 1 && it[1].K == K.LP) return "int";
        if (f.Is("scope_identity")) return "decimal(38,0)";
        if (f.IsAny("getdate", "getutcdate")) return "datetime";
        if (f.IsAny("sysdatetime", "sysutcdatetime")) return "datetime2";
        if (f.IsAny("version_", "db_name", "servername_", "suser_sname", "newid")) return "nvarchar";
        if (f.Is("CAST") && it.Count > 1 && Sql.Close(it, 1) == it.Count - 1)
        {
            int d = 0;
            for (int j = 2; j < it.Count - 1; j++)
            {
                if (it[j].K == K.LP) d++;
                if (it[j].K == K.RP) d--;
                if (d == 0 && it[j].Is("AS")) return Sql.Render(it.GetRange(j + 1, it.Count - j - 2));
            }
        }
        for (int j = 0; j + 1 < it.Count; j++) if (it[j].Is("AS") && it[j + 1].Is("bit")) return "bit";
        for (int j = 0; j < it.Count; j++)
        {
            var x = it[j];
            if (!x.IsName || (j + 1 < it.Count && it[j + 1].K is K.LP or K.Dot)) continue;
            if (x.K == K.Word && x.IsAny("CASE", "WHEN", "THEN", "ELSE", "END", "NULL", "AND", "OR", "NOT", "IS", "IN", "EXISTS", "SELECT", "AS", "LIKE", "DISTINCT")) continue;
            return "col:" + x.V;
        }
        return null;
    }

    void Select(List<Tok> t, Ctx ctx)
    {
        if (t.Count > 2 && t[1].K == K.Var && t[2].K == K.Op && t[2].V is "=" or "+=") { SelectAssign(t, ctx); return; }
        var rs = Query(Rw(t, ctx), ctx, out _);
        Emit(ctx, rs);
        RowCount = rs.Rows.Count;
        Done(ctx, 0xC1, rs.Rows.Count, true);
    }

    /// <summary>SELECT @v = expr [, …] [FROM …]; "@v = @v + x" accumulates over the rows.</summary>
    void SelectAssign(List<Tok> t, Ctx ctx)
    {
        int d = 0, from = t.Count;
        for (int i = 1; i < t.Count; i++)
        {
            if (t[i].K == K.LP) d++;
            if (t[i].K == K.RP) d--;
            if (d == 0 && t[i].IsAny("FROM", "WHERE", "ORDER", "GROUP")) { from = i; break; }
        }
        var items = Sql.SplitCommas(t.GetRange(1, from - 1));
        var q = new List<Tok> { new(K.Word, "SELECT") };
        var targets = new List<(string name, bool acc)>();
        foreach (var it in items)
        {
            var name = it[0].V;
            if (!ctx.Vars.ContainsKey(name)) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".", 15);
            var e = it.Skip(2).ToList();
            bool acc = it[1].V == "+=";
            if (e.Count > 2 && e[0].K == K.Var && e[0].V.Equals(name, StringComparison.OrdinalIgnoreCase) && e[1].V == "+") { acc = true; e = e.Skip(2).ToList(); }
            if (q.Count > 1) q.Add(new Tok(K.Comma, ","));
            q.Add(new Tok(K.LP, "(")); q.AddRange(e); q.Add(new Tok(K.RP, ")"));
            targets.Add((name, acc));
        }
        q.AddRange(t.Skip(from));
        var r = RawQuery(Sql.Render(Rw(q, ctx)), ctx.Vars, true);
        foreach (var row in r.Rows)
            for (int k = 0; k < targets.Count; k++)
            {
                var (name, acc) = targets[k];
                var cur = ctx.Vars[name];
                if (!acc) ctx.Vars[name] = row[k];
                else if (cur is long a && row[k] is long b) ctx.Vars[name] = a + b;
                else ctx.Vars[name] = cur == null || row[k] == null ? null : Convert.ToString(cur, System.Globalization.CultureInfo.InvariantCulture) + Convert.ToString(row[k], System.Globalization.CultureInfo.InvariantCulture);
            }
        RowCount = r.Rows.Count;
        Done(ctx, 0xC1, r.Rows.Count, true);
    }

    void Dml(List<Tok> t, Ctx ctx)
    {
        var kind = t[0].Up;
        if (kind == "INSERT" && t.Any(x => x.IsAny("EXEC", "EXECUTE"))) { InsertExec(t, ctx); return; }
        t = OutputToReturning(t);
        bool returning = t.Any(x => x.Is("RETURNING"));
        if (kind is "UPDATE" or "DELETE") t = AliasFrom(t);
        var rs = Query(Rw(t, ctx), ctx, out var changes);
        if (returning) Emit(ctx, rs);
        RowCount = changes;
        if (kind == "INSERT" && changes > 0) identity = raw.sqlite3_last_insert_rowid(H);
        Done(ctx, kind switch { "INSERT" => 0xC3, "DELETE" => 0xC4, _ => 0xC5 }, changes, true);
    }

    /// <summary>EF's ExecuteUpdate/ExecuteDelete forms "UPDATE [b] SET [b].[c] = … FROM [T] AS [b] WHERE …" and
    /// "DELETE FROM [b] FROM [T] AS [b] WHERE …" → UPDATE/DELETE on "T" AS "b".</summary>
    static List<Tok> AliasFrom(List<Tok> t)
    {
        int d = 0, from = -1, set = -1, start = t[0].Is("DELETE") ? 2 : 1;
        if (t[0].Is("DELETE") && !t[1].Is("FROM")) start = 1;
        for (int i = start + 1; i < t.Count; i++)
        {
            if (t[i].K == K.LP) d++;
            if (t[i].K == K.RP) d--;
            if (d == 0 && t[i].Is("SET") && set < 0) set = i;
            if (d == 0 && t[i].Is("FROM")) { from = i; break; }
        }
        if (from < 0 || (t[0].Is("UPDATE") && set < 0)) return t;
        var alias = t[start].V;
        int k = from + 1;
        var table = Sql.LastName(t, ref k);
        if (k < t.Count && t[k].Is("AS")) k++;
        if (k >= t.Count || !t[k].V.Equals(alias, StringComparison.OrdinalIgnoreCase) || (k + 1 < t.Count && !t[k + 1].Is("WHERE")))
            throw new SqlErr(102, "The SQL Server stand-in handles UPDATE/DELETE … FROM only on a single aliased table.", 15);
        var head = new List<Tok> { t[0] };
        if (t[0].Is("DELETE")) head.Add(new Tok(K.Word, "FROM"));
        head.AddRange(new Tok[] { new(K.QId, table), new(K.Word, "AS"), new(K.QId, alias) });
        if (set > 0)
        {
            head.Add(t[set]);
            foreach (var a in Sql.SplitCommas(t.GetRange(set + 1, from - set - 1)))
            {
                if (head.Count > 5) head.Add(new Tok(K.Comma, ","));
                head.AddRange(a.Count > 2 && a[1].K == K.Dot ? a.Skip(2) : a);
            }
        }
        return head.Concat(t.Skip(k + 1)).ToList();
    }

    /// <summary>INSERT … OUTPUT INSERTED.x VALUES … → INSERT … VALUES … RETURNING x (same for UPDATE/DELETE).</summary>
    static List<Tok> OutputToReturning(List<Tok> t)
    {
        int d = 0, at = -1;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].K == K.LP) d++;
            if (t[i].K == K.RP) d--;
            if (d == 0 && t[i].Is("OUTPUT")) { at = i; break; }
        }
        if (at < 0) return t;
        int end = at + 1;
        for (d = 0; end < t.Count; end++)
        {
            if (t[end].K == K.LP) d++;
            if (t[end].K == K.RP) d--;
            if (d == 0 && t[end].IsAny("VALUES", "WHERE", "FROM", "SELECT", "DEFAULT", "INTO")) break;
        }
        if (end < t.Count && t[end].Is("INTO")) throw new SqlErr(102, "The SQL Server stand-in does not handle OUTPUT … INTO here.", 15);
        var items = t.GetRange(at + 1, end - at - 1);
        var clean = new List<Tok>();
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].IsName && items[i].V.ToUpperInvariant() is "INSERTED" or "DELETED" && i + 1 < items.Count && items[i + 1].K == K.Dot) { i++; continue; }
            clean.Add(items[i]);
        }
        var r = t.Take(at).Concat(t.Skip(end)).ToList();
        r.Add(new Tok(K.Word, "RETURNING"));
        r.AddRange(clean);
        return r;
    }

    /// <summary>INSERT [INTO] target [(cols)] EXEC …: runs the EXEC, keeps its rows, inserts them.</summary>
    void InsertExec(List<Tok> t, Ctx ctx)
    {
        int i = 1;
        if (t[i].Is("INTO")) i++;
        string target;
        if (t[i].K != K.Var) target = "\"" + Sql.LastName(t, ref i) + "\"";
        else if (ctx.TableVars.TryGetValue(t[i++].V, out var tv)) target = $"temp.\"{tv}\"";
        else throw new SqlErr(1087, $"Must declare the table variable \"{t[i - 1].V}\".", 15);
        string cols = "";
        if (t[i].K == K.LP) { int c = Sql.Close(t, i); cols = Sql.Render(t.GetRange(i, c - i + 1)); i = c + 1; }
        var cap = new List<ResultSet>();
        var sub = new Ctx(ctx.Rpc, ctx.Vars) { TableVars = ctx.TableVars, Capture = cap };
        ExecProc(t.Skip(i).ToList(), sub);
        int ncols = cols != "" ? Sql.SplitCommas(Sql.Lex(cols[1..^1])).Count
            : RawQuery($"SELECT * FROM {target} LIMIT 0", null).Names.Count;
        long n = 0;
        foreach (var rs in cap)
        {
            if (rs.Cols.Count != ncols) throw new SqlErr(213, "Column name or number of supplied values does not match table definition.");
            var sql = $"INSERT INTO {target} {cols} VALUES ({string.Join(", ", Enumerable.Range(1, ncols).Select(k => "@v" + k))})";
            foreach (var row in rs.Rows)
            {
                var vars = new Dictionary<string, object>();
                for (int k = 0; k < ncols; k++) vars["@v" + (k + 1)] = row[k];
                RawQuery(sql, vars);
                n++;
            }
        }
        RowCount = n;
        Done(ctx, 0xC3, n, true);
    }

    /// <summary>EF's MERGE … USING (VALUES …) AS i (…) ON 1=0 WHEN NOT MATCHED THEN INSERT … [OUTPUT … INTO @t];</summary>
    void Merge(List<Tok> t, Ctx ctx)
    {
        int i = 1;
        if (t[i].Is("INTO")) i++;
        var table = Sql.LastName(t, ref i);
        if (!t[i].Is("USING") || t[i + 1].K != K.LP || !t[i + 2].Is("VALUES"))
            throw new SqlErr(102, "The SQL Server stand-in handles only MERGE … USING (VALUES …).", 15);
        int close = Sql.Close(t, i + 1);
        var rows = Sql.SplitCommas(t.GetRange(i + 3, close - i - 3)).Select(r => Sql.SplitCommas(r.Skip(1).Take(r.Count - 2).ToList())).ToList();
        i = close + 1;
        if (t[i].Is("AS")) i++;
        var alias = t[i++].V;
        int cc = Sql.Close(t, i);
        var srcCols = Sql.SplitCommas(t.GetRange(i + 1, cc - i - 1)).Select(c => c[0].V).ToList();
        // The ON clause is never read, so every source row is inserted as if the condition were
        // always false. SQL Server evaluates ON and sends matched rows to WHEN MATCHED branches,
        // which this stub does not handle.
        int ins = t.FindIndex(cc, x => x.Is("INSERT"));
        int ic = Sql.Close(t, ins + 1);
        var insCols = t.GetRange(ins + 1, ic - ins + 1);
        int vals = ic + 1;
        int vc = Sql.Close(t, vals + 1);
        var insVals = Sql.SplitCommas(t.GetRange(vals + 2, vc - vals - 2));
        int outAt = t.FindIndex(vc, x => x.Is("OUTPUT"));
        List<List<Tok>> outItems = null;
        string into = null;
        if (outAt >= 0)
        {
            int intoAt = t.FindIndex(outAt, x => x.Is("INTO"));
            outItems = Sql.SplitCommas(t.GetRange(outAt + 1, (intoAt < 0 ? t.Count : intoAt) - outAt - 1));
            if (intoAt >= 0) into = t[intoAt + 1].V;
        }
        var outRows = new List<object[]>();
        ResultSet shape = null;
        long n = 0;
        foreach (var row in rows)
        {
            var vars = new Dictionary<string, object>(ctx.Vars, StringComparer.OrdinalIgnoreCase);
            for (int k = 0; k < srcCols.Count; k++) vars["@__src_" + k] = Eval(row[k], ctx);
            List<Tok> Sub(List<Tok> e)
            {
                var r = new List<Tok>();
                for (int k = 0; k < e.Count; k++)
                {
                    if (e[k].IsName && e[k].V.Equals(alias, StringComparison.OrdinalIgnoreCase) && k + 2 < e.Count && e[k + 1].K == K.Dot)
                    {
                        int idx = srcCols.FindIndex(c => c.Equals(e[k + 2].V, StringComparison.OrdinalIgnoreCase));
                        r.Add(new Tok(K.Var, "@__src_" + idx));
                        k += 2;
                        continue;
                    }
                    if (e[k].IsName && e[k].V.Equals("INSERTED", StringComparison.OrdinalIgnoreCase) && k + 1 < e.Count && e[k + 1].K == K.Dot) { k++; continue; }
                    r.Add(e[k]);
                }
                return r;
            }
            var sub = new Ctx(ctx.Rpc, vars) { TableVars = ctx.TableVars };
            var insert = new List<Tok> { new(K.Word, "INSERT"), new(K.Word, "INTO"), new(K.QId, table) };
            insert.AddRange(insCols);
            insert.Add(new Tok(K.Word, "VALUES")); insert.Add(new Tok(K.LP, "("));
            for (int k = 0; k < insVals.Count; k++) { if (k > 0) insert.Add(new Tok(K.Comma, ",")); insert.AddRange(Sub(insVals[k])); }
            insert.Add(new Tok(K.RP, ")"));
            if (outItems != null)
            {
                insert.Add(new Tok(K.Word, "RETURNING"));
                for (int k = 0; k < outItems.Count; k++) { if (k > 0) insert.Add(new Tok(K.Comma, ",")); insert.AddRange(Sub(outItems[k])); }
            }
            var rs = Query(Rw(insert, sub), sub, out var ch);
            n += ch;
            identity = raw.sqlite3_last_insert_rowid(H);
            shape ??= rs;
            outRows.AddRange(rs.Rows);
        }
        if (outItems != null && into != null)
        {
            var target = ctx.TableVars.TryGetValue(into, out var tv) ? $"temp.\"{tv}\"" : $"\"{into}\"";
            foreach (var r in outRows)
                RawQuery($"INSERT INTO {target} VALUES ({string.Join(", ", r.Select((_, k) => "@o" + k))})",
                    r.Select((v, k) => (k, v)).ToDictionary(x => "@o" + x.k, x => x.v));
        }
        else if (outItems != null && shape != null) Emit(ctx, new ResultSet { Cols = shape.Cols, Rows = outRows });
        RowCount = n;
        Done(ctx, 0xC3, n, true);
    }

    void Declare(List<Tok> t, Ctx ctx)
    {
        foreach (var it in Sql.SplitCommas(t.Skip(1).ToList()))
        {
            var name = it[0].V;
            int j = 1;
            if (j < it.Count && it[j].Is("AS")) j++;
            if (j < it.Count && it[j].Is("TABLE"))
            {
                var tv = "tv_" + name.TrimStart('@');
                RawExec($"DROP TABLE IF EXISTS temp.\"{tv}\"");
                int c = Sql.Close(it, j + 1);
                // Table variables live in SQLite's temp schema, which takes part in transactions,
                // so a ROLLBACK undoes their rows here. In SQL Server, a transaction rollback does
                // not affect table variable contents.
                RawExec(TableSql($"temp.\"{tv}\"", it.GetRange(j + 2, c - j - 2), ctx));
                ctx.TableVars[name] = tv;
                continue;
            }
            int eq = it.FindIndex(x => x.K == K.Op && x.V == "=");
            // Declaring the same name again in one batch silently overwrites the earlier value
            // here. SQL Server rejects such a repeated declaration with error 134.
            ctx.Vars[name] = eq < 0 ? null : Eval(it.Skip(eq + 1).ToList(), ctx);
        }
    }

    void SetStmt(List<Tok> t, Ctx ctx)
    {
        if (t.Count > 2 && t[1].K == K.Var)
        {
            if (!ctx.Vars.ContainsKey(t[1].V)) throw new SqlErr(137, $"Must declare the scalar variable \"{t[1].V}\".", 15);
            var e = t.Skip(3).ToList();
            if (t[2].V is "+=" or "-=")
                e = new List<Tok> { t[1], new(K.Op, t[2].V[..1]), new(K.LP, "(") }.Concat(e).Append(new Tok(K.RP, ")")).ToList();
            ctx.Vars[t[1].V] = Eval(e, ctx);
            return;
        }
        // SET options other than NOCOUNT, such as XACT_ABORT or ANSI_NULLS, are silently ignored
        // in this stub. SQL Server applies them to the session.
        if (t.Count > 2 && t[1].Is("NOCOUNT")) NoCount = t[2].Is("ON");
    }

    /// <summary>EXEC (string), EXEC sp_executesql …</summary>
    void ExecProc(List<Tok> t, Ctx ctx)
    {
        int i = 1;
        if (i + 1 < t.Count && t[i].K == K.Var && t[i + 1].V == "=") i += 2;
        if (t[i].K == K.LP)
        {
            var text = Convert.ToString(Eval(t.GetRange(i + 1, Sql.Close(t, i) - i - 1), ctx));
            RunText(text ?? "", new Ctx(ctx.Rpc, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)) { Capture = ctx.Capture });
            return;
        }
        if (t[i].K == K.Var)
        {
            RunText(Value(t, i, ctx) ?? "", new Ctx(ctx.Rpc, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)) { Capture = ctx.Capture });
            return;
        }
        var proc = Sql.LastName(t, ref i);
        // Only sp_executesql is treated as a procedure here. Any other name fails with 2812, even
        // system procedures that SQL Server provides, such as sp_who.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            throw new SqlErr(2812, $"Could not find stored procedure '{proc}'.");
        var args = Sql.SplitCommas(t.Skip(i).ToList());
        var sql = args.Count > 0 ? Convert.ToString(Eval(args[0], ctx)) : "";
        var decl = args.Count > 1 ? Convert.ToString(Eval(args[1], ctx)) ?? "" : "";
        var declNames = Regex.Matches(decl, @"@\w+").Select(m => m.Value).ToList();
        var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var n in declNames) vars[n] = null;
        for (int k = 2, pos = 0; k < args.Count; k++)
        {
            var a = args[k].Where(x => !x.IsAny("OUTPUT", "OUT")).ToList();
            string name;
            if (a.Count > 2 && a[0].K == K.Var && a[1].V == "=") { name = a[0].V; a = a.Skip(2).ToList(); }
            else name = pos < declNames.Count ? declNames[pos++] : "@p" + k;
            vars[name] = Eval(a, ctx);
        }
        RunText(sql ?? "", new Ctx(ctx.Rpc, vars) { Capture = ctx.Capture });
    }

    void UseDb(string name)
    {
        var info = Catalog.Find(name) ?? throw new SqlErr(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        if (info.State == "RESTORING") throw new SqlErr(927, $"Database '{info.Name}' cannot be opened. It is in the middle of a restore.", 14);
        if (info.Id != Db.Id) CheckSingleUser(info);
        var old = Db.Name;
        if (info.Id != Db.Id) OpenDb(info);
        Out.EnvChange(1, info.Name, old);
        Out.Message(5701, 0, $"Changed database context to '{info.Name}'.");
    }

    void KillStmt(List<Tok> t, Ctx ctx)
    {
        if (!int.TryParse(Value(t, 1, ctx), out var spid)) throw new SqlErr(102, $"Incorrect syntax near '{t[1].V}'.", 15);
        if (spid == Spid) throw new SqlErr(6104, "Cannot use KILL to kill your own process.");
        Session s;
        lock (All) All.TryGetValue(spid, out s);
        if (s == null) throw new SqlErr(6106, $"Process ID {spid} is not an active process ID.");
        s.Kill();
    }
}
