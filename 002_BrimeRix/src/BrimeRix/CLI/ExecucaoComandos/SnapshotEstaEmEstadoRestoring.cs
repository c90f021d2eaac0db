/*
 * Prints 1 when the database nomeBanco_snapshot is in the restoring state, otherwise 0.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class SnapshotEstaEmEstadoRestoring
{
    public void _(string nomeBanco)
    {
        var dados_conexao = ObterDadosConexaoLocalParaCLI._();

        var ret = new BancoEstaEmEstadoRestoring()._(new()
        {
            DadosConexao = dados_conexao,
            NomeBanco = nomeBanco + "_snapshot",
        });

        Console.WriteLine(ret.RBang().EstaEmEstadoRestoring ? "1" : "0");
    }
}
