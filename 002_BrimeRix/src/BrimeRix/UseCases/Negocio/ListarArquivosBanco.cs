/*
 * Looks up a non-deleted catalogue bank by code and returns its non-deleted file versions, ordered
 * by Ordem from lowest to highest. Each version also carries the creator's name. All users are
 * loaded once into a dictionary keyed by Oid, so each file's name lookup happens in memory. Any
 * exception is logged with its full text under the class name and returned as a failure carrying
 * only the message.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// As versoes salvas (ArquivoBanco nao excluidos) de um banco do catalogo, da mais antiga para a mais nova.
    /// </summary>
    public class ListarArquivosBanco
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
        }

        public class Output
        {
            public List<Arquivo> ArquivosBanco { get; set; }

            public class Arquivo
            {
                public int Ordem { get; set; }
                public string NomeArquivo { get; set; }
                public DateTime? CriadoEm { get; set; }
                public string CriadoPorNome { get; set; }
                public string Alteracao { get; set; }
            }
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext)
        {
            try
            {
                // Excluido null or 0 both count as not deleted; any other value hides the bank,
                // which then fails as not found.
                var banco = dbContext.Bancos.FirstOrDefault(b => b.Codigo == input.CodigoBanco && (b.Excluido == null || b.Excluido == 0));

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco de código {input.CodigoBanco} não encontrado");
                }

                // A bank with no live versions still succeeds, with an empty ArquivosBanco list.
                var arquivos = dbContext.ArquivosBancos
                    .Where(a => a.BancoId == banco.Id && (a.Excluido == null || a.Excluido == 0))
                    .OrderBy(a => a.Ordem)
                    .ToList();

                // A duplicate Oid makes ToDictionary throw, and that ends in the catch below as a
                // failure.
                var nomesUsuarios = dbContext.Usuarios.ToList().ToDictionary(u => u.Oid, u => u.Nome);

                // CriadoPorNome is null when the file has no CriadoPorId, when that Oid has no
                // Usuario row, or when the row's Nome is null.
                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    ArquivosBanco = arquivos.Select(a => new Output.Arquivo
                    {
                        Ordem = a.Ordem,
                        NomeArquivo = a.NomeArquivo,
                        CriadoEm = a.CriadoEm,
                        CriadoPorNome = a.CriadoPorId != null && nomesUsuarios.TryGetValue(a.CriadoPorId.Value, out var nome) ? nome : null,
                        Alteracao = a.DescricaoAlteracao,
                    }).ToList()
                });
            }
            catch (Exception ex)
            {
                new Log(nameof(ListarArquivosBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
