// Stand-in: plain stand-in for the company intranet that the BrimeRix CLI logs into.
// HTTP on 127.0.0.1: POST /api/login, GET /api/brimerix/dados-acesso, GET /api/fichapa/{numero}/script.
// Data files: usuarios.json (users: usuario, senha, oid, nome) and scripts/<numero>.sql (served as is).
// On a valid login the user goes into the catalog's Usuario table (Oid, Nome), as the intranet's users stand there.
// Usage: dotnet run --project stubs/Intranet -- [--port 5080] [--usuarios file] [--scripts folder]
//        [--db-host 127.0.0.1] [--db-name BrimeRix] [--db-user sa] [--db-password pw]
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

var opts = new Dictionary<string, string>
{
    ["--port"] = "5080",
    ["--usuarios"] = "stubs/Intranet/usuarios.json",
    ["--scripts"] = "stubs/Intranet/scripts",
    ["--db-host"] = "127.0.0.1",
    ["--db-name"] = "BrimeRix",
    ["--db-user"] = "sa",
    ["--db-password"] = "",
};
for (int i = 0; i + 1 < args.Length; i += 2)
    opts[args[i]] = args[i + 1];

var port = int.Parse(opts["--port"]);
var usuarios = JsonSerializer.Deserialize<List<Usuario>>(File.ReadAllText(opts["--usuarios"]));
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var tokens = new ConcurrentDictionary<string, Usuario>();

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"listening on port {port}");

while (true)
{
    var ctx = listener.GetContext();
    try { Handle(ctx); }
    catch (Exception ex)
    {
        Console.WriteLine(ex);
        try { Send(ctx, 500, new { mensagem = ex.Message }); } catch { }
    }
}

void Handle(HttpListenerContext ctx)
{
    var req = ctx.Request;
    var path = req.Url.AbsolutePath.TrimEnd('/');
    Console.WriteLine($"{req.HttpMethod} {path}");

    if (req.HttpMethod == "POST" && path == "/api/login")
    {
        var body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        var login = JsonSerializer.Deserialize<LoginRequest>(body);
        var u = usuarios.FirstOrDefault(x => x.usuario == login?.usuario && x.senha == login?.senha);
        if (u == null)
        {
            Send(ctx, 401, new { mensagem = "Usuário ou senha inválidos" });
            return;
        }
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        tokens[token] = u;
        GuardarNoCatalogo(u);
        Send(ctx, 200, new { token, u.oid });
        return;
    }

    var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    bool dadosAcesso = req.HttpMethod == "GET" && path == "/api/brimerix/dados-acesso";
    bool script = req.HttpMethod == "GET" && parts.Length == 4 && parts[0] == "api" && parts[1] == "fichapa" && parts[3] == "script";
    if (!dadosAcesso && !script)
    {
        Send(ctx, 404, new { mensagem = "Não encontrado" });
        return;
    }

    var auth = req.Headers["Authorization"] ?? "";
    var tk = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : "";
    if (!tokens.ContainsKey(tk))
    {
        Send(ctx, 401, new { mensagem = "Token inválido" });
        return;
    }

    if (dadosAcesso)
    {
        Send(ctx, 200, new { host = opts["--db-host"], usuario = opts["--db-user"], senha = opts["--db-password"] });
        return;
    }

    var numero = parts[2];
    var file = Path.Combine(opts["--scripts"], numero + ".sql");
    if (!int.TryParse(numero, out _) || !File.Exists(file))
    {
        Send(ctx, 404, new { mensagem = $"Ficha/PA {numero} não encontrada" });
        return;
    }
    SendText(ctx, 200, File.ReadAllText(file), "text/plain; charset=utf-8");
}

void GuardarNoCatalogo(Usuario u)
{
    var conexao = new SqlConnectionStringBuilder
    {
        DataSource = opts["--db-host"], InitialCatalog = opts["--db-name"],
        UserID = opts["--db-user"], Password = opts["--db-password"],
    };
    try
    {
        using var connection = new SqlConnection(conexao.ConnectionString);
        connection.Open();
        using var command = new SqlCommand(
            "if exists (select 1 from Usuario where Oid = @oid) update Usuario set Nome = @nome where Oid = @oid " +
            "else insert into Usuario (Oid, Nome) values (@oid, @nome)", connection);
        command.Parameters.AddWithValue("@oid", u.oid);
        command.Parameters.AddWithValue("@nome", u.nome);
        command.ExecuteNonQuery();
    }
    catch (SqlException ex)
    {
        Console.WriteLine($"{u.usuario} not written to the catalog's Usuario table ({opts["--db-name"]}): {ex.Message}");
    }
}

void Send(HttpListenerContext ctx, int status, object body) =>
    SendText(ctx, status, JsonSerializer.Serialize(body, json), "application/json; charset=utf-8");

void SendText(HttpListenerContext ctx, int status, string text, string contentType)
{
    var bytes = Encoding.UTF8.GetBytes(text);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = contentType;
    ctx.Response.ContentLength64 = bytes.Length;
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}

record Usuario(string usuario, string senha, int oid, string nome);
record LoginRequest(string usuario, string senha);
