/*
 * Runs the local SQL Server commands through the CLI against throwaway databases with unique
 * names. Each test creates its own database through Ambiente.CriarBancoLocal and runs one command
 * with Ambiente.Executar. It then checks the exit code, the printed "1" or "0" flag, or the
 * database state read back through Ambiente. When a snapshot is only a precondition, it is created
 * with the CriarSnapshot use case rather than the CLI. The snapshot is expected to be named after
 * the database plus "_snapshot".
 */
using System.Data.SqlClient;
using BrimeRix.DB;
using BrimeRix.UseCases.SqlServer;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// B.1 and B.8 to B.15: the local SQL Server commands, through the CLI.
/// </summary>
public class SqlServerLocalTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Preparar runs before every test.
    /// </summary>
    public SqlServerLocalTests() => Ambiente.Preparar();

    private static string NovoBanco(params string[] clientes)
    {
        var nome = Ambiente.NomeUnico("brx_");
        // With no client names given, the database is seeded with the single client "Maria".
        Ambiente.CriarBancoLocal(nome, clientes.Length == 0 ? new[] { "Maria" } : clientes);
        return nome;
    }

    private static void CriarSnapshotDe(string nome) =>
        new CriarSnapshot()._(new CriarSnapshot.Input { NomeBanco = nome }, Ambiente.Conexao()).RBang();

    [Fact]
    public void ConfigurarConexaoLocal_salva_host_usuario_e_senha()
    {
        var (codigo, _) = Ambiente.Executar("configurarConexaoLocal", "-usuario", Ambiente.Usuario, "-host", Ambiente.Host, "-senha", Ambiente.Senha);

        Assert.Equal(0, codigo);
        // The saved values are read back through the use case that loads the stored connection
        // data, rather than from the command output.
        var salvos = new LerDadosConexaoSalvos()._().RBang().DadosConexao;
        Assert.Equal(Ambiente.Host, salvos.Host);
        Assert.Equal(Ambiente.Usuario, salvos.Usuario);
        Assert.Equal(Ambiente.Senha, salvos.Senha);
    }

    [Fact]
    public void BancoExisteLocalmente_imprime_1_para_um_banco_e_0_para_outro_nome()
    {
        var nome = NovoBanco();

        // Output is trimmed because the flag is printed with a trailing line break. The name with
        // "_nao" appended is never created, so it must print 0.
        Assert.Equal("1", Ambiente.Executar("bancoExisteLocalmente", "-nomeBanco", nome).Saida.Trim());
        Assert.Equal("0", Ambiente.Executar("bancoExisteLocalmente", "-nomeBanco", nome + "_nao").Saida.Trim());
    }

    [Fact]
    public void SnapshotExisteLocalmente_imprime_1_depois_do_snapshot()
    {
        var nome = NovoBanco();
        Assert.Equal("0", Ambiente.Executar("snapshotExisteLocalmente", "-nomeBanco", nome).Saida.Trim());

        CriarSnapshotDe(nome);

        Assert.Equal("1", Ambiente.Executar("snapshotExisteLocalmente", "-nomeBanco", nome).Saida.Trim());
    }

    [Fact]
    public void CriarSnapshot_cria_o_banco_snapshot()
    {
        var nome = NovoBanco();

        var (codigo, _) = Ambiente.Executar("criarSnapshot", "-nomeBanco", nome);

        Assert.Equal(0, codigo);
        Assert.True(Ambiente.BancoLocalExiste(nome + "_snapshot"));
    }

    [Fact]
    public void RestaurarSnapshot_volta_o_banco_ao_estado_do_snapshot()
    {
        var nome = NovoBanco("Maria");
        CriarSnapshotDe(nome);
        // The database starts with one Cliente row and the snapshot captures that. The insert
        // raises the count to 2, so only a real restore brings it back to 1.
        Ambiente.ExecutarSql(nome, "insert into Cliente (Id, Nome) values (2, N'José')");

        var (codigo, saida) = Ambiente.Executar("restaurarSnapshot", "-nomeBanco", nome);

        // The command output is the failure message, so a failing run shows what the CLI printed.
        Assert.True(codigo == 0, saida);
        Assert.Equal(1, Convert.ToInt32(Ambiente.Consultar(nome, "select count(*) from Cliente")));
    }

    [Fact]
    public void ExcluirTodosSnapshots_exclui_os_snapshots_e_mantem_os_bancos()
    {
        var nome = NovoBanco();
        CriarSnapshotDe(nome);

        // The command takes no name and acts on all local snapshots. The asserts check only this
        // test's database.
        var (codigo, saida) = Ambiente.Executar("excluirTodosSnapshots");

        Assert.True(codigo == 0, saida);
        Assert.False(Ambiente.BancoLocalExiste(nome + "_snapshot"));
        Assert.True(Ambiente.BancoLocalExiste(nome));
    }

    [Fact]
    public void ExcluirBanco_exclui_o_banco_local()
    {
        var nome = NovoBanco();

        var (codigo, saida) = Ambiente.Executar("excluirBanco", "-nomeBanco", nome);

        Assert.True(codigo == 0, saida);
        Assert.False(Ambiente.BancoLocalExiste(nome));
    }

    [Fact]
    public void BancoEstaEmEstadoRestoring_imprime_1_depois_de_um_restore_with_norecovery()
    {
        var nome = NovoBanco();
        var outro = NovoBanco();
        // The backup path is on the server's file system, so SQL Server must be able to write to
        // c:\temp.
        var bak = $@"c:\temp\{nome}.bak";
        new FazerBackup()._(new FazerBackup.Input { DadosConexao = Ambiente.Conexao(), NomeBanco = nome, ArquivoBak = bak }).RBang();
        using (var conexao = new SqlConnection(Ambiente.StringConexao("master")))
        {
            conexao.Open();
            // Identifiers cannot be parameters, so the name is bracketed into the text while the
            // path goes in as a parameter. WITH NORECOVERY leaves the database in the restoring
            // state, and REPLACE allows overwriting it.
            var comando = new SqlCommand($"restore database [{nome}] from disk = @bak with norecovery, replace", conexao);
            comando.Parameters.AddWithValue("@bak", bak);
            comando.ExecuteNonQuery();
        }
        File.Delete(bak);

        Assert.Equal("1", Ambiente.Executar("bancoEstaEmEstadoRestoring", "-nomeBanco", nome).Saida.Trim());
        // The second database was never restored, so it must report 0.
        Assert.Equal("0", Ambiente.Executar("bancoEstaEmEstadoRestoring", "-nomeBanco", outro).Saida.Trim());
    }

    [Fact]
    public void SnapshotEstaEmEstadoRestoring_imprime_0_para_um_snapshot_pronto()
    {
        var nome = NovoBanco();
        CriarSnapshotDe(nome);

        var (codigo, saida) = Ambiente.Executar("snapshotEstaEmEstadoRestoring", "-nomeBanco", nome);

        Assert.Equal(0, codigo);
        // A snapshot created normally is online, so the flag is "0".
        Assert.Equal("0", saida.Trim());
    }
}
