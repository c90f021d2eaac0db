/*
 * Reads the host, login and password that SalvarDadosDeAcessoBancoBrimeRix stored in the user file
 * and turns them into ObterDBContext.DadosDeAcesso, with Login becoming Usuario and the catalog
 * name taken from BRIMERIX_DB_NAME. Any exception becomes a failed result.
 */
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb
{
    public class ObterDadosDeAcessoBancoBrimeRixSalvos
    {
        public class Output
        {
            /// <summary>
            /// Null quando nada foi salvo (antes do login na intranet)
            /// </summary>
            public ObterDBContext.DadosDeAcesso DadosDeAcesso { get; set; }
        }

        public ResultadoOperacao<Output> _()
        {
            try
            {
                // Both the file name constant and the stored shape come from the saving class, so
                // the two stay paired.
                var salvos = ArquivoDoUsuario.Ler<SalvarDadosDeAcessoBancoBrimeRix.Input>(SalvarDadosDeAcessoBancoBrimeRix.NomeArquivo);

                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    DadosDeAcesso = salvos == null ? null : new ObterDBContext.DadosDeAcesso
                    {
                        Host = salvos.Host,
                        Usuario = salvos.Login,
                        Senha = salvos.Senha,
                        // A intranet nao informa o nome do catalogo
                        Banco = Env._("BRIMERIX_DB_NAME")
                    }
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao ler os dados de acesso ao banco do BrimeRix: " + ex.Message);
            }
        }
    }
}
