/*
 * Contract for LogData, taking input, a BrimeRix context and connection data.
 */
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.DataLog
{
    public interface ILogData
    {
        ResultadoOperacao<LogData.Output> _(LogData.Input input, BrimeRixDBContext dbContext, DadosConexao dadosConexao);
    }
}
