// Statements the stand-in carries out itself: databases (create, snapshot, drop, alter, backup, restore) and DDL.
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public sealed class BackupManifest
{
    public string Database { get; set; }
    public DateTime Created { get; set; }
    public List<DbFile> Files { get; set; }
}

public sealed partial class Session
{
    static SqlErr Terminating(SqlErr e, string what) { e.Next = new SqlErr(3013, $"{what} is terminating abnormally."); return e; }

    static SqlErr NoDb(string name) => new(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");

    void Exclusive(DbInfo d, string what)
    {
        if (Db?.Id == d.Id)
            throw Terminating(new SqlErr(3102, $"RESTORE cannot process database '{d.Name}' because it is in use by this session. It is recommended that the master database be used when performing this operation."), what);
        if (Others(d).Any()) throw Terminating(new SqlErr(3101, "Exclusive access could not be obtained because the database is in use."), what);
    }

    static bool DirExists(string path) => Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path)) ?? "/");

    /// <summary>Copies a SQLite database file consistently (backup API), replacing the target in one move.</summary>
    static void CopyDb(string from, string to)
    {
        var tmp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(to))!, $".standin-{Guid.NewGuid():N}.tmp");
        try
        {
            using (var src = Open(from, false))
            using (var dst = Open(tmp, false))
                src.BackupDatabase(dst);
            File.Move(tmp, to, true);
        }
        finally { if (File.Exists(tmp)) File.Delete(tmp); }
    }

    static void Touch(string path) { if (!File.Exists(path)) File.WriteAllBytes(path, Array.Empty<byte>()); }

    // ---------- CREATE ----------

    void Create(List<Tok> t, Ctx ctx)
    {
        int i = 1;
        if (t[i].Is("OR") && t[i + 1].Is("ALTER")) i += 2;
        while (i < t.Count && t[i].IsAny("UNIQUE", "CLUSTERED", "NONCLUSTERED")) i++;
        var what = t[i].Up;
        switch (what)
        {
            case "DATABASE": CreateDatabase(t, ctx); return;
            case "TABLE":
                {
                    i++;
                    var name = Sql.LastName(t, ref i);
                    bool temp = name.StartsWith('#');
                    if (!temp && ObjectType(name) != null) throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
                    int c = Sql.Close(t, i);
                    RawExec(TableSql((temp ? "temp." : "") + $"\"{name}\"", t.GetRange(i + 1, c - i - 1), ctx));
                    Done(ctx, 0, 0, false);
                    return;
                }
            case "TRIGGER": CreateTrigger(t, ctx); return;
            case "INDEX":
                {
                    bool unique = t.Take(i).Any(x => x.Is("UNIQUE"));
                    i++;
                    var name = t[i++].V;
                    i++; // ON
                    var table = Sql.LastName(t, ref i);
                    int c = Sql.Close(t, i);
                    var cols = t.GetRange(i, c - i + 1);
                    var where = t.FindIndex(c, x => x.Is("WHERE"));
                    // Only the key columns and the WHERE filter reach SQLite; INCLUDE columns,
                    // WITH options and an ON filegroup are dropped, whereas SQL Server applies
                    // them.
                    var sql = $"CREATE {(unique ? "UNIQUE " : "")}INDEX \"{name}\" ON \"{table}\" {Sql.Render(cols)}";
                    if (where > 0)
                    {
                        var w = t.Skip(where).TakeWhile(x => !x.IsAny("WITH", "ON", "INCLUDE")).ToList();
                        sql += " " + Sql.Render(Rw(w, ctx));
                    }
                    RawExec(sql);
                    Done(ctx, 0, 0, false);
                    return;
                }
            case "SCHEMA": case "LOGIN": case "USER": case "STATISTICS": return;
        }
        throw new SqlErr(102, $"The SQL Server stand-in does not handle CREATE {what}.", 15);
    }

    /// <summary>CREATE TABLE column list in SQLite form, keeping the declared T-SQL types.</summary>
    string TableSql(string name, List<Tok> defs, Ctx ctx)
    {
        var cols = new List<string>();
        var cons = new List<string>();
        string identity = null;
        bool identityPk = false;
        foreach (var d in Sql.SplitCommas(defs))
        {
            if (d[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX"))
            {
                // An inline INDEX clause in CREATE TABLE is skipped and no index is made, whereas
                // SQL Server creates it with the table.
                if (d[0].Is("INDEX")) continue;
                var c = d.Where(x => !x.IsAny("CLUSTERED", "NONCLUSTERED", "ASC")).ToList();
                int w = c.FindIndex(x => x.Is("WITH") || (x.Is("ON") && c.IndexOf(x) > 0 && c[c.IndexOf(x) - 1].K == K.RP && !c[c.IndexOf(x) + 1].IsAny("DELETE", "UPDATE")));
                if (w > 0) c = c.Take(w).ToList();
                int pk = c.FindIndex(x => x.Is("PRIMARY"));
                if (pk >= 0 && identity != null)
                {
                    var keyCols = Sql.SplitCommas(c.GetRange(pk + 3, Sql.Close(c, pk + 2) - pk - 3));
                    if (keyCols.Count == 1 && keyCols[0][0].V.Equals(identity, StringComparison.OrdinalIgnoreCase)) { identityPk = true; continue; }
                }
                cons.Add(Sql.Render(Rw(c, ctx)));
                continue;
            }
            var col = new List<string> { $"\"{d[0].V}\"" };
            int j = 1;
            string type = j < d.Count ? d[j++].V : "";
            if (j < d.Count && d[j].K == K.LP)
            {
                int c = Sql.Close(d, j);
                type += "(" + string.Join(",", d.GetRange(j + 1, c - j - 1).Where(x => x.K != K.Comma).Select(x => x.V.Equals("max", StringComparison.OrdinalIgnoreCase) ? "-1" : x.V)) + ")";
                j = c + 1;
            }
            var rest = new List<Tok>();
            bool isIdentity = false;
            for (; j < d.Count; j++)
            {
                var x = d[j];
                // IDENTITY's seed and increment are skipped and the type becomes INTEGER, so
                // numbering follows SQLite AUTOINCREMENT rather than the seed and step SQL Server
                // would use.
                if (x.Is("IDENTITY")) { isIdentity = true; if (j + 1 < d.Count && d[j + 1].K == K.LP) j = Sql.Close(d, j + 1); continue; }
                if (x.Is("NOT") && j + 2 < d.Count && d[j + 1].Is("FOR") && d[j + 2].Is("REPLICATION")) { j += 2; continue; }
                if (x.IsAny("CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE")) continue;
                // The declared collation is dropped and string columns get NOCASE below, so
                // comparisons are case-insensitive even where SQL Server would use a
                // case-sensitive collation.
                if (x.Is("COLLATE")) { j++; continue; }
                rest.Add(x);
            }
            if (isIdentity)
            {
                identity = d[0].V;
                type = "INTEGER";
                if (rest.Any(x => x.Is("PRIMARY"))) { identityPk = true; rest = rest.Where(x => !x.IsAny("PRIMARY", "KEY")).ToList(); }
            }
            col.Add(type);
            if (Sql.IsStringType(Regex.Replace(type, @"\(.*", ""))) col.Add("COLLATE NOCASE");
            if (rest.Count > 0) col.Add(Sql.Render(Rw(rest, ctx)));
            cols.Add(string.Join(" ", col));
        }
        if (identity != null && !identityPk) identityPk = true;
        if (identity != null)
        {
            int k = cols.FindIndex(c => c.StartsWith($"\"{identity}\" INTEGER", StringComparison.Ordinal));
            // An IDENTITY column always becomes the table's primary key here, even where SQL
            // Server would keep it as an ordinary column.
            cols[k] = cols[k].Replace(" INTEGER", " INTEGER PRIMARY KEY AUTOINCREMENT");
        }
        return $"CREATE TABLE {name} ({string.Join(", ", cols.Concat(cons))})";
    }

    void CreateDatabase(List<Tok> t, Ctx ctx)
    {
        var name = Value(t, 2, ctx);
        var files = new List<DbFile>();
        string snapOf = null;
        for (int i = 3; i < t.Count; i++)
        {
            if (t[i].Is("LOG") && i + 1 < t.Count && t[i + 1].Is("ON")) { i++; ParseFileSpecs(t, ref i, files, "LOG", ctx); continue; }
            if (t[i].Is("ON")) { ParseFileSpecs(t, ref i, files, "ROWS", ctx); continue; }
            if (t[i].Is("SNAPSHOT") && i + 2 < t.Count && t[i + 1].Is("OF")) { snapOf = Value(t, i + 2, ctx); i += 2; }
            if (t[i].Is("ATTACH") || t[i].Is("ATTACH_REBUILD_LOG")) throw new SqlErr(102, "The SQL Server stand-in does not handle CREATE DATABASE … FOR ATTACH.", 15);
        }
        lock (Catalog.Gate)
        {
            if (Catalog.Find(name) != null) throw new SqlErr(1801, $"Database '{name}' already exists. Choose a different database name.");
            var info = Catalog.NewDb(name);
            if (snapOf != null)
            {
                var src = Catalog.Find(snapOf) ?? throw NoDb(snapOf);
                // Only the first file's path is checked, and the source is copied whole now,
                // unlike SQL Server, which wants every data file named and keeps a snapshot as a
                // sparse file filled as pages change.
                if (files.Count == 0 || files[0].Path == null) throw new SqlErr(5127, "All files must be specified for database snapshot creation. Missing the file \"" + src.Files[0].Logical + "\".");
                foreach (var f in files)
                    if (!src.Files.Any(s => s.Type == "ROWS" && s.Logical.Equals(f.Logical, StringComparison.OrdinalIgnoreCase)))
                        throw new SqlErr(5014, $"The file '{f.Logical}' does not exist in database '{src.Name}'.");
                var path = files[0].Path;
                if (!DirExists(path)) throw new SqlErr(5133, $"Directory lookup for the file \"{path}\" failed with the operating system error 3(The system cannot find the path specified.).");
                if (File.Exists(path)) throw new SqlErr(5170, $"Cannot create file '{path}' because it already exists. Change the file path or the file name, and retry the operation.");
                CopyDb(src.DataPath, path);
                info.Files = files.Where(f => f.Type == "ROWS").ToList();
                info.Source = src.Id;
            }
            else
            {
                if (files.Count > 0)
                {
                    foreach (var f in files)
                    {
                        if (!DirExists(f.Path)) throw new SqlErr(5133, $"Directory lookup for the file \"{f.Path}\" failed with the operating system error 3(The system cannot find the path specified.).");
                        if (File.Exists(f.Path)) throw new SqlErr(5170, $"Cannot create file '{f.Path}' because it already exists. Change the file path or the file name, and retry the operation.");
                    }
                    if (!files.Any(f => f.Type == "LOG")) files.Add(new DbFile { Logical = name + "_log", Type = "LOG", Path = Path.ChangeExtension(files[0].Path, null) + "_log.ldf" });
                    info.Files = files;
                }
                else foreach (var f in info.Files) if (File.Exists(f.Path)) File.Delete(f.Path);
                using (var c = Open(info.DataPath, false)) { }
                foreach (var f in info.Files.Where(f => f.Type == "LOG")) Touch(f.Path);
            }
            Catalog.Dbs.Add(info);
            Catalog.Save();
        }
        Done(ctx, 0, 0, false);
    }

    void ParseFileSpecs(List<Tok> t, ref int i, List<DbFile> files, string type, Ctx ctx)
    {
        i++;
        while (i < t.Count)
        {
            if (t[i].Is("PRIMARY") || t[i].K == K.Comma) { i++; continue; }
            if (t[i].K != K.LP) { i--; return; }
            int c = Sql.Close(t, i);
            var f = new DbFile { Type = type };
            foreach (var opt in Sql.SplitCommas(t.GetRange(i + 1, c - i - 1)))
            {
                if (opt.Count < 3) continue;
                if (opt[0].Is("NAME")) f.Logical = Value(opt, 2, ctx);
                if (opt[0].Is("FILENAME")) f.Path = Value(opt, 2, ctx);
            }
            files.Add(f);
            i = c + 1;
        }
    }

    // ---------- DROP / ALTER ----------

    void Drop(List<Tok> t, Ctx ctx)
    {
        var what = t[1].Up;
        int i = 2;
        bool ifExists = t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS");
        if (ifExists) i = 4;
        var names = new List<string>();
        string onTable = null;
        while (i < t.Count)
        {
            if (t[i].K == K.Comma) { i++; continue; }
            if (t[i].Is("ON")) { i++; onTable = Sql.LastName(t, ref i); continue; }
            names.Add(t[i].K == K.Var ? Value(t, i, ctx) : null);
            if (names[^1] != null) i++;
            else names[^1] = Sql.LastName(t, ref i);
        }
        foreach (var name in names)
        {
            switch (what)
            {
                case "DATABASE": DropDatabase(name, ifExists); break;
                case "TABLE":
                    // Names starting with # skip the existence check and are dropped with IF
                    // EXISTS, so dropping a missing temporary table succeeds, where SQL Server
                    // reports error 3701.
                    if (ObjectType(name) != "table" && !name.StartsWith('#')) { if (ifExists) break; throw new SqlErr(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.", 11); }
                    RawExec($"DROP TABLE IF EXISTS \"{name}\"");
                    if (ObjectType("__stub_fk") != null) RawQuery("DELETE FROM __stub_fk WHERE tbl = @n COLLATE NOCASE", new() { ["@n"] = name });
                    break;
                case "TRIGGER":
                    if (ObjectType(name) != "trigger") { if (ifExists) break; throw new SqlErr(3701, $"Cannot drop the trigger '{name}', because it does not exist or you do not have permission.", 11); }
                    DropTrigger(name);
                    break;
                case "INDEX":
                    if (ObjectType(name) != "index") { if (ifExists) break; throw new SqlErr(3701, $"Cannot drop the index '{(onTable != null ? onTable + "." : "")}{name}', because it does not exist or you do not have permission.", 11); }
                    RawExec($"DROP INDEX \"{name}\"");
                    break;
                default: throw new SqlErr(102, $"The SQL Server stand-in does not handle DROP {what}.", 15);
            }
        }
        Done(ctx, 0, 0, false);
    }

    void DropDatabase(string name, bool ifExists)
    {
        lock (Catalog.Gate)
        {
            var d = Catalog.Find(name);
            if (d == null) { if (ifExists) return; throw new SqlErr(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.", 11); }
            if (d.Id <= 4) throw new SqlErr(3708, $"Cannot drop the database '{d.Name}' because it is a system database.");
            if (Catalog.Dbs.FirstOrDefault(s => s.Source == d.Id) is { } snap)
                throw new SqlErr(3709, $"Cannot drop the database while the database snapshot \"{snap.Name}\" refers to it. Drop that database first.");
            if (Db?.Id == d.Id || Others(d).Any()) throw new SqlErr(3702, $"Cannot drop database \"{d.Name}\" because it is currently in use.");
            foreach (var f in d.Files) if (File.Exists(f.Path)) File.Delete(f.Path);
            Catalog.Dbs.Remove(d);
            Catalog.Save();
        }
    }

    void Alter(List<Tok> t, Ctx ctx)
    {
        if (t[1].Is("DATABASE")) { AlterDatabase(t, ctx); return; }
        if (!t[1].Is("TABLE")) throw new SqlErr(102, $"The SQL Server stand-in does not handle ALTER {t[1].V}.", 15);
        int i = 2;
        var table = Sql.LastName(t, ref i);
        if (ObjectType(table) != "table") throw new SqlErr(4902, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
        if (t[i].Is("WITH")) i += 2;
        var verb = t[i].Up;
        var rest = t.Skip(i + 1).ToList();
        if (verb == "ADD")
        {
            foreach (var item in Sql.SplitCommas(rest))
            {
                // A FOREIGN KEY only gets a row naming it in __stub_fk and no reference is
                // checked; PRIMARY KEY, UNIQUE, CHECK and DEFAULT constraints added here are
                // dropped. SQL Server enforces all of them.
                if (item[0].IsAny("CONSTRAINT", "FOREIGN", "PRIMARY", "UNIQUE", "CHECK", "DEFAULT"))
                {
                    int fk = item.FindIndex(x => x.Is("FOREIGN"));
                    if (fk >= 0)
                    {
                        var name = item[0].Is("CONSTRAINT") ? item[1].V : $"FK_{table}_{Guid.NewGuid():N}";
                        int r = item.FindIndex(x => x.Is("REFERENCES"));
                        int k = r + 1;
                        var refTable = Sql.LastName(item, ref k);
                        RawExec("CREATE TABLE IF NOT EXISTS __stub_fk (name TEXT COLLATE NOCASE PRIMARY KEY, tbl TEXT COLLATE NOCASE, ref TEXT COLLATE NOCASE)");
                        if (ObjectType(name) != null) throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
                        RawQuery("INSERT INTO __stub_fk VALUES (@n, @t, @r)", new() { ["@n"] = name, ["@t"] = table, ["@r"] = refTable });
                    }
                    continue;
                }
                var def = TableSql("x", item, ctx);
                def = def[(def.IndexOf('(') + 1)..^1];
                if (Regex.IsMatch(def, @"\bNOT NULL\b", RegexOptions.IgnoreCase) && !Regex.IsMatch(def, @"\bDEFAULT\b", RegexOptions.IgnoreCase))
                {
                    if (RawQuery($"SELECT 1 FROM \"{table}\" LIMIT 1", null).Rows.Count > 0)
                        throw new SqlErr(4901, $"ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified. Column cannot be added to non-empty table '{table}' because it does not satisfy these conditions.");
                    // SQLite refuses ADD COLUMN with NOT NULL and no default, so on an empty table
                    // the column is added nullable, whereas in SQL Server it stays NOT NULL.
                    def = Regex.Replace(def, @"\bNOT NULL\b", "", RegexOptions.IgnoreCase);
                }
                RawExec($"ALTER TABLE \"{table}\" ADD COLUMN {def}");
            }
        }
        else if (verb == "DROP")
        {
            // Only DROP COLUMN and dropping recorded foreign keys have an effect; other DROP forms
            // and other verbs, such as ALTER COLUMN, succeed without changing anything, while SQL
            // Server carries them out.
            if (rest.Count > 0 && rest[0].Is("COLUMN"))
                foreach (var c in Sql.SplitCommas(rest.Skip(1).ToList())) RawExec($"ALTER TABLE \"{table}\" DROP COLUMN \"{c.Last().V}\"");
            else if (rest.Count > 0 && rest[0].Is("CONSTRAINT") && ObjectType("__stub_fk") != null)
                foreach (var c in Sql.SplitCommas(rest.Skip(1).ToList())) RawQuery("DELETE FROM __stub_fk WHERE name = @n", new() { ["@n"] = c.Last().V });
        }
        Done(ctx, 0, 0, false);
    }

    void AlterDatabase(List<Tok> t, Ctx ctx)
    {
        var name = t[2].Is("CURRENT") ? Db.Name : Value(t, 2, ctx);
        lock (Catalog.Gate)
        {
            var d = Catalog.Find(name) ?? throw new SqlErr(5011, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.", 14);
            bool rollback = t.Any(x => x.Is("ROLLBACK"));
            // Only user-access modes and READ_COMMITTED_SNAPSHOT are recorded; other ALTER
            // DATABASE options pass without effect, while SQL Server applies them.
            for (int i = 3; i < t.Count; i++)
            {
                var w = t[i].Up;
                if (w is "SINGLE_USER" or "RESTRICTED_USER")
                {
                    if (Others(d).Any() && !rollback) throw new SqlErr(5064, $"Changes to the state or options of database '{d.Name}' cannot be made at this time. The database is in single-user mode, and a user is currently connected to it.");
                    foreach (var s in Others(d)) s.Kill();
                    d.UserAccess = w;
                }
                else if (w == "MULTI_USER") d.UserAccess = w;
                else if (w == "READ_COMMITTED_SNAPSHOT") d.Rcsi = i + 1 < t.Count && t[i + 1].Is("ON");
            }
            Catalog.Save();
        }
        Done(ctx, 0, 0, false);
    }

    // ---------- triggers ----------

    /// <summary>The migrations' AFTER triggers ("update T set c = … from T join inserted on T.Id = inserted.Id") as SQLite row triggers.</summary>
    void CreateTrigger(List<Tok> t, Ctx ctx)
    {
        bool orAlter = t[1].Is("OR");
        int i = t.FindIndex(x => x.Is("TRIGGER")) + 1;
        var name = Sql.LastName(t, ref i);
        i++; // ON
        var table = Sql.LastName(t, ref i);
        bool instead = t[i].Is("INSTEAD");
        var events = new List<string>();
        for (; i < t.Count && !t[i].Is("AS"); i++)
            if (t[i].IsAny("INSERT", "UPDATE", "DELETE")) events.Add(t[i].Up);
        var body = t.Skip(i + 1).ToList();
        if (ObjectType(name) != null)
        {
            if (!orAlter) throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
            DropTrigger(name);
        }
        if (ObjectType(table) != "table") throw new SqlErr(8197, $"The object '{table}' does not exist or is invalid for this operation.");
        var stmts = new List<string>();
        bool ok = !instead;
        foreach (var st in Flatten(Sql.Parse(body)))
        {
            if (st.Kind is "SET" or "EMPTY") continue;
            var s = st.Kind == "UPDATE" ? TriggerUpdate(st.T, table, ctx) : null;
            if (s == null) { ok = false; break; }
            stmts.Add(s);
        }
        // An INSTEAD OF trigger, or a body that cannot be translated, becomes an AFTER trigger
        // that does nothing, so the statement still takes effect; SQL Server would run the body
        // and, for INSTEAD OF, skip the statement.
        if (!ok)
        {
            Console.Error.WriteLine($"stand-in: trigger {name} kept as a no-op (body not translated)");
            stmts = new List<string> { "SELECT 1" };
        }
        // SQLite fires these once per affected row, whereas SQL Server fires a trigger once per
        // statement with all rows in inserted and deleted.
        for (int k = 0; k < events.Count; k++)
            RawExec($"CREATE TRIGGER \"{(k == 0 ? name : name + "$" + k)}\" AFTER {events[k]} ON \"{table}\" FOR EACH ROW BEGIN {string.Join("; ", stmts)}; END");
        Done(ctx, 0, 0, false);
    }

    static IEnumerable<Stmt> Flatten(List<Stmt> l) => l.SelectMany(s => s.Kind == "BLOCK" ? Flatten(s.Body) : new[] { s });

    string TriggerUpdate(List<Tok> t, string table, Ctx ctx)
    {
        int set = t.FindIndex(x => x.Is("SET")), from = t.FindIndex(x => x.Is("FROM"));
        if (set < 0 || from < 0) return null;
        int on = t.FindIndex(from, x => x.Is("ON"));
        if (on < 0) return null;
        var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { [table] = "T" };
        for (int k = from + 1; k < on; k++)
        {
            if (!t[k].IsName || t[k].IsAny("JOIN", "INNER", "AS", "LEFT")) continue;
            var n = t[k].V;
            var role = n.Equals("inserted", StringComparison.OrdinalIgnoreCase) ? "NEW" : n.Equals("deleted", StringComparison.OrdinalIgnoreCase) ? "OLD" : "T";
            aliases[n] = role;
            if (k + 1 < on && t[k + 1].IsName && !t[k + 1].IsAny("JOIN", "INNER", "LEFT")) { aliases[t[k + 1].V] = role; k++; }
            else if (k + 2 < on && t[k + 1].Is("AS")) { aliases[t[k + 2].V] = role; k += 2; }
        }
        int where = t.FindIndex(on, x => x.Is("WHERE"));
        var cond = t.GetRange(on + 1, (where < 0 ? t.Count : where) - on - 1);
        if (where >= 0) { cond.Insert(0, new Tok(K.LP, "(")); cond.Add(new Tok(K.RP, ")")); cond.Add(new Tok(K.Word, "AND")); cond.AddRange(t.Skip(where + 1)); }
        List<Tok> Map(List<Tok> e, bool stripTarget)
        {
            var r = new List<Tok>();
            for (int k = 0; k < e.Count; k++)
            {
                if (e[k].IsName && k + 1 < e.Count && e[k + 1].K == K.Dot && aliases.TryGetValue(e[k].V, out var role))
                {
                    if (role == "T") { if (!stripTarget) { r.Add(new Tok(K.QId, table)); r.Add(e[k + 1]); } }
                    else { r.Add(new Tok(K.Word, role)); r.Add(e[k + 1]); }
                    k++;
                    continue;
                }
                r.Add(e[k]);
            }
            return r;
        }
        var assigns = Map(t.GetRange(set + 1, from - set - 1), true);
        return $"UPDATE \"{table}\" SET {Sql.Render(Rw(assigns, ctx))} WHERE {Sql.Render(Rw(Map(cond, false), ctx))}";
    }

    void DropTrigger(string name)
    {
        foreach (var r in RawQuery("SELECT name FROM sqlite_master WHERE type = 'trigger' AND (name = @n COLLATE NOCASE OR name LIKE @p)",
                     new() { ["@n"] = name, ["@p"] = name + "$%" }).Rows)
            RawExec($"DROP TRIGGER \"{r[0]}\"");
    }

    /// <summary>"table", "trigger", "view", "index", "fk" or null for a name in the current database.</summary>
    public string ObjectType(string name)
    {
        var r = RawQuery("SELECT type FROM sqlite_master WHERE name = @n COLLATE NOCASE AND name NOT LIKE '%$%'", new() { ["@n"] = name });
        if (r.Rows.Count > 0) return (string)r.Rows[0][0];
        if (RawQuery("SELECT 1 FROM sqlite_master WHERE name = '__stub_fk'", null).Rows.Count > 0 &&
            RawQuery("SELECT 1 FROM __stub_fk WHERE name = @n", new() { ["@n"] = name }).Rows.Count > 0) return "fk";
        foreach (var sql in RawQuery("SELECT sql FROM sqlite_master WHERE type = 'table'", null).Rows)
            if (sql[0] is string s && Regex.IsMatch(s, $@"CONSTRAINT\s+""?{Regex.Escape(name)}""?\s+FOREIGN", RegexOptions.IgnoreCase)) return "fk";
        return null;
    }

    // ---------- BACKUP / RESTORE ----------

    static string Disk(List<Tok> t, Func<int, string> value)
    {
        int i = t.FindIndex(x => x.Is("DISK"));
        if (i < 0 || i + 2 >= t.Count) throw new SqlErr(102, "Incorrect syntax: DISK = '…' expected.", 15);
        return value(i + 2);
    }

    void Backup(List<Tok> t, Ctx ctx)
    {
        var name = Value(t, 2, ctx);
        var path = Disk(t, k => Value(t, k, ctx));
        var d = Catalog.Find(name) ?? throw Terminating(NoDb(name), "BACKUP DATABASE");
        // BACKUP LOG reports success without writing to the device, unlike SQL Server, which
        // writes a log backup.
        if (t[1].Is("LOG")) { Done(ctx, 0, 0, false); return; }
        if (!DirExists(path))
            throw Terminating(new SqlErr(3201, $"Cannot open backup device '{path}'. Operating system error 3(The system cannot find the path specified.)."), "BACKUP DATABASE");
        var tmp = Path.Combine(Catalog.Folder, $".backup-{Guid.NewGuid():N}.tmp");
        try
        {
            CopyDb(d.DataPath, tmp);
            using var fs = new FileStream(path, FileMode.Create);
            using var zip = new ZipArchive(fs, ZipArchiveMode.Create);
            var m = new BackupManifest { Database = d.Name, Created = DateTime.Now, Files = d.Files };
            using (var w = new StreamWriter(zip.CreateEntry("stand-in-backup.json").Open())) w.Write(JsonSerializer.Serialize(m));
            zip.CreateEntryFromFile(tmp, "data.sqlite");
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            throw Terminating(new SqlErr(3201, $"Cannot open backup device '{path}'. Operating system error 5(Access is denied.). {e.Message}"), "BACKUP DATABASE");
        }
        finally { if (File.Exists(tmp)) File.Delete(tmp); }
        // The page count is the zip size in 8 KB pages, and the time and rate are fixed text,
        // where SQL Server reports measured figures.
        long pages = Math.Max(1, new FileInfo(path).Length / 8192);
        Info(ctx, $"Processed {pages} pages for database '{d.Name}', file '{d.Files[0].Logical}' on file 1.");
        Info(ctx, $"BACKUP DATABASE successfully processed {pages} pages in 0.010 seconds (1.000 MB/sec).");
        Done(ctx, 0, 0, false);
    }

    static BackupManifest ReadManifest(string path, string what)
    {
        if (!File.Exists(path))
            throw Terminating(new SqlErr(3201, DirExists(path)
                ? $"Cannot open backup device '{path}'. Operating system error 2(The system cannot find the file specified.)."
                : $"Cannot open backup device '{path}'. Operating system error 3(The system cannot find the path specified.)."), what);
        try
        {
            using var zip = ZipFile.OpenRead(path);
            using var r = new StreamReader(zip.GetEntry("stand-in-backup.json")!.Open());
            return JsonSerializer.Deserialize<BackupManifest>(r.ReadToEnd());
        }
        catch (Exception)
        {
            throw Terminating(new SqlErr(3241, $"The media family on device '{path}' is incorrectly formed. SQL Server cannot process this media family."), what);
        }
    }

    void Restore(List<Tok> t, Ctx ctx)
    {
        string V(int k) => Value(t, k, ctx);
        if (t[1].Is("FILELISTONLY"))
        {
            var path = Disk(t, V);
            Emit(ctx, FileList(ReadManifest(path, "RESTORE FILELIST"), path));
            Done(ctx, 0xC1, 0, false);
            return;
        }
        var name = V(2);
        var opts = new List<List<Tok>>();
        int with = t.FindIndex(x => x.Is("WITH"));
        if (with >= 0) opts = Sql.SplitCommas(t.Skip(with + 1).ToList());
        bool Has(string o) => opts.Any(x => x.Count > 0 && x[0].Is(o));
        // STANDBY is handled like NORECOVERY and leaves the database RESTORING, while SQL Server
        // leaves a standby database readable.
        bool norecovery = Has("NORECOVERY") || Has("STANDBY");
        int from = t.FindIndex(x => x.Is("FROM"));
        lock (Catalog.Gate)
        {
            var d = Catalog.Find(name);
            // RESTORE LOG and RESTORE without FROM read no backup and only bring a RESTORING
            // database online, whereas SQL Server applies the log backup from the device.
            if (from < 0 || t[1].Is("LOG"))
            {
                if (d == null) throw Terminating(NoDb(name), "RESTORE DATABASE");
                if (!norecovery && d.State == "RESTORING") { d.State = "ONLINE"; Catalog.Save(); }
                Done(ctx, 0, 0, false);
                return;
            }
            if (t[from + 1].Is("DATABASE_SNAPSHOT"))
            {
                var snapName = V(from + 3);
                if (d == null) throw Terminating(NoDb(name), "RESTORE DATABASE");
                var snap = Catalog.Find(snapName) ?? throw Terminating(NoDb(snapName), "RESTORE DATABASE");
                if (snap.Source != d.Id || Catalog.Dbs.Any(x => x.Source == d.Id && x.Id != snap.Id))
                    throw Terminating(new SqlErr(3137, "Database cannot be reverted. Either the primary or the snapshot names are improperly specified, all other snapshots have not been dropped, or there are missing files."), "RESTORE DATABASE");
                Exclusive(d, "RESTORE DATABASE");
                CopyDb(snap.DataPath, d.DataPath);
                d.State = "ONLINE";
                d.UserAccess = "MULTI_USER";
                Catalog.Save();
                Done(ctx, 0, 0, false);
                return;
            }
            var path = Disk(t, V);
            var m = ReadManifest(path, "RESTORE DATABASE");
            bool replace = Has("REPLACE");
            if (d != null)
            {
                if (d.Source != null) throw Terminating(new SqlErr(3102, $"RESTORE cannot operate on database '{d.Name}' because it is a database snapshot."), "RESTORE DATABASE");
                if (!replace && d.State == "ONLINE")
                {
                    if (!m.Database.Equals(d.Name, StringComparison.OrdinalIgnoreCase))
                        throw Terminating(new SqlErr(3154, $"The backup set holds a backup of a database other than the existing '{d.Name}' database."), "RESTORE DATABASE");
                    throw Terminating(new SqlErr(3159, $"The tail of the log for the database \"{d.Name}\" has not been backed up. Use BACKUP LOG WITH NORECOVERY to backup the log if it contains work you do not want to lose. Use the WITH REPLACE or WITH STOPAT clause of the RESTORE statement to just overwrite the contents of the log."), "RESTORE DATABASE");
                }
                Exclusive(d, "RESTORE DATABASE");
            }
            var moves = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var o in opts.Where(o => o.Count >= 4 && o[0].Is("MOVE")))
            {
                var logical = Value(o, 1, ctx);
                int to = o.FindIndex(x => x.Is("TO"));
                if (logical == null || !m.Files.Any(f => f.Logical.Equals(logical, StringComparison.OrdinalIgnoreCase)))
                    throw Terminating(new SqlErr(3234, $"Logical file '{logical}' is not part of database '{name}'. Use RESTORE FILELISTONLY to list the logical file names."), "RESTORE DATABASE");
                moves[logical] = Value(o, to + 1, ctx);
            }
            var files = m.Files.Select(f => new DbFile
            {
                Logical = f.Logical, Type = f.Type,
                Path = moves.TryGetValue(f.Logical, out var p) ? p : d?.Files.FirstOrDefault(x => x.Logical.Equals(f.Logical, StringComparison.OrdinalIgnoreCase))?.Path ?? f.Path
            }).ToList();
            foreach (var f in files)
            {
                if (!DirExists(f.Path))
                    throw Terminating(new SqlErr(5133, $"Directory lookup for the file \"{f.Path}\" failed with the operating system error 3(The system cannot find the path specified.)."), "RESTORE DATABASE");
                var user = Catalog.Dbs.FirstOrDefault(x => x != d && x.Files.Any(g => Path.GetFullPath(g.Path) == Path.GetFullPath(f.Path)));
                if (user != null)
                    throw Terminating(new SqlErr(1834, $"The file '{f.Path}' cannot be overwritten.  It is being used by database '{user.Name}'."), "RESTORE DATABASE");
            }
            var data = files.First(f => f.Type == "ROWS").Path;
            var tmp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(data))!, $".standin-{Guid.NewGuid():N}.tmp");
            using (var zip = ZipFile.OpenRead(path)) zip.GetEntry("data.sqlite")!.ExtractToFile(tmp, true);
            File.Move(tmp, data, true);
            // Only the data file comes from the backup; a log file is just created empty when
            // missing, where SQL Server restores the log's contents too.
            foreach (var f in files.Where(f => f.Type == "LOG")) Touch(f.Path);
            if (d != null)
                foreach (var old in d.Files.Where(o => !files.Any(f => Path.GetFullPath(f.Path) == Path.GetFullPath(o.Path))))
                    if (File.Exists(old.Path)) File.Delete(old.Path);
            if (d == null) { d = Catalog.NewDb(name); Catalog.Dbs.Add(d); }
            d.Files = files;
            d.State = norecovery ? "RESTORING" : "ONLINE";
            d.UserAccess = "MULTI_USER";
            Catalog.Save();
            long pages = Math.Max(1, new FileInfo(data).Length / 8192);
            Info(ctx, $"Processed {pages} pages for database '{d.Name}', file '{files[0].Logical}' on file 1.");
            Info(ctx, $"RESTORE DATABASE successfully processed {pages} pages in 0.010 seconds (1.000 MB/sec).");
        }
        Done(ctx, 0, 0, false);
    }

    static ResultSet FileList(BackupManifest m, string path)
    {
        var rs = new ResultSet();
        void C(string n, T t, byte prec = 38) => rs.Cols.Add(new Col(n, t) { Prec = prec });
        C("LogicalName", T.NVar); C("PhysicalName", T.NVar); C("Type", T.NVar); C("FileGroupName", T.NVar);
        C("Size", T.Dec, 20); C("MaxSize", T.Dec, 20); C("FileId", T.I8); C("CreateLSN", T.Dec, 25); C("DropLSN", T.Dec, 25);
        C("UniqueId", T.Guid); C("ReadOnlyLSN", T.Dec, 25); C("ReadWriteLSN", T.Dec, 25); C("BackupSizeInBytes", T.I8);
        C("SourceBlockSize", T.I4); C("FileGroupId", T.I4); C("LogGroupGUID", T.Guid); C("DifferentialBaseLSN", T.Dec, 25);
        C("DifferentialBaseGUID", T.Guid); C("IsReadOnly", T.Bit); C("IsPresent", T.Bit); C("TDEThumbprint", T.Bin); C("SnapshotUrl", T.NVar);
        long size = new FileInfo(path).Length;
        long id = 1;
        foreach (var f in m.Files)
        {
            bool data = f.Type == "ROWS";
            // Each row reports the backup file's size, a fixed MaxSize, zero LSNs and a UniqueId
            // hashed from the database and logical names, where SQL Server reports each file's
            // recorded values.
            var uid = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(m.Database + "/" + f.Logical)));
            rs.Rows.Add(new object[]
            {
                f.Logical, f.Path, data ? "D" : "L", data ? "PRIMARY" : null, (decimal)size, 35184372080640m, id++, 0m, 0m, uid,
                0m, 0m, data ? size : 0L, 512L, data ? 1L : 0L, null, 0m, Guid.Empty, 0L, 1L, null, null
            });
        }
        return rs;
    }
}
