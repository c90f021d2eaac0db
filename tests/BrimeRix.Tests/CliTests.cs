/*
 * Exercises the CLI's argument handling through Ambiente.Executar and
 * CLI.ObterComandoDecodificado, checking exit codes and messages for the command list, help,
 * unknown commands, missing required parameters, LISTA values and missing saved settings. It also
 * checks how booleans and absent parameters decode. Unlike the other test classes, it does not
 * call Ambiente.Preparar.
 */
using BrimeRix.CLI;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// B.0 and the CLI's own rules: help, unknown command, required parameters, LISTA values, booleans.
/// </summary>
public class CliTests
{
    [Fact]
    public void Sem_argumentos_lista_os_comandos()
    {
        var (codigo, saida) = Ambiente.Executar();

        Assert.Equal(0, codigo);
        Assert.Contains("Comandos:", saida);
        Assert.Contains("restaurarTodosBancos: Restaura todos os bancos", saida);
    }

    [Fact]
    public void Help_de_um_comando_explica_seus_parametros_e_nao_o_executa()
    {
        // -help anywhere in the arguments prints the command's help and exits 0 without running
        // the command, so the message about a missing code never appears.
        var (codigo, saida) = Ambiente.Executar("restaurar", "-nomeLocal", "x", "-help");

        Assert.Equal(0, codigo);
        Assert.Contains("Comando restaurar", saida);
        Assert.Contains("nomeLocal:  (STRING)", saida);
        Assert.Contains("excluirBak:  (BOOLEANO)", saida);
        Assert.DoesNotContain("Informe o codigo", saida);
    }

    [Fact]
    public void Comando_desconhecido_e_informado()
    {
        var (codigo, saida) = Ambiente.Executar("fazerCafe");

        Assert.Equal(CodigosErro.PARAMETROS_INVALIDOS, codigo);
        Assert.Contains("Comando fazerCafe não encontrado", saida);
    }

    [Fact]
    public void Parametro_obrigatorio_ausente_e_informado()
    {
        var (codigo, saida) = Ambiente.Executar("alterarBanco", "-nomeBanco", "x");

        Assert.Equal(CodigosErro.PARAMETROS_INVALIDOS, codigo);
        Assert.Contains("Parâmetros obrigatórios não informados:", saida);
        Assert.Contains("descricaoAlteracao", saida);

        // A flag given last, without its value
        (codigo, saida) = Ambiente.Executar("alterarBanco", "-descricaoAlteracao", "x", "-nomeBanco");

        // A flag with no value after it counts as not given, so nomeBanco is listed after the
        // missing-parameters header.
        Assert.Equal(CodigosErro.PARAMETROS_INVALIDOS, codigo);
        Assert.Contains("nomeBanco", saida.Substring(saida.IndexOf("Parâmetros obrigatórios não informados:")));
    }

    [Fact]
    public void Valor_de_LISTA_fora_da_lista_e_recusado()
    {
        var (codigo, saida) = Ambiente.Executar("restaurarTodosBancos", "-identificador", "id");

        Assert.Equal(CodigosErro.PARAMETROS_INVALIDOS, codigo);
        Assert.Contains("Valores possiveis para parametro identificador: nome, codigo", saida);
    }

    [Fact]
    public void Sem_conexao_local_nem_login_salvos_diz_o_comando_a_executar_antes()
    {
        // Runs in a fresh user folder where neither local connection data nor a login is saved;
        // each command's message names the command that saves what it lacks.
        Ambiente.EmPastaDeUsuarioNova(_ =>
        {
            var (codigoSnapshot, saidaSnapshot) = Ambiente.Executar("criarSnapshot", "-nomeBanco", "x");
            var (codigoListar, saidaListar) = Ambiente.Executar("listarBancos");

            Assert.Equal(CodigosErro.DADOS_CONEXAO_LOCAL_NAO_ENCONTRADOS, codigoSnapshot);
            Assert.Contains("configurarConexaoLocal", saidaSnapshot);
            Assert.Equal(CodigosErro.LOGIN_NAO_REALIZADO, codigoListar);
            Assert.Contains("loginIntranet", saidaListar);
        });
    }

    [Fact]
    public void Booleano_presente_e_true_e_ausente_e_false()
    {
        // Only decodes the arguments, without running them: a boolean that is present is true, an
        // absent one is false, and an absent string parameter is null.
        var comando = CLI.CLI.ObterComandoDecodificado(new[] { "restaurar", "-excluirBak", "-nomeLocal", "x" });

        Assert.Equal(true, comando.Parametros["excluirBak"]);
        Assert.Equal(false, comando.Parametros["naoExtrairSeArquivoBakExistir"]);
        Assert.Equal("x", comando.Parametros["nomeLocal"]);
        Assert.Null(comando.Parametros["codigoBanco"]);
    }
}
