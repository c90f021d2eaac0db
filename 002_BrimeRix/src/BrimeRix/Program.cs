/*
 * Command-line entry point: Main decodes the arguments into a command name and a parameter
 * dictionary, _Executar dispatches on the name to the matching command class, and the result
 * becomes the process exit code. Two setup exceptions, a missing local connection and a missing
 * intranet login, get their own message and code; any other exception prints its message and
 * returns ERRO_DESCONHECIDO.
 */
using BrimeRix.CLI;
using BrimeRix.CLI.ExecucaoComandos;
using BrimeRix.DB;

namespace BrimeRix;

public class Program
{
    /// <summary>
    /// BrimeRix &lt;comando&gt; -parametro valor ...; o codigo de saida e o retorno do comando (0 nos comandos sem retorno)
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            var comando = CLI.CLI.ObterComandoDecodificado(args);

            // Ajuda, comando desconhecido ou parametros invalidos: a mensagem ja foi escrita
            if (comando == null)
            {
                // A null command with no arguments or an explicit help request is a normal exit
                // with 0; otherwise it signals an unknown command or bad parameters.
                return args.Length == 0 || CLI.CLI._SolicitadaAjuda(args) ? 0 : CodigosErro.PARAMETROS_INVALIDOS;
            }

            return _Executar(comando.Nome, comando.Parametros);
        }
        catch (ObterDadosConexaoLocalParaCLI.DadosConexaoLocalNaoEncontrados)
        {
            // These specific catches must stay before catch (Exception), since C# rejects a
            // specific catch placed after a more general one.
            Console.WriteLine("Conexão local não configurada: execute configurarConexaoLocal antes.");
            return CodigosErro.DADOS_CONEXAO_LOCAL_NAO_ENCONTRADOS;
        }
        catch (ObterDadosDeAcessoBancoBrimeRixParaCLI.DadosDeAcessoNaoEncontradosException)
        {
            Console.WriteLine("Login não realizado: execute loginIntranet antes.");
            return CodigosErro.LOGIN_NAO_REALIZADO;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return CodigosErro.ERRO_DESCONHECIDO;
        }
    }

    /// <summary>
    /// Parameters are read by direct casts, so a missing key or a value of another type throws and
    /// ends in Main's general catch as ERRO_DESCONHECIDO.
    /// </summary>
    public static int _Executar(string nome, Dictionary<string, object> p)
    {
        switch (nome)
        {
            case "listarBancos":
                new ListarBancos()._();
                return 0;
            case "baixarBanco":
                // Restaurar com o nome do banco como nome local; so com o codigo, o nome vem do catalogo
                var nomeBanco = (string)p["nomeBanco"];
                // The catalog lookup runs only when nomeBanco is empty and a code was given; with
                // codigoBanco 42 and no nomeBanco, the first match's Nome is used, and nomeBanco
                // stays null when nothing matches.
                if (string.IsNullOrEmpty(nomeBanco) && !string.IsNullOrEmpty((string)p["codigoBanco"]))
                {
                    // The context lives only for this lookup and is disposed at the end of the if
                    // block.
                    using var dbContext = new ObterDBContext()._(ObterDadosDeAcessoBancoBrimeRixParaCLI._);
                    nomeBanco = new UseCases.Negocio.BuscarBancos()._(dbContext, new UseCases.Negocio.BuscarBancos.Input { CodigoBanco = (string)p["codigoBanco"] })
                        .RBang().Bancos.FirstOrDefault()?.Nome;
                }
                // The same value goes as both the name and the local name, so the local database
                // takes the catalog name.
                return new Restaurar()._((string)p["codigoBanco"], nomeBanco, nomeBanco);
            case "loginIntranet":
                new LoginIntranet()._((string)p["usuario"], (string)p["senha"], (string)p["drive"]);
                return 0;
            case "configurarConexaoLocal":
                new ConfigurarConexaoLocal()._((string)p["host"], (string)p["usuario"], (string)p["senha"]);
                return 0;
            case "restaurar":
                return new Restaurar()._((string)p["codigoBanco"], (string)p["nome"], (string)p["nomeLocal"],
                    (bool)p["excluirBak"], (bool)p["naoExtrairSeArquivoBakExistir"]);
            case "restaurarTodosBancos":
                new RestaurarTodosBancos()._((string)p["identificador"], (bool)p["somenteBancosQuePodemSerCopiados"]);
                return 0;
            case "bancoExisteLocalmente":
                new BancoExisteLocalmente()._((string)p["nomeBanco"]);
                return 0;
            case "snapshotExisteLocalmente":
                new SnapshotExisteLocalmente()._((string)p["nomeBanco"]);
                return 0;
            case "obterDadosBanco":
                return new ObterDadosBanco()._((string)p["codigo"], (string)p["nome"], (string)p["codigoExterno"]);
            case "restaurarSnapshot":
                return new RestaurarSnapshot()._((string)p["nomeBanco"]);
            case "criarSnapshot":
                return new CriarSnapshot()._((string)p["nomeBanco"]);
            case "excluirTodosSnapshots":
                return new ExcluirTodosSnapshots()._();
            case "excluirBanco":
                return new ExcluirBanco()._((string)p["nomeBanco"]);
            case "snapshotEstaEmEstadoRestoring":
                new SnapshotEstaEmEstadoRestoring()._((string)p["nomeBanco"]);
                return 0;
            case "bancoEstaEmEstadoRestoring":
                new BancoEstaEmEstadoRestoringCmd()._((string)p["nomeBanco"]);
                return 0;
            case "alterarBanco":
                return new AlterarBanco()._((string)p["nomeBanco"], (string)p["descricaoAlteracao"]);
            case "listarArquivosS3":
                // somenteZip e declarado como texto
                new ListarArquivosS3()._(string.Equals((string)p["somenteZip"], "true", StringComparison.OrdinalIgnoreCase));
                return 0;
            case "excluirArquivoS3":
                new ExcluirArquivoS3()._((string)p["nomeArquivo"], (string)p["chave"]);
                return 0;
            // An unknown name returns the same code that Main uses for invalid parameters.
            default:
                Console.WriteLine($"Comando {nome} não encontrado");
                return CodigosErro.PARAMETROS_INVALIDOS;
        }
    }
}
