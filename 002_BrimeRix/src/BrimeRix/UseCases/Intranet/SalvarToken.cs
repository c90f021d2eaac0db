/*
 * Writes the Input holding the token through ArquivoDoUsuario under the name in NomeArquivo,
 * returning an empty Output on success and a Falha with the exception message otherwise.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Intranet
{
    public class SalvarToken
    {
        public const string NomeArquivo = "token";

        public class Input
        {
            public string Token { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                ArquivoDoUsuario.Salvar(NomeArquivo, input);

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao salvar o token: " + ex.Message);
            }
        }
    }
}
