/*
 * Loads the Tags text of every bank not marked deleted and splits all of them into one list of
 * distinct tags.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb.Banco.Tags
{
    /// <summary>
    /// Todas as tags em uso nos bancos nao excluidos do catalogo, sem repeticao.
    /// </summary>
    public class ListarTagsExistentes
    {
        public class Output
        {
            public IEnumerable<string> Tags { get; set; }
        }

        public ResultadoOperacao<Output> _(BrimeRixDBContext dbContext)
        {
            try
            {
                // Filtering runs in the query; splitting happens in memory on the fetched texts.
                var textos = dbContext.Bancos
                    .Where(b => (b.Excluido == null || b.Excluido == 0) && b.Tags != null)
                    .Select(b => b.Tags)
                    .ToList();

                // Texts a, b and b,,c give a, b and c: pieces are trimmed, empty ones dropped and
                // repeats removed case-sensitively.
                var tags = textos
                    .SelectMany(t => t.Split(','))
                    .Select(t => t.Trim())
                    .Where(t => t.Length > 0)
                    .Distinct()
                    .ToList();

                return ResultadoOperacao<Output>.Sucesso(new Output { Tags = tags });
            }
            catch (Exception ex)
            {
                new Log(nameof(ListarTagsExistentes)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
