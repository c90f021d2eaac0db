/*
 * Reads the saved BrimeRix database access data and throws DadosDeAcessoNaoEncontradosException
 * when none exist, so it never returns null; AlterarBanco passes it to ObterDBContext as the
 * access-data callback.
 */
using BrimeRix.DB;
using BrimeRix.UseCases.BrimeRixDb;

namespace BrimeRix.CLI;

public class ObterDadosDeAcessoBancoBrimeRixParaCLI
{
    public static ObterDBContext.DadosDeAcesso _()
    {
        var output = new ObterDadosDeAcessoBancoBrimeRixSalvos()._();

        var dadosDeAcesso = output.RBang().DadosDeAcesso;

        if (dadosDeAcesso == null)
        {
            throw new DadosDeAcessoNaoEncontradosException();
        }

        return dadosDeAcesso;
    }

    public class DadosDeAcessoNaoEncontradosException : Exception
    {
    }
}
