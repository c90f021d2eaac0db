using System.Net.Http.Headers;
using BrimeRix.Utils;
using Newtonsoft.Json;

namespace BrimeRix.UseCases.Intranet
{
    public class ObterDadosDeAcessoNaIntranet
    {
        public class Input
        {
            public string Token { get; set; }
        }

        /// <summary>
        /// Acesso ao banco de dados do BrimeRix (o catalogo)
        /// </summary>
        public class Output
        {
            public string Host { get; set; }
            public string Usuario { get; set; }
            public string Senha { get; set; }
        }

        public async Task<ResultadoOperacao<Output>> _(Input input)
        {
            try
            {
                using var cliente = new HttpClient();
                cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", input.Token);

                using var resposta = await cliente.GetAsync(Env._("BRIMERIX_INTRANET_URL").TrimEnd('/') + "/api/brimerix/dados-acesso");
                resposta.EnsureSuccessStatusCode();

                // Os campos da intranet sao host, usuario e senha; o Newtonsoft casa os nomes sem diferenciar maiusculas
                return ResultadoOperacao<Output>.Sucesso(JsonConvert.DeserializeObject<Output>(await resposta.Content.ReadAsStringAsync()));
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao obter os dados de acesso na intranet: " + ex.Message);
            }
        }
    }
}
