/*
 * Looks up a non-deleted bank by code, refuses when another user holds its lock, finds the version
 * by file name within that bank and overwrites its description with a single SaveChanges.
 * Unexpected exceptions are logged in full with ToString, and only their message is returned.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Troca a descricao da alteracao de uma versao (ArquivoBanco) de um banco. Recusa quando o banco
    /// esta bloqueado por outro usuario.
    /// </summary>
    public class AlterarInformacoesArquivoBanco
    {
        public class Input
        {
            public string CodigoBanco { get; set; }
            public string NomeArquivo { get; set; }
            public string Alteracao { get; set; }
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

                // A null lock or one held by the same user passes. BloquearAlteracoes is not
                // checked here, so a description can still be changed on such a bank.
                if (banco.BloqueadoPorId != null && banco.BloqueadoPorId != input.OidUsuario)
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {banco.Nome} está bloqueado por outro usuário");
                }

                // The version lookup filters only by bank and NomeArquivo, not by Excluido.
                var arquivo = dbContext.ArquivosBancos.FirstOrDefault(a => a.BancoId == banco.Id && a.NomeArquivo == input.NomeArquivo);

                if (arquivo == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Arquivo {input.NomeArquivo} do banco {banco.Nome} não encontrado");
                }

                // Assigned as given, so a null Alteracao is written as null.
                arquivo.DescricaoAlteracao = input.Alteracao;
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(AlterarInformacoesArquivoBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
