using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Exclui um banco do catalogo: ele fica marcado como Excluido e deixa de aparecer nas buscas.
    /// Os arquivos no S3 ficam onde estao. (O banco local e excluido por SqlServer.ExcluirBancoLocal.)
    /// </summary>
    public class ExcluirBanco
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

                banco.Excluido = 1;
                dbContext.SaveChanges();

                new Log(nameof(ExcluirBanco)).Info($"Banco {banco.Nome} (código {banco.Codigo}) excluído");

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(ExcluirBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
