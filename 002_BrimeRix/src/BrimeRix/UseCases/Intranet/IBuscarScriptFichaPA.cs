/*
 * Contract for BuscarScriptFichaPA, returning its output wrapped in a ResultadoOperacao.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Intranet
{
    public interface IBuscarScriptFichaPA
    {
        ResultadoOperacao<BuscarScriptFichaPA.Output> _(BuscarScriptFichaPA.Input input);
    }
}
