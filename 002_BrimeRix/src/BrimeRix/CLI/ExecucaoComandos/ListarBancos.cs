/*
 * Prints the whole BuscarBancos result as indented JSON. BuscarBancos is called with only a
 * context built from the BrimeRix access data.
 */
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using Newtonsoft.Json;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class ListarBancos
    {
        public void _()
        {
            var ret = new BuscarBancos()._(new ObterDBContext()._(ObterDadosDeAcessoBancoBrimeRixParaCLI._));

            Console.WriteLine(JsonConvert.SerializeObject(ret, Formatting.Indented));
        }
    }
}
