/*
 * Reads the saved local connection data and throws DadosConexaoLocalNaoEncontrados when none is
 * stored, so command handlers can use the result without null checks.
 */
namespace BrimeRix.CLI;

using BrimeRix.UseCases.SqlServer;

public class ObterDadosConexaoLocalParaCLI
{
    public static DadosConexao _()
    {
        var output = new LerDadosConexaoSalvos()._();

        var dadosConexao = output.RBang().DadosConexao;

        if (dadosConexao == null)
        {
            throw new DadosConexaoLocalNaoEncontrados();
        }

        return dadosConexao;
    }

    public class DadosConexaoLocalNaoEncontrados : Exception
    {
    }
}
