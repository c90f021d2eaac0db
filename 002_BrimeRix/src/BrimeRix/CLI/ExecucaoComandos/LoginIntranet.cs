using BrimeRix.UseCases.Intranet;
using BrimeRix.UseCases.BrimeRixDb;
using BrimeRix.UseCases.Negocio;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class LoginIntranet
    {
        /// <summary>
        /// Blocks on the async login. When the login is not valid, nothing is saved and nothing is
        /// printed.
        /// </summary>
        public void _(string usuario, string senha, string drive)
        {
            var ret = new FazerLogin()._(new FazerLogin.Input
            {
                Usuario = usuario,
                Senha = senha,
            });

            ret.Wait();

            var resultado = ret.Result.RBang();

            // Order matters here. The token comes from the login result, is saved, and is then
            // needed to fetch the database access data that is saved next. The drive is stored
            // last.
            if (resultado.Valido)
            {
                // Salva os dados de login para que o usuario nao precise digitar novamente
                new SalvarDadosDeLogin()._(new SalvarDadosDeLogin.Input
                {
                    Login = usuario,
                    Senha = senha,
                }).RBang();

                // Salva o token
                new SalvarToken()._(new SalvarToken.Input
                {
                    Token = resultado.Token
                }).RBang();

                // Obtem os dados de acesso ao banco de dados disponiveis na intranet
                var retDadosDeAcesso = new ObterDadosDeAcessoNaIntranet()._(new ObterDadosDeAcessoNaIntranet.Input
                {
                    Token = resultado.Token
                });
                retDadosDeAcesso.Wait();

                var dadosDeAcesso = retDadosDeAcesso.Result.RBang();

                // Salva os dados de acesso ao banco de dados
                new SalvarDadosDeAcessoBancoBrimeRix()._(new SalvarDadosDeAcessoBancoBrimeRix.Input
                {
                    Host = dadosDeAcesso.Host,
                    Login = dadosDeAcesso.Usuario,
                    Senha = dadosDeAcesso.Senha
                });

                // Salva o drive dos diretorios do brimerix
                DriveDeDiretorios.Salvar(drive);
            }
        }
    }
}
