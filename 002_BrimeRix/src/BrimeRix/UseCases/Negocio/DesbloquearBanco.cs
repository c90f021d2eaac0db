/*
 * Clears the lock of a non-deleted bank by setting BloqueadoPorId to null and saving. Input
 * carries no user, so this use case does not check who holds the lock. A bank that was not locked
 * is saved again with null, and the operation still succeeds.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Tira o bloqueio de um banco do catalogo (a tela so oferece o botao a quem o bloqueou).
    /// </summary>
    public class DesbloquearBanco
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext)
        {
            try
            {
                var banco = dbContext.Bancos.FirstOrDefault(b => b.Codigo == input.CodigoBanco && (b.Excluido == null || b.Excluido == 0));

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco de código {input.CodigoBanco} não encontrado");
                }

                banco.BloqueadoPorId = null;
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(DesbloquearBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
