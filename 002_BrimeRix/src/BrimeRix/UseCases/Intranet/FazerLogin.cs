/*
 * Logs in to the intranet by posting the user and password as JSON to /api/login and reading token
 * and oid from the JSON reply. A 401 is returned as a successful operation with Valido false, so
 * callers can tell a refused login from a failure to reach or read the intranet, which comes back
 * as Falha.
 */
using System.Net;
using System.Text;
using BrimeRix.Utils;
using Newtonsoft.Json;

namespace BrimeRix.UseCases.Intranet
{
    public class FazerLogin
    {
        public class Input
        {
            public string Usuario { get; set; }
            public string Senha { get; set; }
        }

        public class Output
        {
            /// <summary>
            /// False quando a intranet recusa o usuario ou a senha
            /// </summary>
            public bool Valido { get; set; }
            public string Token { get; set; }
            public int Oid { get; set; }
        }

        public async Task<ResultadoOperacao<Output>> _(Input input)
        {
            try
            {
                using var cliente = new HttpClient();
                // The member names usuario and senha are written as the JSON keys, since
                // Newtonsoft keeps property names as they are by default.
                var corpo = JsonConvert.SerializeObject(new LoginRequest { usuario = input.Usuario, senha = input.Senha });

                // TrimEnd('/') means a base URL written with a trailing slash still yields a
                // single slash before api/login.
                using var resposta = await cliente.PostAsync(
                    Env._("BRIMERIX_INTRANET_URL").TrimEnd('/') + "/api/login",
                    new StringContent(corpo, Encoding.UTF8, "application/json"));

                if (resposta.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return ResultadoOperacao<Output>.Sucesso(new Output { Valido = false });
                }

                // Any status that is neither 401 nor 2xx throws here and returns through the catch
                // as a Falha.
                resposta.EnsureSuccessStatusCode();

                var login = JsonConvert.DeserializeObject<LoginResponse>(await resposta.Content.ReadAsStringAsync());

                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    Valido = true,
                    Token = login.token,
                    Oid = login.oid
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao fazer login na intranet: " + ex.Message);
            }
        }
    }
}
