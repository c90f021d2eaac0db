/*
 * Runs ElleLia's backup, restore and clone jobs through its entry point, as from a command line,
 * against the SQL Server given by Ambiente, then checks the files and table contents. The ElleLia
 * helper captures Console output and appends the server, user and password arguments to every
 * call, and Clientes reads the Cliente names back in Id order.
 */
using System.Data.SqlClient;
using System.Reflection;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// ElleLia's jobs, run through its Program as a user runs it, against the SQL Server stand-in.
/// </summary>
public class ElleLiaJobsTests
{
    public ElleLiaJobsTests() => Ambiente.Preparar();

    private static string ElleLia(params string[] args)
    {
        var saida = new StringWriter();
        var anterior = Console.Out;
        // Console.Out is swapped for a writer to capture the job's output and restored in finally,
        // so a job that throws still leaves later tests with the real console.
        Console.SetOut(saida);
        try
        {
            // Invoking the entry point by reflection wraps any exception the job throws in a
            // TargetInvocationException.
            typeof(ElleLia.DoBackup).Assembly.EntryPoint.Invoke(null, new object[]
            {
                args.Concat(new[] { "--host=" + Ambiente.Host, "--user=" + Ambiente.Usuario, "--password=" + Ambiente.Senha }).ToArray()
            });
            return saida.ToString();
        }
        finally
        {
            Console.SetOut(anterior);
        }
    }

    private static string Clientes(string banco)
    {
        using var conexao = new SqlConnection(Ambiente.StringConexao(banco));
        conexao.Open();
        using var leitor = new SqlCommand("select Nome from Cliente order by Id", conexao).ExecuteReader();
        var nomes = new List<string>();
        while (leitor.Read()) nomes.Add(leitor.GetString(0));
        return string.Join(",", nomes);
    }

    [Fact]
    public void Backup_e_restore_com_outro_nome_traz_as_linhas()
    {
        var origem = Ambiente.NomeUnico("ell_");
        var destino = origem + "_restaurado";
        var bak = $@"c:\temp\{origem}.bak";
        Ambiente.CriarBancoLocal(origem, "Ana", "Rui");

        ElleLia("backup", "--database=" + origem, "--bak-file=" + bak);
        ElleLia("restore", "--database=" + destino, "--bak-file=" + bak);

        Assert.True(File.Exists(bak));
        Assert.Equal("Ana,Rui", Clientes(destino));
    }

    [Fact]
    public void Clone_cria_a_copia_e_seu_snapshot_e_imprime_os_nomes_por_ultimo()
    {
        var origem = Ambiente.NomeUnico("ell_");
        Ambiente.CriarBancoLocal(origem, "Lia");

        // Each line is trimmed to drop the carriage return left behind by splitting on newline
        // alone.
        var linhas = ElleLia("clone", "--database=" + origem).Trim().Split('\n').Select(l => l.Trim()).ToArray();

        var copia = linhas[^2];
        // The copy is named after the source plus an underscore and five letters or digits, and is
        // printed just before its snapshot's name.
        Assert.Matches($"^{origem}_[A-Za-z0-9]{{5}}$", copia);
        Assert.Equal(copia + "_snapshot", linhas[^1]);
        Assert.True(Ambiente.BancoLocalExiste(linhas[^1]));
        Assert.Equal("Lia", Clientes(copia));
    }

    [Fact]
    public void Restore_de_um_bak_que_nao_existe_falha_sem_criar_o_banco()
    {
        var destino = Ambiente.NomeUnico("ell_");

        var erro = Assert.Throws<TargetInvocationException>(() =>
            ElleLia("restore", "--database=" + destino, $@"--bak-file=c:\temp\{destino}_nao_existe.bak"));

        // The server's error reaches the caller, and no database is left under the target name.
        Assert.IsType<SqlException>(erro.InnerException);
        Assert.False(Ambiente.BancoLocalExiste(destino));
    }
}
