/*
 * Prints 1 if nomeBanco_snapshot exists on the local server, otherwise 0.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class SnapshotExisteLocalmente
{
    public void _(string nomeBanco)
    {
        var dados_conexao = ObterDadosConexaoLocalParaCLI._() with { Banco = nomeBanco + "_snapshot" };

        Console.WriteLine(BancoExiste._(dados_conexao) ? "1" : "0");
    }
}
