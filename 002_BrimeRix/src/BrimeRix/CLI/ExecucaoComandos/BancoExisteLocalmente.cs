using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class BancoExisteLocalmente
{
    public void _(string nomeBanco)
    {
        var output = new LerDadosConexaoSalvos()._().RBang();

        // Copies the saved connection with only the database name replaced; the saved data stay
        // unchanged.
        var dadosConexao = output.DadosConexao with { Banco = nomeBanco };
        
        System.Console.WriteLine(BancoExiste._(dadosConexao) ? "1" : "0");
    }
}
