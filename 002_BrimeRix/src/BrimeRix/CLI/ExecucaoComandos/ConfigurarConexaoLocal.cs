/*
 * Stores the given host, user and password through SalvarDadosConexao, with usuario becoming
 * Login, as the local SQL Server connection.
 */
namespace BrimeRix.CLI.ExecucaoComandos;

using BrimeRix.UseCases.SqlServer;

public class ConfigurarConexaoLocal
{
    public void _(string host, string usuario, string senha)
    {
        var output = new SalvarDadosConexao()._(new SalvarDadosConexao.Input()
        {
            Host = host,
            Login = usuario,
            Senha = senha
        });

        output.RBang();
    }
}
