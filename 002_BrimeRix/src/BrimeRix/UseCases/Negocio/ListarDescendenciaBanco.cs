/*
 * Loads every bank and user of the catalog into memory, finds the requested bank by its code among
 * the non-deleted ones, and climbs its parent links to the root. It then walks the tree depth
 * first with an explicit stack, so each bank is listed before its descendants. The parent and
 * children dictionaries are built once from that single load and serve both steps. Any exception
 * is logged and returned as a failure.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// A familia de um banco: sobe pelo BancoPaiId ate o primeiro ancestral e lista a arvore dele inteira,
    /// cada banco seguido dos seus filhos (mais antigos primeiro). Ordem e a geracao (1 = o ancestral).
    /// Bancos excluidos entram, marcados como Excluido.
    /// </summary>
    public class ListarDescendenciaBanco
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
        }

        public class Output
        {
            public List<ItemGeracaoBanco> BancosFamilia { get; set; }

            public class ItemGeracaoBanco
            {
                public int Ordem { get; set; }
                public string Nome { get; set; }
                public DateTime? CriadoEm { get; set; }
                public string CriadoPor { get; set; }
                public bool Excluido { get; set; }
            }
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext)
        {
            try
            {
                // O catalogo e pequeno: a arvore e montada em memoria, sem consultas recursivas.
                var bancos = dbContext.Bancos.ToList();
                // Only a non-deleted bank can start the search, though its deleted relatives are
                // still listed.
                var banco = bancos.FirstOrDefault(b => b.Codigo == input.CodigoBanco && (b.Excluido == null || b.Excluido == 0));

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco de código {input.CodigoBanco} não encontrado");
                }

                var porId = bancos.ToDictionary(b => b.Id);
                var raiz = banco;
                // The climb stops at a parent id missing from the catalog or at a bank already
                // seen. For example, with A whose parent is B and B whose parent is A, starting at
                // A gives root B.
                var visitados = new HashSet<int> { raiz.Id };
                while (raiz.BancoPaiId != null && porId.TryGetValue(raiz.BancoPaiId.Value, out var pai) && visitados.Add(pai.Id))
                {
                    raiz = pai;
                }

                // A null CriadoEm sorts before any date, and Id breaks ties between equal dates.
                var filhos = bancos.Where(b => b.BancoPaiId != null)
                    .GroupBy(b => b.BancoPaiId.Value)
                    .ToDictionary(g => g.Key, g => g.OrderBy(b => b.CriadoEm).ThenBy(b => b.Id).ToList());
                var nomesUsuarios = dbContext.Usuarios.ToList().ToDictionary(u => u.Oid, u => u.Nome);

                var familia = new List<Output.ItemGeracaoBanco>();
                var pilha = new Stack<(DB.Models.Banco Banco, int Geracao)>();
                var incluidos = new HashSet<int>();
                pilha.Push((raiz, 1));

                while (pilha.Count > 0)
                {
                    var (atual, geracao) = pilha.Pop();
                    // Under a parent cycle, the walk can push the root again; skipping banks
                    // already listed ends the loop.
                    if (!incluidos.Add(atual.Id)) continue;

                    familia.Add(new Output.ItemGeracaoBanco
                    {
                        Ordem = geracao,
                        Nome = atual.Nome,
                        CriadoEm = atual.CriadoEm,
                        CriadoPor = atual.CriadoPorId != null && nomesUsuarios.TryGetValue(atual.CriadoPorId.Value, out var nome) ? nome : null,
                        Excluido = atual.Excluido == 1,
                    });

                    if (filhos.TryGetValue(atual.Id, out var filhosAtual))
                    {
                        // Empilhados do mais novo para o mais antigo, para que o mais antigo saia primeiro.
                        for (var i = filhosAtual.Count - 1; i >= 0; i--)
                        {
                            // Example: root R has children C1 (older) and C2, so C2 is pushed
                            // first. The list comes out R(1), C1(2), the descendants of C1, then
                            // C2(2).
                            pilha.Push((filhosAtual[i], geracao + 1));
                        }
                    }
                }

                return ResultadoOperacao<Output>.Sucesso(new Output { BancosFamilia = familia });
            }
            catch (Exception ex)
            {
                new Log(nameof(ListarDescendenciaBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
