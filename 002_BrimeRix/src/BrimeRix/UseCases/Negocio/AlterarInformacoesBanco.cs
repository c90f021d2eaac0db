/*
 * Looks up a non-deleted bank by code, refuses when another user holds its lock, and overwrites
 * its name and description with a single SaveChanges. Unexpected exceptions are logged in full and
 * only their message is returned.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Troca o nome e a descricao de um banco do catalogo. Recusa um banco bloqueado por outro usuario.
    /// </summary>
    public class AlterarInformacoesBanco
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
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

                // Passes when the bank is unlocked or locked by the same user; BloquearAlteracoes
                // is not consulted.
                if (banco.BloqueadoPorId != null && banco.BloqueadoPorId != input.OidUsuario)
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {banco.Nome} está bloqueado por outro usuário");
                }

                // Both fields are assigned as given, so a null Nome or Descricao in Input is
                // written as null.
                banco.Nome = input.Nome;
                banco.Descricao = input.Descricao;
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(AlterarInformacoesBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
