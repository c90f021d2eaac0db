/*
 * Creates a snapshot of the named local database through the SqlServer use case. It returns 0 on
 * success, or prints the error message and returns FALHA_AO_CRIAR_SNAPSHOT on failure.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class CriarSnapshot
    {
        public int _(string nomeBanco)
        {
            var dados_conexao = ObterDadosConexaoLocalParaCLI._();

            // The connection data is passed as a separate argument here, not inside the input
            // object.
            var ret = new UseCases.SqlServer.CriarSnapshot()._(new()
            {
                NomeBanco = nomeBanco,
            }, dados_conexao);

            if (ret.Status == Utils.StatusOperacao.SUCESSO)
            {
                return 0;
            }
            else
            {
                Console.WriteLine(ret.Erro.Mensagem);

                return CodigosErro.FALHA_AO_CRIAR_SNAPSHOT;
            }
        }
    }
}
