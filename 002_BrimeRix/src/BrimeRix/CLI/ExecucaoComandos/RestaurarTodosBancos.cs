/*
 * Restores every bank that BuscarBancos returns under the PodeSerCopiado filter, one after
 * another, into the local server. Each local database is named after the bank's code or name. A
 * failed status is printed and logged and the loop moves on, so it never reaches the caller. Only
 * an invalid identificador throws.
 */
using BrimeRix.DB;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.Negocio;
using BrimeRix.UseCases.S3;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class RestaurarTodosBancos
    {
        public void _(string identificador, bool somenteBancosQuePodemSerCopiados)
        {
            // This check runs before any database work, and the match is exact, so Codigo is
            // rejected.
            if (identificador != "codigo" && identificador != "nome")
                throw new IdentificadorInvalidoException();

            var log = new Logs.Log("RestaurarTodosBancos");
            using var dbContext = new ObterDBContext()._(ObterDadosDeAcessoBancoBrimeRixParaCLI._);

            List<UseCases.Negocio.BuscarBancos.Output.Banco> bancos = new BuscarBancos()._(dbContext, new()
            {
                PodeSerCopiado = somenteBancosQuePodemSerCopiados
            }).RBang().Bancos;

            foreach (var banco in bancos)
            {
                Console.WriteLine($"Restaurando banco codigo {banco.Codigo}, nome {banco.Nome}");

                // No progress handlers are attached here. One context is shared by all restores,
                // while the connection data is fetched anew for each bank.
                var ret = new RestaurarBanco()._(
                new RestaurarBanco.Input
                {
                    CodigoBanco = banco.Codigo,
                    NomeBancoLocal = identificador == "codigo" ? banco.Codigo : banco.Nome,
                },
                ObterDadosConexaoLocalParaCLI._(),
                dbContext,
                new BaixarArquivoS3(),
                new ExtrairBackup());

                if (ret.Status == Utils.StatusOperacao.ERRO)
                {
                    $"Erro ao restaurar banco codigo {banco.Codigo}, nome {banco.Nome}. Verifique os logs"
                        .Pipe(msg =>
                        {
                            Console.WriteLine(msg);
                            log.Error(msg);
                        });

                    // The full error object is written only to the log, not to the console.
                    log.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret.Erro));
                }
                else
                {
                    Console.WriteLine($"Banco codigo {banco.Codigo}, nome {banco.Nome} restaurado");
                }
            }
        }

        public class IdentificadorInvalidoException : Exception
        {
        }
    }
}
