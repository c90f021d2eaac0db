using System.Data.SqlClient;
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// What the BrimeRix CLI tests share: the stand-ins (started with `bash stubs/start.sh` and
/// `source stubs/env.sh` before `dotnet test`), the repository root as working directory (the SQL
/// Server stand-in opens the c:\... paths relative to it), a temporary ApplicationData with a
/// saved login and local connection, and names unique to this run.
/// </summary>
public static class Ambiente
{
    public const string Host = "127.0.0.1";
    public const string Usuario = "sa";
    public const string Senha = "BrimeRix#1";
    public const int OidAna = 228638497;

    public static readonly string Sufixo = Guid.NewGuid().ToString("N").Substring(0, 6);
    private static int contador;
    private static readonly object trava = new();
    private static bool pronto;

    /// <summary>
    /// Once per run: working directory, user files in a temporary folder, login (ana) and local connection.
    /// </summary>
    public static void Preparar()
    {
        lock (trava)
        {
            if (pronto) return;

            var pasta = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(pasta.FullName, "BackEnd.slnx"))) pasta = pasta.Parent;
            Directory.SetCurrentDirectory(pasta.FullName);

            UsarPastaDeUsuarioNova();

            Assert.Equal(0, Executar("configurarConexaoLocal", "-usuario", Usuario, "-host", Host, "-senha", Senha).Codigo);
            Assert.Equal(0, Executar("loginIntranet", "-usuario", "ana", "-senha", "ana123", "-drive", "c").Codigo);
            pronto = true;
        }
    }

    /// <summary>
    /// ApplicationData (XDG_CONFIG_HOME on Linux) in a new empty temporary folder; returns it.
    /// </summary>
    public static string UsarPastaDeUsuarioNova()
    {
        var pasta = Path.Combine(Path.GetTempPath(), "brimerix-testes-" + Guid.NewGuid().ToString("N"));
        // GetFolderPath gives "" for a folder that does not exist
        Directory.CreateDirectory(pasta);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", pasta);
        Environment.SetEnvironmentVariable("HOME", pasta);
        return pasta;
    }

    /// <summary>
    /// Runs the test in a new empty user folder (nothing saved), then puts the run's folder back.
    /// </summary>
    public static void EmPastaDeUsuarioNova(Action<string> teste)
    {
        var (xdg, home) = (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Environment.GetEnvironmentVariable("HOME"));
        var pasta = UsarPastaDeUsuarioNova();
        try
        {
            teste(pasta);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(pasta, true);
        }
    }

    public static string NomeUnico(string prefixo) => $"{prefixo}{Sufixo}{Interlocked.Increment(ref contador)}";

    /// <summary>
    /// Runs the CLI as `BrimeRix args...` and returns its exit code and what it printed.
    /// </summary>
    public static (int Codigo, string Saida) Executar(params string[] args)
    {
        var saida = new StringWriter();
        var anterior = Console.Out;
        Console.SetOut(saida);
        try
        {
            var codigo = Program.Main(args);
            return (codigo, saida.ToString());
        }
        finally
        {
            Console.SetOut(anterior);
        }
    }

    public static DadosConexao Conexao(string banco = "master") => new(Host, Usuario, Senha, banco, "1433");

    /// <summary>
    /// Without pooling: a test's idle connection must not keep a database in use for DROP or RESTORE.
    /// </summary>
    public static string StringConexao(string banco) => ObterStringConexao._(Conexao(banco)) + "; Pooling=false";

    public static void ExecutarSql(string banco, string sql)
    {
        using var conexao = new SqlConnection(StringConexao(banco));
        conexao.Open();
        new SqlCommand(sql, conexao).ExecuteNonQuery();
    }

    public static object Consultar(string banco, string sql)
    {
        using var conexao = new SqlConnection(StringConexao(banco));
        conexao.Open();
        return new SqlCommand(sql, conexao).ExecuteScalar();
    }

    /// <summary>
    /// A local database with a table Cliente holding the given names.
    /// </summary>
    public static void CriarBancoLocal(string nome, params string[] clientes)
    {
        ExecutarSql("master", $"create database [{nome}]");
        ExecutarSql(nome, "create table Cliente (Id int not null primary key, Nome nvarchar(100) null)");
        for (var i = 0; i < clientes.Length; i++)
        {
            using var conexao = new SqlConnection(StringConexao(nome));
            conexao.Open();
            var comando = new SqlCommand("insert into Cliente (Id, Nome) values (@id, @nome)", conexao);
            comando.Parameters.AddWithValue("@id", i + 1);
            comando.Parameters.AddWithValue("@nome", clientes[i]);
            comando.ExecuteNonQuery();
        }
    }

    public static bool BancoLocalExiste(string nome) =>
        Convert.ToInt32(Consultar("master", $"select count(*) from sys.databases where name = '{nome}'")) > 0;

    public static BrimeRixDBContext Catalogo() => new ObterDBContext()._();

    /// <summary>
    /// A catalog bank named after a new local database (one client), without versions.
    /// </summary>
    public static DB.Models.Banco CriarBancoNoCatalogo(Action<DB.Models.Banco> ajustar = null, params string[] clientes)
    {
        var nome = NomeUnico("brx_");
        CriarBancoLocal(nome, clientes.Length == 0 ? new[] { "Maria" } : clientes);

        using var db = Catalogo();
        // The intranet's users, referenced by CriadoPorId and BloqueadoPorId
        if (!db.Usuarios.Any(u => u.Oid == OidAna)) db.Usuarios.Add(new DB.Models.Usuario { Oid = OidAna, Nome = "Ana" });
        if (!db.Usuarios.Any(u => u.Oid == 2)) db.Usuarios.Add(new DB.Models.Usuario { Oid = 2, Nome = "Bruno" });
        var banco = new DB.Models.Banco
        {
            Codigo = NomeUnico("T"),
            Nome = nome,
            Descricao = "Banco de teste",
            CodigoExterno = NomeUnico("X"),
            Tags = "teste, cli",
            Excluido = 0,
            BloquearCopia = 0,
            BloquearAlteracoes = 0
        };
        ajustar?.Invoke(banco);
        db.Bancos.Add(banco);
        db.SaveChanges();
        return banco;
    }

    /// <summary>
    /// A catalog bank with one version in S3, saved from its local database by the AlterarBanco use case.
    /// </summary>
    public static DB.Models.Banco CriarBancoComVersao(Action<DB.Models.Banco> ajustar = null, params string[] clientes)
    {
        var banco = CriarBancoNoCatalogo(ajustar, clientes);
        using var db = Catalogo();
        new AlterarBanco()._(new AlterarBanco.Input
        {
            CodigoBanco = banco.Codigo,
            NomeBancoLocal = banco.Nome,
            DescricaoAlteracao = "versao inicial",
            OidUsuario = OidAna
        }, db, Conexao()).RBang();
        return banco;
    }

    private static DB.Models.Banco bancoComVersao;

    /// <summary>
    /// One bank with a version, shared by the read-only catalog tests.
    /// </summary>
    public static DB.Models.Banco BancoComVersao() => bancoComVersao ??= CriarBancoComVersao();
}
