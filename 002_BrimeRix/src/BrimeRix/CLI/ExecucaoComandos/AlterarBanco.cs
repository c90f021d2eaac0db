/*
 * Command handler that finds a bank by name in the BrimeRix database and applies a described
 * change to it through the business AlterarBanco use case. It returns a process exit code: 0 on
 * success, 8 when no bank matches, and FALHA_AO_SALVAR_BANCO after printing the error.
 */
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using BrimeRix.Utils;

namespace BrimeRix.CLI.ExecucaoComandos;

public class AlterarBanco
{
    public int _(string nomeBanco, string descricaoAlteracao)
    {
        var oidUsuario = 228638497;
        var dadosConexao = ObterDadosConexaoLocalParaCLI._();
        // A method group, not a call: ObterDBContext invokes it, and because it throws when no
        // data are saved, the environment-variable fallback there is not reached.
        var dadosDeAcessoDb = ObterDadosDeAcessoBancoBrimeRixParaCLI._;
        var dbContext = new ObterDBContext()._(dadosDeAcessoDb);

        var output = new BuscarBancos()._(
            dbContext,
            new BuscarBancos.Input()
            {
                NomeBanco = nomeBanco
            })
            .RBang();

        // Uses the first bank returned; null when the search found none.
        var codBanco = output.Bancos.FirstOrDefault()?.Codigo;
        
        if (codBanco == null)
        {
            System.Console.WriteLine("Banco não encontrado");
            return 8;
        }

        var resultado = new BrimeRix.UseCases.Negocio.AlterarBanco()._(
            new BrimeRix.UseCases.Negocio.AlterarBanco.Input()
            {
                NomeBancoLocal = nomeBanco,
                DescricaoAlteracao = $"Atualização automática de base de dados \n {descricaoAlteracao}",
                OidUsuario = oidUsuario,
                CodigoBanco = codBanco
            },
            dbContext,
            dadosConexao);

        if (resultado.Status == StatusOperacao.SUCESSO)
        {
            return 0;
        }

        System.Console.WriteLine(
            resultado.Erro.Mensagem);
        return CodigosErro.FALHA_AO_SALVAR_BANCO;
    }
}
