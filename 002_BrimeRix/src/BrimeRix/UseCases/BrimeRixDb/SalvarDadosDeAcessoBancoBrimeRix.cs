/*
 * Writes host, login and password to the user file named by NomeArquivo, which
 * ObterDadosDeAcessoBancoBrimeRixSalvos reads back. Input is also the file's shape, so renaming
 * its properties changes what that reader finds. Exceptions become a failed result.
 */
using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb
{
    public class SalvarDadosDeAcessoBancoBrimeRix
    {
        public const string NomeArquivo = "acesso-banco-brimerix";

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
                ArquivoDoUsuario.Salvar(NomeArquivo, input);

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao salvar os dados de acesso ao banco do BrimeRix: " + ex.Message);
            }
        }
    }
}
