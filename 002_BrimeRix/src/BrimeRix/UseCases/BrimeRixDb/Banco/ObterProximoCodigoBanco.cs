using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace BrimeRix.UseCases.BrimeRixDb.Banco
{
    /// <summary>
    /// Entrega o proximo codigo de banco: um a mais que o ultimo entregue (UltimoCodigoBanco) ou que o
    /// maior codigo numerico ja usado por um banco, o que for maior, e o guarda como o ultimo entregue.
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
                // Dois usuarios ao mesmo tempo: a troca so vale se o ultimo codigo ainda e o que foi lido;
                // senao le de novo e tenta outra vez.
                for (var tentativa = 0; tentativa < 10; tentativa++)
                {
                    var ultimo = dbContext.UltimosCodigosBanco.AsNoTracking().OrderBy(u => u.Id).FirstOrDefault();
                    var maiorEmUso = dbContext.Bancos.Select(b => b.Codigo).ToList()
                        .Select(c => int.TryParse(c, out var n) ? n : 0)
                        .DefaultIfEmpty(0)
                        .Max();
                    var proximo = (Math.Max(int.TryParse(ultimo?.CodigoBanco, out var u) ? u : 0, maiorEmUso) + 1).ToString();

                    if (ultimo == null)
                    {
                        dbContext.UltimosCodigosBanco.Add(new DB.Models.UltimoCodigoBanco { CodigoBanco = proximo });
                        dbContext.SaveChanges();
                        return ResultadoOperacao<Output>.Sucesso(new Output { Codigo = proximo });
                    }

                    var alteradas = dbContext.Database.ExecuteSqlRaw(
                        "UPDATE UltimoCodigoBanco SET CodigoBanco = @novo WHERE Id = @id AND CodigoBanco = @antigo",
                        new SqlParameter("@novo", proximo),
                        new SqlParameter("@id", ultimo.Id),
                        new SqlParameter("@antigo", ultimo.CodigoBanco));

                    if (alteradas == 1)
                    {
                        return ResultadoOperacao<Output>.Sucesso(new Output { Codigo = proximo });
                    }
                }

                return ResultadoOperacao<Output>.Falha("Não foi possível reservar um código de banco");
            }
            catch (Exception ex)
            {
                new Log(nameof(ObterProximoCodigoBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
