/*
 * Restores one bank into the local server by first resolving its code. It then runs RestaurarBanco
 * with the local connection data, a BrimeRix context, an S3 downloader and a backup extractor,
 * printing each progress event as it fires. It returns FALTA_CODIGO_OU_NOME_BANCO when neither
 * code nor name is given, FALHA_AO_RESTAURAR_BANCO after printing the error, and 0 on success.
 */
using BrimeRix.DB;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.Negocio;
using BrimeRix.UseCases.S3;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class Restaurar
    {
        public int _(string? codigoBanco = null, string? nome = null, string? nomeBancoLocal = null, bool excluirBakAposRestauracao = false, bool naoExtrairSeArquivoBakExistir = false)
        {
            if (string.IsNullOrEmpty(codigoBanco) && string.IsNullOrEmpty(nome))
            {
                Console.WriteLine("Informe o codigo ou o nome do banco");
                return CodigosErro.FALTA_CODIGO_OU_NOME_BANCO;
            }

            var restauraBanco = new RestaurarBanco();

            // Events handler
            restauraBanco.OnBaixandoArquivo += (arquivoAtual, numeroDeArquivos) => Console.WriteLine($"Baixando arquivo {arquivoAtual} de {numeroDeArquivos}");
            // The handlers are attached before RestaurarBanco runs so they can report each stage.
            // OnFinalizado prints nomeBancoLocal exactly as it was passed in.
            restauraBanco.OnDescompactandoArquivo += (arquivoAtual, numeroDeArquivos) => Console.WriteLine($"Descompactando arquivo {arquivoAtual} de {numeroDeArquivos}");
            restauraBanco.OnRestaurandoBackup += () => Console.WriteLine("Restaurando backup");
            restauraBanco.OnFinalizado += () => Console.WriteLine("Banco " + nomeBancoLocal + " restaurado");
            restauraBanco.OnArquivoBakExcluido += (nomeArquivo) => Console.WriteLine("Arquivo " + nomeArquivo + " excluido");

            // The code is resolved before the main context is opened, because the lookup opens and
            // disposes a context of its own.
            var codigo = _ResolverCodigoBanco(codigoBanco, nome);
            var dadosConexaoLocal = ObterDadosConexaoLocalParaCLI._();
            using var dbContext = new ObterDBContext()._(ObterDadosDeAcessoBancoBrimeRixParaCLI._);

            var ret = restauraBanco._(
            new RestaurarBanco.Input
            {
                CodigoBanco = codigo,
                NomeBancoLocal = nomeBancoLocal,
                ExcluirBakAposRestauracao = excluirBakAposRestauracao,
                NaoExtrairSeArquivoBakExistir = naoExtrairSeArquivoBakExistir,
            },
            dadosConexaoLocal,
            dbContext,
            new BaixarArquivoS3(),
            new ExtrairBackup());

            if (ret.Status == Utils.StatusOperacao.SUCESSO)
            {
                return 0;
            }
            else
            {
                Console.WriteLine(ret.Erro.Mensagem);
                return CodigosErro.FALHA_AO_RESTAURAR_BANCO;
            }
        }

        /// <summary>
        /// A non-empty code wins and the name is ignored. Otherwise the first bank matching the
        /// name supplies its Codigo. When nothing matches, the method returns null, and that null
        /// is handed to RestaurarBanco unchanged.
        /// </summary>
        public string _ResolverCodigoBanco(string codigoInformado, string nomeInformado)
        {
            if (!string.IsNullOrEmpty(codigoInformado))
                return codigoInformado;

            using var dbContext = new ObterDBContext()._(ObterDadosDeAcessoBancoBrimeRixParaCLI._);
            var ret = new BuscarBancos()._(dbContext, new BuscarBancos.Input
            {
                NomeBanco = nomeInformado,
            }).RBang();

            if (ret.Bancos.Count == 0)
            {
                return null;
            }

            return ret.Bancos[0].Codigo;
        }
    }
}
