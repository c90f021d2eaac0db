/*
 * Lists catalog banks with their creator, lock holder and parent, applying optional filters. The
 * exact filters and the copy filter run in the database. The result is ordered by code and loaded
 * into memory, and the partial, case-insensitive code and name search is then applied to that
 * list. Each row is then mapped to Output.Banco, turning numeric flags into booleans and the
 * comma-separated Tags into an array.
 */
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Bancos do catalogo (os excluidos ficam de fora), com os filtros informados
    /// </summary>
    public class BuscarBancos
    {
        /// <summary>
        /// All filters are optional and combine with AND. CodigoAproximado and NomeAproximado
        /// combine with each other by OR. Exact filters are skipped when null or empty, but the
        /// approximate ones are skipped only when null, so an empty string matches every bank.
        /// </summary>
        public class Input
        {
            public string CodigoBanco { get; set; }
            public string NomeBanco { get; set; }
            public string CodigoExterno { get; set; }

            /// <summary>
            /// Parte do codigo; junto com NomeAproximado, basta um dos dois bater
            /// </summary>
            public string CodigoAproximado { get; set; }

            /// <summary>
            /// Parte do nome; junto com CodigoAproximado, basta um dos dois bater
            /// </summary>
            public string NomeAproximado { get; set; }

            /// <summary>
            /// Somente os bancos sem BloquearCopia
            /// </summary>
            public bool PodeSerCopiado { get; set; }
        }

        public class Output
        {
            public List<Banco> Bancos { get; set; }

            public class Banco
            {
                public string Codigo { get; set; }
                public string Nome { get; set; }
                public string CriadoPor { get; set; }
                public string Descricao { get; set; }
                public string CodigoExterno { get; set; }
                public string[] Tags { get; set; }
                public bool BloquearAlteracoes { get; set; }
                public bool BloquearCopia { get; set; }
                public DateTime? DataCriacao { get; set; }
                public DateTime? DataAtualizacao { get; set; }

                /// <summary>
                /// Null quando o banco nao esta bloqueado
                /// </summary>
                public DadosBloqueio DadosBloqueio { get; set; }

                /// <summary>
                /// Null quando o banco nao foi copiado de outro
                /// </summary>
                public BancoPai BancoPai { get; set; }
            }

            /// <summary>
            /// OidUsuario always comes from the bank's BloqueadoPorId; NomeUsuario is null when no
            /// Usuarios row has that Oid.
            /// </summary>
            public class DadosBloqueio
            {
                public string NomeUsuario { get; set; }
                public int OidUsuario { get; set; }
            }

            /// <summary>
            /// The parent is joined without the Excluido filter, so a deleted parent still shows
            /// here.
            /// </summary>
            public class BancoPai
            {
                public string Nome { get; set; }
                public string Codigo { get; set; }
                public string CodigoExterno { get; set; }
            }
        }

        /// <summary>
        /// A null input becomes an empty Input, which returns every non-deleted bank ordered by
        /// code.
        /// </summary>
        public ResultadoOperacao<Output> _(BrimeRixDBContext dbContext, Input input = null)
        {
            try
            {
                input = input ?? new Input();

                // Each join is a left join through DefaultIfEmpty, so a bank with no creator, lock
                // holder or parent still appears with null in that slot. The int? casts let the
                // nullable foreign keys be compared with the keys.
                var consulta =
                    from banco in dbContext.Bancos
                    join criador in dbContext.Usuarios on banco.CriadoPorId equals (int?)criador.Oid into criadores
                    from criador in criadores.DefaultIfEmpty()
                    join bloqueador in dbContext.Usuarios on banco.BloqueadoPorId equals (int?)bloqueador.Oid into bloqueadores
                    from bloqueador in bloqueadores.DefaultIfEmpty()
                    join pai in dbContext.Bancos on banco.BancoPaiId equals (int?)pai.Id into pais
                    from pai in pais.DefaultIfEmpty()
                    where banco.Excluido == null || banco.Excluido == 0
                    select new { Banco = banco, Criador = criador, Bloqueador = bloqueador, Pai = pai };

                if (!string.IsNullOrEmpty(input.CodigoBanco))
                    consulta = consulta.Where(x => x.Banco.Codigo == input.CodigoBanco);

                if (!string.IsNullOrEmpty(input.NomeBanco))
                    consulta = consulta.Where(x => x.Banco.Nome == input.NomeBanco);

                if (!string.IsNullOrEmpty(input.CodigoExterno))
                    consulta = consulta.Where(x => x.Banco.CodigoExterno == input.CodigoExterno);

                // Null and 0 both count as copyable.
                if (input.PodeSerCopiado)
                    consulta = consulta.Where(x => x.Banco.BloquearCopia == null || x.Banco.BloquearCopia == 0);

                // ToList runs the query; everything after this works on the list in memory.
                var linhas = consulta.OrderBy(x => x.Banco.Codigo).ToList();

                // A busca aproximada (parte do codigo ou do nome, sem diferenciar maiusculas) e feita aqui
                if (input.CodigoAproximado != null || input.NomeAproximado != null)
                {
                    // A null Codigo or Nome is read as an empty string. For example, with
                    // CodigoAproximado 12 and NomeAproximado vendas, a bank coded B120 named
                    // Compras passes on the code alone.
                    linhas = linhas.Where(x =>
                            (input.CodigoAproximado != null && (x.Banco.Codigo ?? "").Contains(input.CodigoAproximado, StringComparison.OrdinalIgnoreCase)) ||
                            (input.NomeAproximado != null && (x.Banco.Nome ?? "").Contains(input.NomeAproximado, StringComparison.OrdinalIgnoreCase)))
                        .ToList();
                }

                // Tags "a, b,,c " becomes ["a","b","c"], and null becomes an empty array. Any
                // non-zero flag maps to true. DadosBloqueio is built only when BloqueadoPorId is
                // set, and BancoPai only when the parent row was found.
                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    Bancos = linhas.Select(x => new Output.Banco
                    {
                        Codigo = x.Banco.Codigo,
                        Nome = x.Banco.Nome,
                        CriadoPor = x.Criador?.Nome,
                        Descricao = x.Banco.Descricao,
                        CodigoExterno = x.Banco.CodigoExterno,
                        Tags = (x.Banco.Tags ?? "")
                            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                        BloquearAlteracoes = (x.Banco.BloquearAlteracoes ?? 0) != 0,
                        BloquearCopia = (x.Banco.BloquearCopia ?? 0) != 0,
                        DataCriacao = x.Banco.CriadoEm,
                        DataAtualizacao = x.Banco.AtualizadoEm,
                        DadosBloqueio = x.Banco.BloqueadoPorId == null ? null : new Output.DadosBloqueio
                        {
                            NomeUsuario = x.Bloqueador?.Nome,
                            OidUsuario = x.Banco.BloqueadoPorId.Value
                        },
                        BancoPai = x.Pai == null ? null : new Output.BancoPai
                        {
                            Nome = x.Pai.Nome,
                            Codigo = x.Pai.Codigo,
                            CodigoExterno = x.Pai.CodigoExterno
                        }
                    }).ToList()
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao buscar os bancos: " + ex.Message);
            }
        }
    }
}
