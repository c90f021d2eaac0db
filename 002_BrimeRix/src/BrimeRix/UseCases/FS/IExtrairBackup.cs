/*
 * Contract for ExtrairBackup, returning its output wrapped in a ResultadoOperacao.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.FS
{
    public interface IExtrairBackup
    {
        ResultadoOperacao<ExtrairBackup.Output> _(ExtrairBackup.Input input);
    }
}
