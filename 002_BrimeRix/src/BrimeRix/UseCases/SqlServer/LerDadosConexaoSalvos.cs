/*
 * Reads the local connection data that SalvarDadosConexao wrote, using the same NomeArquivo. A
 * missing file is a success with a null DadosConexao; an unreadable file or invalid JSON becomes a
 * failure.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.SqlServer
{
    public class LerDadosConexaoSalvos
    {
        public class Output
        {
            /// <summary>
            /// Null quando a conexao local ainda nao foi configurada
            /// </summary>
            public DadosConexao DadosConexao { get; set; }
        }

        public ResultadoOperacao<Output> _()
        {
            try
            {
                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    DadosConexao = ArquivoDoUsuario.Ler<DadosConexao>(SalvarDadosConexao.NomeArquivo)
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao ler os dados da conexao local: " + ex.Message);
            }
        }
    }
}
