/*
 * Stores the host, login and password of the local server as a DadosConexao in the user's JSON
 * file. LerDadosConexaoSalvos reads the same file back through NomeArquivo. Porta and Banco are
 * left unset, and each save replaces the whole file.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.SqlServer
{
    public class SalvarDadosConexao
    {
        /// <summary>
        /// Shared with LerDadosConexaoSalvos; changing it makes previously saved data unreadable
        /// under the new name.
        /// </summary>
        public const string NomeArquivo = "conexao-local";

        public class Input
        {
            public string Host { get; set; }
            public string Login { get; set; }
            public string Senha { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                ArquivoDoUsuario.Salvar(NomeArquivo, new DadosConexao
                {
                    Host = input.Host,
                    Usuario = input.Login,
                    Senha = input.Senha
                });

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao salvar os dados da conexao local: " + ex.Message);
            }
        }
    }
}
