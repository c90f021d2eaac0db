using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class SnapshotExisteLocalmente
{
    public void _(string nomeBanco)
    {
        var dadosConexaoSalvos = new LerDadosConexaoSalvos()._().RBang();
        var dados_conexao = dadosConexaoSalvos.DadosConexao with { Banco = nomeBanco + "_snapshot" };

        string? output = BancoExiste._(dados_conexao) ? "1" : "0";
        Console.WriteLine(output);
    }
}
