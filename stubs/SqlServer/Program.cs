// A stand-in for SQL Server for this project's runs and tests, not a database server: a TDS 7.4 listener on 127.0.0.1 that answers what this project sends, on SQLite files.
// Start: dotnet run --project stubs/SqlServer -- --data <folder> --sa-password <password> <port> [<port>...]
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SqlServerStandIn;

static class Program
{
    public static bool Verbose = Environment.GetEnvironmentVariable("SQLSTUB_VERBOSE") == "1";
    /// <summary>The one login's password: sa logs in with it, anything else is refused.</summary>
    public static string SaPassword;

    static int Main(string[] args)
    {
        string data = null;
        var ports = new List<int>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--sa-password" && i + 1 < args.Length) SaPassword = args[++i];
            else if (int.TryParse(args[i], out var p)) ports.Add(p);
            else { data = null; ports.Clear(); break; }
        }
        if (data == null || SaPassword == null || ports.Count == 0)
        {
            Console.Error.WriteLine("usage: SqlServer --data <folder> --sa-password <password> <port> [<port>...]");
            return 2;
        }
        SQLitePCL.Batteries_V2.Init();
        Catalog.Load(data);
        foreach (var port in ports)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            Console.WriteLine($"listening on port {port}");
        }
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static void Accept(TcpListener listener)
    {
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            var session = new Session(client);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }

    public static void Log(string msg)
    {
        if (Verbose) Console.Error.WriteLine(msg);
    }
}

/// <summary>One file of a database: logical name, ROWS or LOG, physical path (used exactly as given).</summary>
public sealed class DbFile
{
    public string Logical { get; set; }
    public string Type { get; set; }
    public string Path { get; set; }
}

public sealed class DbInfo
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string State { get; set; } = "ONLINE";
    public int? Source { get; set; }
    public string UserAccess { get; set; } = "MULTI_USER";
    public bool Rcsi { get; set; }
    public DateTime Created { get; set; } = DateTime.Now;
    public List<DbFile> Files { get; set; } = new();
    [JsonIgnore] public string DataPath => Files.First(f => f.Type == "ROWS").Path;
}

/// <summary>The databases the stand-in knows, kept in catalog.json in the data folder.</summary>
public static class Catalog
{
    public static readonly object Gate = new();
    public static string Folder;
    static string file;
    public static List<DbInfo> Dbs = new();
    static readonly JsonSerializerOptions Opts = new() { WriteIndented = true };

    public static void Load(string folder)
    {
        Directory.CreateDirectory(folder);
        Folder = System.IO.Path.GetFullPath(folder);
        file = System.IO.Path.Combine(Folder, "catalog.json");
        if (File.Exists(file)) Dbs = JsonSerializer.Deserialize<List<DbInfo>>(File.ReadAllText(file), Opts);
        int id = 1;
        foreach (var name in new[] { "master", "tempdb", "model", "msdb" })
        {
            if (Find(name) == null) Dbs.Add(NewDb(name, id));
            id++;
        }
        Save();
    }

    public static DbInfo Find(string name) { lock (Gate) return Dbs.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)); }

    public static DbInfo Find(long id) { lock (Gate) return Dbs.FirstOrDefault(d => d.Id == id); }

    /// <summary>A new entry with its files in the data folder (not added to the list).</summary>
    public static DbInfo NewDb(string name, int id = 0)
    {
        if (id == 0) id = Math.Max(4, Dbs.Count == 0 ? 0 : Dbs.Max(d => d.Id)) + 1;
        return new DbInfo
        {
            Id = id, Name = name,
            Files =
            {
                new DbFile { Logical = name, Type = "ROWS", Path = System.IO.Path.Combine(Folder, name + ".mdf") },
                new DbFile { Logical = name + "_log", Type = "LOG", Path = System.IO.Path.Combine(Folder, name + "_log.ldf") },
            }
        };
    }

    public static void Save()
    {
        var tmp = file + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(Dbs, Opts));
        File.Move(tmp, file, true);
    }
}
