using BrimeRix.DB;
using BrimeRix.UseCases.Intranet;
using BrimeRixGui.Utils;

namespace BrimeRixGui
{
    public class ObterDBContextGui
    {
        /// <summary>
        /// Opens the catalog with the access data the intranet gives for the logged user's token;
        /// the catalog's name comes from BRIMERIX_DB_NAME.
        /// </summary>
        public BrimeRixDBContext Executar()
        {
            var token = UsuarioLogado.Obter().Token;

            var dadosDeAcesso = Sincrono.Aguardar(() => new ObterDadosDeAcessoNaIntranet()._(new ObterDadosDeAcessoNaIntranet.Input
            {
                Token = token
            })).RBang();

            return new ObterDBContext()._(() => new ObterDBContext.DadosDeAcesso
            {
                Host = dadosDeAcesso.Host,
                Banco = BrimeRix.Utils.Env._("BRIMERIX_DB_NAME"),
                Usuario = dadosDeAcesso.Usuario,
                Senha = dadosDeAcesso.Senha
            });
        }
    }
}
