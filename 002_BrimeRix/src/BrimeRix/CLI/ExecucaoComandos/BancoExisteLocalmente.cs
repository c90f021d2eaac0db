/*
 * Prints "1" or "0" for whether the named database exists, checking a copy of the saved connection
 * with Banco replaced.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class BancoExisteLocalmente
{
    public void _(string nomeBanco)
    {
        var dadosConexao = ObterDadosConexaoLocalParaCLI._() with { Banco = nomeBanco };
        
        System.Console.WriteLine(BancoExiste._(dadosConexao) ? "1" : "0");
    }
}
