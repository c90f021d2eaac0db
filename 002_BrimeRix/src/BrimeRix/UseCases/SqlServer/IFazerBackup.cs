/*
 * Contract for FazerBackup, returning its output wrapped in a ResultadoOperacao.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.SqlServer
{
    public interface IFazerBackup
    {
        ResultadoOperacao<FazerBackup.Output> _(FazerBackup.Input input);
    }
}
