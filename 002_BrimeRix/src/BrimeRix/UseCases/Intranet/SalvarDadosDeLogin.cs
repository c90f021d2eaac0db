/*
 * Writes the Input object, login and password together, through ArquivoDoUsuario under the name in
 * NomeArquivo, and turns any exception into a Falha; on success it returns an empty Output.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Intranet
{
    public class SalvarDadosDeLogin
    {
        public const string NomeArquivo = "login";

        public class Input
        {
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
                // The whole Input is passed, so both Login and Senha go into the saved data;
                // reading it back has to use the same NomeArquivo.
                ArquivoDoUsuario.Salvar(NomeArquivo, input);

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao salvar os dados de login: " + ex.Message);
            }
        }
    }
}
