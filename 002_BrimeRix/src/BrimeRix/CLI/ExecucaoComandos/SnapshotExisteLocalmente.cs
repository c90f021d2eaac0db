using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class SnapshotExisteLocalmente
{
    public void _(string nomeBanco)
    {
        var dados_conexao = ObterDadosConexaoLocalParaCLI._() with { Banco = nomeBanco + "_snapshot" };

        string? output = BancoExiste._(dados_conexao) ? "1" : "0";
        Console.WriteLine(output);
    }
}
