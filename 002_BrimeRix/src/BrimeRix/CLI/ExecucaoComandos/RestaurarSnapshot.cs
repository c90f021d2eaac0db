/*
 * Reverts the named local database to its snapshot, whose name is the database name with _snapshot
 * appended. For example, vendas reverts to vendas_snapshot. It returns 0, or
 * FALHA_AO_RESTAURAR_SNAPSHOT after printing the failure.
 */
using BrimeRix.UseCases.SqlServer;
using Log = BrimeRix.Logs.Log;

namespace BrimeRix.CLI.ExecucaoComandos;

public class RestaurarSnapshot
{
    public int _(string nomeBanco)
    {
        var log = new Log("RestaurarSnapshot");

        var ret = new UseCases.SqlServer.RestaurarSnapshot()._(new()
        {
            DadosConexao = (ObterDadosConexaoLocalParaCLI._() with { Banco = nomeBanco }).Pipe(dados =>
            {
                log.Debug(Newtonsoft.Json.JsonConvert.SerializeObject(dados, Newtonsoft.Json.Formatting.Indented));

                return dados;
            }),
            // Por padrão, nomeSnapshot é nomeBanco + "_snapshot"
            NomeSnapshot = nomeBanco + "_snapshot"
        });

        if (ret.Status == Utils.StatusOperacao.SUCESSO)
        {
            return 0;
        }
        else
        {
            Console.WriteLine("Falha ao restaurar snapshot " + nomeBanco + "_snapshot. " + ret.Erro.Mensagem);
            return CodigosErro.FALHA_AO_RESTAURAR_SNAPSHOT;
        }
    }
}
