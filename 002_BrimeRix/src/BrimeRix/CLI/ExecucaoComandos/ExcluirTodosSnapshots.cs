/*
 * Removes all local snapshots through the SqlServer use case and takes no arguments. It returns 0,
 * or prints the error message and returns FALHA_AO_EXCLUIR_TODOS_SNAPSHOTS.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class ExcluirTodosSnapshots
    {
        public int _()
        {
            var ret = new UseCases.SqlServer.ExcluirTodosSnapshots()._(new()
            {
                DadosConexao = ObterDadosConexaoLocalParaCLI._()
            });

            if (ret.Status == Utils.StatusOperacao.SUCESSO)
            {
                return 0;
            }
            else
            {
                Console.WriteLine(ret.Erro.Mensagem);

                return CodigosErro.FALHA_AO_EXCLUIR_TODOS_SNAPSHOTS;
            }
        }
    }
}
