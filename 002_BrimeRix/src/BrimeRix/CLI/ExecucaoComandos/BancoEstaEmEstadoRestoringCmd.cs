/*
 * Prints "1" or "0" to standard output, depending on whether the named database on the saved local
 * SQL Server connection is in the restoring state.
 */
using BrimeRix.UseCases.SqlServer;

namespace BrimeRix.CLI.ExecucaoComandos;

public class BancoEstaEmEstadoRestoringCmd
{
    public void _(string nomeBanco)
    {
        var dadosConexao = ObterDadosConexaoLocalParaCLI._();

        var resultadoOperacao = new BancoEstaEmEstadoRestoring()._(
            new BancoEstaEmEstadoRestoring.Input
            {
                DadosConexao = dadosConexao,
                NomeBanco = nomeBanco
            }).RBang();

        System.Console.WriteLine(resultadoOperacao.EstaEmEstadoRestoring ? "1" : "0");
    }
}
