/*
 * Fetches the script text of one Ficha/PA from the intranet with a GET to BRIMERIX_INTRANET_URL,
 * authenticated as Bearer with the token from the intranet login, and wraps the reply body in a
 * ResultadoOperacao. A 404 becomes a not-found failure, while any other non-success status or
 * exception becomes a failure carrying the exception message.
 */
using System.Net;
using System.Net.Http.Headers;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Intranet
{
    public class BuscarScriptFichaPA : IBuscarScriptFichaPA
    {
        public class Input
        {
            public int NumeroFichaPA { get; set; }

            /// <summary>
            /// Token do login na intranet
            /// </summary>
            public string Token { get; set; }
        }

        public class Output
        {
            public string Script { get; set; }
        }

        /// <summary>
        /// Blocks on GetAsync and ReadAsStringAsync with GetAwaiter().GetResult(), so the calling
        /// thread waits for the whole request.
        /// </summary>
        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                using var cliente = new HttpClient();
                cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", input.Token);

                using var resposta = cliente
                    .GetAsync(Env._("BRIMERIX_INTRANET_URL").TrimEnd('/') + $"/api/fichapa/{input.NumeroFichaPA}/script")
                    .GetAwaiter().GetResult();

                // Checked before EnsureSuccessStatusCode so that a missing script gets its own
                // message instead of the HTTP exception text.
                if (resposta.StatusCode == HttpStatusCode.NotFound)
                {
                    return ResultadoOperacao<Output>.Falha($"Script da Ficha/PA {input.NumeroFichaPA} não encontrado na intranet");
                }

                resposta.EnsureSuccessStatusCode();

                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    Script = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult()
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao buscar o script da Ficha/PA {input.NumeroFichaPA}: {ex.Message}");
            }
        }
    }
}
