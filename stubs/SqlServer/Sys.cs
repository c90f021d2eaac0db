// System views (sys.*, INFORMATION_SCHEMA.*) as in-memory tables filled before each statement that reads them, and T-SQL functions.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class SysViews
{
    const string N = "nvarchar(128) COLLATE NOCASE";

    static readonly (string name, string cols)[] Tables =
    {
        ("sys.databases", $"name {N}, database_id int, source_database_id int, state int, state_desc {N}, user_access int, user_access_desc {N}, is_read_committed_snapshot_on bit, is_read_only bit, create_date datetime, compatibility_level int, collation_name {N}, recovery_model_desc {N}, owner_sid varbinary(85)"),
        ("sys.master_files", $"database_id int, file_id int, name {N}, type int, type_desc {N}, physical_name nvarchar(260), state_desc {N}, size int"),
        ("sys.dm_exec_sessions", $"session_id int, database_id int, login_name {N}, host_name {N}, program_name {N}, status {N}, is_user_process bit, login_time datetime"),
        ("sys.objects", $"name {N}, object_id int, schema_id int, parent_object_id int, type {N}, type_desc {N}, is_ms_shipped bit, create_date datetime"),
        ("sys.tables", $"name {N}, object_id int, schema_id int, type {N}, type_desc {N}, is_ms_shipped bit, create_date datetime"),
        ("sys.triggers", $"name {N}, object_id int, parent_id int, parent_class int, type {N}, type_desc {N}, is_disabled bit, is_instead_of_trigger bit, is_ms_shipped bit"),
        ("sys.foreign_keys", $"name {N}, object_id int, parent_object_id int, referenced_object_id int, schema_id int, type {N}, type_desc {N}, is_disabled bit"),
        ("sys.columns", $"object_id int, name {N}, column_id int, max_length int, is_nullable bit, is_identity bit, system_type_id int"),
        ("sys.indexes", $"object_id int, name {N}, index_id int, type int, type_desc {N}, is_primary_key bit, is_unique bit, is_unique_constraint bit"),
        ("sys.index_columns", "object_id int, index_id int, index_column_id int, column_id int, key_ordinal int, is_included_column bit"),
        ("sys.schemas", $"name {N}, schema_id int, principal_id int"),
        ("sys.extended_properties", $"class int, major_id int, minor_id int, name {N}, value nvarchar(-1)"),
        ("INFORMATION_SCHEMA.TABLES", $"TABLE_CATALOG {N}, TABLE_SCHEMA {N}, TABLE_NAME {N}, TABLE_TYPE {N}"),
        ("INFORMATION_SCHEMA.COLUMNS", $"TABLE_CATALOG {N}, TABLE_SCHEMA {N}, TABLE_NAME {N}, COLUMN_NAME {N}, ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE {N}, CHARACTER_MAXIMUM_LENGTH int, NUMERIC_PRECISION int, NUMERIC_SCALE int"),
    };

    public static IEnumerable<string> Ddl => Tables.Select(t => $"CREATE TABLE {t.name} ({t.cols})");

    static readonly Regex Mentions = new(@"\b(sys|information_schema)""?\s*\.", RegexOptions.IgnoreCase);

    /// <summary>Stable object ids from names, so OBJECT_ID and the sys views agree.</summary>
    public static long Id(string name)
    {
        uint h = 2166136261;
        foreach (var ch in name.ToLowerInvariant()) { h ^= ch; h *= 16777619; }
        return (h & 0x3FFFFFFF) + 1000;
    }

    public static void Refresh(Session s, string sql)
    {
        if (!Mentions.IsMatch(sql)) return;
        var rows = new Dictionary<string, List<object[]>>();
        void Add(string t, params object[] r) { if (!rows.TryGetValue(t, out var l)) rows[t] = l = new(); l.Add(r); }
        List<DbInfo> dbs;
        lock (Catalog.Gate) dbs = Catalog.Dbs.ToList();
        foreach (var d in dbs)
        {
            // Compatibility level, collation, recovery model and owner_sid are the same fixed
            // values for every database here, whereas SQL Server reports each database's own
            // settings.
            Add("sys.databases", d.Name, (long)d.Id, d.Source, d.State == "ONLINE" ? 0L : 1L, d.State, d.UserAccess == "MULTI_USER" ? 0L : 1L, d.UserAccess,
                d.Rcsi ? 1L : 0L, d.Source != null ? 1L : 0L, Conv.DateText(d.Created, false), 160L, "SQL_Latin1_General_CP1_CI_AS", "FULL", null);
            int fid = 1;
            foreach (var f in d.Files)
                Add("sys.master_files", (long)d.Id, (long)fid++, f.Logical, f.Type == "ROWS" ? 0L : 1L, f.Type, f.Path, d.State, 1024L);
        }
        foreach (var x in Session.Snapshot())
        {
            Add("sys.dm_exec_sessions", (long)x.Spid, (long)(x.Db?.Id ?? 1), x.User, x.Host, x.App, x == s ? "running" : "sleeping", 1L, Conv.DateText(x.LoginTime, false));
        }
        Add("sys.schemas", "dbo", 1L, 1L);
        Add("sys.schemas", "sys", 4L, 4L);
        Add("sys.schemas", "INFORMATION_SCHEMA", 3L, 3L);
        var objs = s.RawQuery("SELECT type, name, tbl_name, sql FROM sqlite_master WHERE type IN ('table', 'trigger') AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_stub%' ESCAPE '\\' AND name NOT LIKE '%$%'", null).Rows;
        // Every object gets the time of this refresh as its create_date, while SQL Server keeps
        // the time each object was created.
        var now = Conv.DateText(DateTime.Now, false);
        foreach (var o in objs)
        {
            string type = (string)o[0], name = (string)o[1], tbl = (string)o[2];
            long id = Id(name);
            if (type == "table")
            {
                Add("sys.objects", name, id, 1L, 0L, "U", "USER_TABLE", 0L, now);
                Add("sys.tables", name, id, 1L, "U", "USER_TABLE", 0L, now);
                Add("INFORMATION_SCHEMA.TABLES", s.Db.Name, "dbo", name, "BASE TABLE");
                foreach (var c in s.RawQuery($"SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info('{name.Replace("'", "''")}')", null).Rows)
                {
                    var decl = ((string)c[2] ?? "").ToLowerInvariant();
                    var m = Regex.Match(decl, @"^(\w+)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+))?\))?");
                    var dt = m.Groups[1].Value == "integer" ? "int" : m.Groups[1].Value;
                    long? len = m.Groups[2].Success && Sql.IsStringType(dt) ? long.Parse(m.Groups[2].Value) : null;
                    bool ident = decl == "integer" && (long)c[5] > 0;
                    Add("INFORMATION_SCHEMA.COLUMNS", s.Db.Name, "dbo", name, c[1], (long)c[0] + 1, c[4], (long)c[3] != 0 || ident ? "NO" : "YES", dt, len,
                        m.Groups[2].Success && !Sql.IsStringType(dt) ? long.Parse(m.Groups[2].Value) : null, m.Groups[3].Success ? long.Parse(m.Groups[3].Value) : null);
                    // system_type_id is 56 for every column whatever its declared type, and
                    // max_length falls back to 4, whereas SQL Server reports each column's own
                    // type id and byte length.
                    Add("sys.columns", id, c[1], (long)c[0] + 1, len ?? 4L, (long)c[3] != 0 ? 0L : 1L, ident ? 1L : 0L, 56L);
                }
                foreach (Match fk in Regex.Matches((string)o[3] ?? "", @"CONSTRAINT\s+""?([^""\s]+)""?\s+FOREIGN\s+KEY\s*\([^)]*\)\s*REFERENCES\s+""?([^""\s(]+)", RegexOptions.IgnoreCase))
                    AddFk(fk.Groups[1].Value, name, fk.Groups[2].Value);
            }
            else
            {
                Add("sys.objects", name, id, 1L, Id(tbl), "TR", "SQL_TRIGGER", 0L, now);
                Add("sys.triggers", name, id, Id(tbl), 1L, "TR", "SQL_TRIGGER", 0L, 0L, 0L);
            }
        }
        if (s.ObjectType("__stub_fk") != null)
            foreach (var fk in s.RawQuery("SELECT name, tbl, ref FROM __stub_fk", null).Rows) AddFk((string)fk[0], (string)fk[1], (string)fk[2]);
        void AddFk(string name, string tbl, string reft)
        {
            Add("sys.foreign_keys", name, Id(name), Id(tbl), Id(reft), 1L, "F", "FOREIGN_KEY_CONSTRAINT", 0L);
            Add("sys.objects", name, Id(name), 1L, Id(tbl), "F", "FOREIGN_KEY_CONSTRAINT", 0L, now);
        }
        foreach (var (table, _) in Tables)
        {
            s.RawExec($"DELETE FROM {table}");
            if (!rows.TryGetValue(table, out var list)) continue;
            foreach (var r in list)
            {
                var vars = new Dictionary<string, object>();
                for (int i = 0; i < r.Length; i++) vars["@c" + i] = r[i];
                s.RawQuery($"INSERT INTO {table} VALUES ({string.Join(", ", vars.Keys)})", vars);
            }
        }
    }
}

public static class Functions
{
    static object A(object[] a, int i) => i < a.Length && a[i] is not DBNull ? a[i] : null;
    static string S(object[] a, int i) => A(a, i) is { } v ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;

    public static void Register(SqliteConnection c, Session s)
    {
        void F(string name, Func<object[], object> f) => c.CreateFunction(name, (object[] a) => f(a) ?? DBNull.Value, false);
        F("getdate", _ => Conv.DateText(DateTime.Now, false));
        F("sysdatetime", _ => Conv.DateText(DateTime.Now, true));
        F("getutcdate", _ => Conv.DateText(DateTime.UtcNow, false));
        F("sysutcdatetime", _ => Conv.DateText(DateTime.UtcNow, true));
        F("db_id", a => (a.Length == 0 ? s.Db : Catalog.Find(S(a, 0) ?? ""))?.Id is int id ? (long)id : null);
        F("db_name", a => a.Length == 0 || A(a, 0) == null ? s.Db.Name : Catalog.Find(Convert.ToInt64(A(a, 0)))?.Name);
        F("object_id", a =>
        {
            var n = S(a, 0);
            if (n == null) return null;
            var parts = Sql.Lex(n).Where(x => x.IsName).Select(x => x.V).ToList();
            if (parts.Count == 0) return null;
            var name = parts[^1];
            // A three-part name that names another database gives null here, whereas SQL Server
            // resolves such a name in that database.
            if (parts.Count >= 3 && !parts[0].Equals(s.Db.Name, StringComparison.OrdinalIgnoreCase) && !name.StartsWith('#')) return null;
            return s.ObjectType(name) is "table" or "view" or "trigger" or "fk" ? SysViews.Id(name) : null;
        });
        F("scope_identity", _ => s.Identity);
        F("rowcount_", _ => s.RowCount);
        F("spid_", _ => (long)s.Spid);
        F("version_", _ => Session.Version);
        F("trancount_", _ => (long)s.TranCount);
        F("servername_", _ => Session.ServerName);
        F("error_", _ => 0L);
        F("serverproperty", a => (S(a, 0) ?? "").ToLowerInvariant() switch
        {
            "engineedition" => 3L, "productversion" => "16.0.1000.6", "productmajorversion" => "16", "edition" => "Developer Edition (64-bit)",
            "servername" or "machinename" => Session.ServerName, "productlevel" => "RTM", "collation" => "SQL_Latin1_General_CP1_CI_AS",
            "ishadrenabled" or "isclustered" or "isfulltextinstalled" => 0L, _ => null
        });
        F("charindex", a =>
        {
            string n = S(a, 0), h = S(a, 1);
            if (n == null || h == null) return null;
            int start = A(a, 2) is { } st ? Math.Max(0, (int)Convert.ToInt64(st) - 1) : 0;
            return start > h.Length ? 0L : (long)(h.IndexOf(n, start, StringComparison.OrdinalIgnoreCase) + 1);
        });
        F("len_", a => S(a, 0) is { } v ? (long)v.TrimEnd(' ').Length : null);
        // Any value that is neither text nor bytes counts as 8 bytes, whereas SQL Server's
        // DATALENGTH gives each type's own size, such as 4 for int.
        F("datalength", a => A(a, 0) switch { null => null, byte[] b => (long)b.Length, string v => (long)v.Length * 2, _ => 8L });
        F("left_", a => S(a, 0) is { } v && A(a, 1) is { } n ? v[..Math.Min(v.Length, (int)Convert.ToInt64(n))] : null);
        F("right_", a => S(a, 0) is { } v && A(a, 1) is { } n ? v[^Math.Min(v.Length, (int)Convert.ToInt64(n))..] : null);
        F("newid", _ => Guid.NewGuid().ToString().ToUpperInvariant());
        F("concat", a => string.Concat(a.Select((_, i) => S(a, i) ?? "")));
        foreach (var n in new[] { "suser_sname", "suser_name", "system_user" }) F(n, _ => s.User);
        // Both ignore their arguments and return dbo, unlike SQL Server's USER_NAME and
        // SCHEMA_NAME, which look up the id that is passed.
        F("user_name", _ => "dbo");
        F("schema_name", _ => "dbo");
        F("host_name", _ => s.Host);
        F("app_name", _ => s.App);
    }
}
