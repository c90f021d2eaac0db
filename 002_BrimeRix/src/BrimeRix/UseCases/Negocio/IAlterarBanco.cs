/*
 * Contract for AlterarBanco, which also receives a BrimeRix context and connection data.
 */
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    public interface IAlterarBanco
    {
        ResultadoOperacao<AlterarBanco.Output> _(AlterarBanco.Input input, BrimeRixDBContext dbContext, DadosConexao dadosConexao);
    }
}
