/*
 * Keeps the code counter in the lowest-Id row of UltimoCodigoBanco and increments it as text; the
 * new value is saved before it is returned, so the code handed out is the one now stored.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb.Banco
{
    /// <summary>
    /// Entrega o proximo codigo de banco, um a mais que o ultimo entregue (UltimoCodigoBanco), e o
    /// guarda como o ultimo entregue.
    /// </summary>
    public class ObterProximoCodigoBanco
    {
        public class Output
        {
            public string Codigo { get; set; }
        }

        public ResultadoOperacao<Output> _(BrimeRixDBContext dbContext)
        {
            try
            {
                // With no row yet, one is created; the SaveChanges below inserts it together with
                // the first code.
                var ultimo = dbContext.UltimosCodigosBanco.OrderBy(u => u.Id).FirstOrDefault();
                if (ultimo == null)
                {
                    ultimo = new DB.Models.UltimoCodigoBanco();
                    dbContext.UltimosCodigosBanco.Add(ultimo);
                }

                // A missing or non-numeric value counts as 0: null gives 1, 41 gives 42, and 4a
                // gives 1.
                ultimo.CodigoBanco = ((int.TryParse(ultimo.CodigoBanco, out var codigo) ? codigo : 0) + 1).ToString();
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output { Codigo = ultimo.CodigoBanco });
            }
            catch (Exception ex)
            {
                // The full exception goes to the log; the caller gets only its message.
                new Log(nameof(ObterProximoCodigoBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
