/*
 * Drops the named local database through ExcluirBancoLocal. It returns 0 on success, or prints the
 * error message and returns FALHA_AO_EXCLUIR_BANCO on failure.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class ExcluirBanco
    {
        public int _(string nomeBanco)
        {
            // The connection data goes inside the input object here, not as a separate argument.
            var dados_conexao = ObterDadosConexaoLocalParaCLI._();

            var ret = new ExcluirBancoLocal()._(new()
            {
                DadosConexao = dados_conexao,
                NomeBanco = nomeBanco,
            });

            if (ret.Status == Utils.StatusOperacao.SUCESSO)
            {
                return 0;
            }
            else
            {
                Console.WriteLine(ret.Erro.Mensagem);

                return CodigosErro.FALHA_AO_EXCLUIR_BANCO;
            }
        }
    }
}
