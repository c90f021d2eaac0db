/*
 * Looks up the bank by code, cleans the given tag list and overwrites the bank's Tags text in one
 * save; a missing bank is a failure.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb.Banco.Tags
{
    /// <summary>
    /// Troca as tags de um banco do catalogo. Cada tag e aparada; vazias e repetidas saem. Sao
    /// guardadas separadas por virgula.
    /// </summary>
    public class EditarTags
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
            public string[] Tags { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext)
        {
            try
            {
                // Deleted banks, with Excluido other than null or 0, are not found, so their tags
                // cannot be edited.
                var banco = dbContext.Bancos.FirstOrDefault(b => b.Codigo == input.CodigoBanco && (b.Excluido == null || b.Excluido == 0));

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco de código {input.CodigoBanco} não encontrado");
                }

                // A null array counts as empty. For example, the tags a with a leading space, b
                // with a trailing space, a, an empty one and null give a,b; Distinct is
                // case-sensitive, so A and a both stay.
                var tags = (input.Tags ?? Array.Empty<string>())
                    .Select(t => t?.Trim())
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Distinct()
                    .ToList();

                // An empty list stores null rather than an empty text, and ListarTagsExistentes
                // skips null.
                banco.Tags = tags.Count > 0 ? string.Join(",", tags) : null;
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(EditarTags)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
