/*
 * Dependencies arrive through ParametrosCasoDeUso, most of them behind interfaces, so they can be
 * replaced when calling. All scripts are fetched before the restore, so a failed fetch stops the
 * flow before the local database is touched. The scripts then run in list order against the
 * restored database, and AlterarBanco saves the result. An exception in any script skips the save,
 * but the changes already made stay in the local database.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.Intranet;
using BrimeRix.UseCases.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Aplica os scripts de Fichas/PAs da intranet a um banco do catalogo: busca os scripts (com o token),
    /// restaura a versao mais nova do banco no SQL Server local com o seu nome, roda cada script nele e o
    /// salva como uma nova versao (AlterarBanco) que cita as Fichas/PAs.
    /// </summary>
    public class ExecutarScriptDeFichaPAEmBanco
    {
        public class Input
        {
            public List<int> NumerosFichasPAs { get; set; }
            /// <summary>
            /// Nome do banco no catalogo; e tambem o nome do banco local
            /// </summary>
            public string NomeBanco { get; set; }
            public string Token { get; set; }
            public int OidUsuarioLogado { get; set; }
        }

        /// <summary>
        /// RestaurarBanco is the concrete class; the other services are typed by their interfaces.
        /// </summary>
        public class ParametrosCasoDeUso
        {
            public RestaurarBanco RestaurarBanco { get; set; }
            public DadosConexao DadosConexao { get; set; }
            public BrimeRixDBContext DbContext { get; set; }
            public IBaixarArquivoS3 BaixarArquivoS3 { get; set; }
            public IExtrairBackup ExtrairBackup { get; set; }
            public IBuscarScriptFichaPA BuscarScriptFichaPA { get; set; }
            public IAlterarBanco AlterarBanco { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, ParametrosCasoDeUso parametros)
        {
            var log = new Log(nameof(ExecutarScriptDeFichaPAEmBanco));

            try
            {
                var dbContext = parametros.DbContext;
                // The bank is found by Nome, not by code; if several non-deleted banks share the
                // name, FirstOrDefault picks one with no ordering.
                var banco = dbContext.Bancos.FirstOrDefault(b => b.Nome == input.NomeBanco && (b.Excluido == null || b.Excluido == 0));

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco {input.NomeBanco} não encontrado");
                }

                var scripts = new List<string>();
                // An empty list fetches and runs nothing, but still restores the bank and saves a
                // new version. A null list throws and is returned through the catch.
                foreach (var numero in input.NumerosFichasPAs)
                {
                    var script = parametros.BuscarScriptFichaPA._(new BuscarScriptFichaPA.Input
                    {
                        NumeroFichaPA = numero,
                        Token = input.Token
                    });
                    if (script.Status == StatusOperacao.ERRO)
                    {
                        return ResultadoOperacao<Output>.Falha(script.Erro.Mensagem);
                    }

                    scripts.Add(script.Resultado.Script);
                }

                var restauracao = parametros.RestaurarBanco._(new RestaurarBanco.Input
                {
                    CodigoBanco = banco.Codigo,
                    NomeBancoLocal = input.NomeBanco,
                    ExcluirBakAposRestauracao = true,
                }, parametros.DadosConexao, dbContext, parametros.BaixarArquivoS3, parametros.ExtrairBackup);
                if (restauracao.Status == StatusOperacao.ERRO)
                {
                    return ResultadoOperacao<Output>.Falha(restauracao.Erro.Mensagem);
                }

                // The with expression copies DadosConexao with only Banco replaced, so the scripts
                // connect to the restored database.
                var stringConexao = ObterStringConexao._(parametros.DadosConexao with { Banco = input.NomeBanco });
                // scripts[i] belongs to NumerosFichasPAs[i] because scripts were added in the
                // order of that list.
                for (var i = 0; i < scripts.Count; i++)
                {
                    log.Info($"Executando o script da Ficha/PA {input.NumerosFichasPAs[i]} no banco {input.NomeBanco}");
                    ExecutarSQL._(stringConexao, scripts[i]);
                }

                // For Fichas/PAs 101 and 205, the description reads "Execução dos scripts das
                // Fichas/PAs 101, 205".
                var alteracao = parametros.AlterarBanco._(new AlterarBanco.Input
                {
                    CodigoBanco = banco.Codigo,
                    NomeBancoLocal = input.NomeBanco,
                    DescricaoAlteracao = "Execução dos scripts das Fichas/PAs " + string.Join(", ", input.NumerosFichasPAs),
                    OidUsuario = input.OidUsuarioLogado,
                }, dbContext, parametros.DadosConexao);
                if (alteracao.Status == StatusOperacao.ERRO)
                {
                    // CodigoErro is forwarded so the caller can tell a lock refusal (E0009) from
                    // other failures.
                    return ResultadoOperacao<Output>.Falha(alteracao.Erro.Mensagem, alteracao.Erro.CodigoErro);
                }

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha($"Falha ao executar os scripts no banco {input.NomeBanco}: {ex.Message}");
            }
        }
    }
}
