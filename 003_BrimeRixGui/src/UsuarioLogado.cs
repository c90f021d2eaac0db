/*
 * Logs in to the intranet with the credentials stored in the user's file and caches the resulting
 * Oid and token for the rest of the GUI, such as the token ObterDBContextGui sends. Every failure
 * throws before the cache is set, so the next call tries again.
 */
using System;
using BrimeRix.UseCases.Intranet;
using BrimeRix.Utils;
using BrimeRixGui.Utils;

namespace BrimeRixGui
{
    /// <summary>
    /// The user logged in with the login the CLI's loginIntranet saved.
    /// </summary>
    public class UsuarioLogado
    {
        /// <summary>
        /// One lock guards the cache, so two threads calling at the same time cause a single login.
        /// </summary>
        private static readonly object trava = new object();
        private static UsuarioLogado usuario;

        public int Oid { get; private set; }
        public string Token { get; private set; }

        /// <summary>
        /// Logs in once with the saved login; later calls return the same user.
        /// </summary>
        public static UsuarioLogado Obter()
        {
            lock (trava)
            {
                if (usuario != null)
                {
                    return usuario;
                }

                var login = ArquivoDoUsuario.Ler<SalvarDadosDeLogin.Input>(SalvarDadosDeLogin.NomeArquivo);

                if (login == null)
                {
                    throw new Exception("Nenhum login salvo. Faça login com o comando loginIntranet do BrimeRix.");
                }

                // Sincrono.Aguardar lets this blocking call run even on the UI thread; RBang turns
                // a failed request into an exception.
                var resultado = Sincrono.Aguardar(() => new FazerLogin()._(new FazerLogin.Input
                {
                    Usuario = login.Login,
                    Senha = login.Senha
                })).RBang();

                if (!resultado.Valido)
                {
                    throw new Exception("O login salvo não é mais válido. Faça login com o comando loginIntranet do BrimeRix.");
                }

                usuario = new UsuarioLogado
                {
                    Oid = resultado.Oid,
                    Token = resultado.Token
                };

                return usuario;
            }
        }
    }
}
