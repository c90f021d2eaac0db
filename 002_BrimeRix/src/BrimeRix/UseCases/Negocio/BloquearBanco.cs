using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Bloqueia um banco do catalogo para o usuario: enquanto ele o tiver, ninguem mais salva versoes dele.
    /// </summary>
    public class BloquearBanco
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
            public int OidUsuario { get; set; }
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

                // Bloquear de novo o que ja e seu nao muda nada; o bloqueio de outro usuario e mantido.
                if (banco.BloqueadoPorId != null && banco.BloqueadoPorId != input.OidUsuario)
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {banco.Nome} já está bloqueado por outro usuário");
                }

                GarantirUsuario._(dbContext, input.OidUsuario);
                banco.BloqueadoPorId = input.OidUsuario;
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(BloquearBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
