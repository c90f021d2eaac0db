/*
 * Looks up one bank by code, name or external code and prints it as indented JSON. It returns
 * PARAMETROS_INVALIDOS when all three filters are empty, BANCO_NAO_ENCONTRADO when nothing
 * matches, and 0 otherwise.
 */
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using Newtonsoft.Json;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class ObterDadosBanco
    {
        public int _(string? codigo = null, string? nome = null, string codigoExterno = null)
        {
            if (string.IsNullOrEmpty(codigo) && string.IsNullOrEmpty(nome) && string.IsNullOrEmpty(codigoExterno))
            {
                Console.WriteLine("Informe o codigo, nome do banco ou codigo externo do banco");
                return CodigosErro.PARAMETROS_INVALIDOS;
            }

            using var dbContext = new ObterDBContext()._(ObterDadosDeAcessoBancoBrimeRixParaCLI._);
            // All three filters are passed as given, including the empty ones. When several banks
            // match, only the first in BuscarBancos' order is printed.
            var banco = new BuscarBancos()._(dbContext, new BuscarBancos.Input
            {
                CodigoBanco = codigo,
                NomeBanco = nome,
                CodigoExterno = codigoExterno,
            }).RBang().Bancos
            .FirstOrDefault();

            if (banco == null)
            {
                Console.WriteLine("Banco não encontrado");
                return CodigosErro.BANCO_NAO_ENCONTRADO;
            }

            Console.WriteLine(JsonConvert.SerializeObject(banco, Formatting.Indented));
            return 0;
        }
    }
}
