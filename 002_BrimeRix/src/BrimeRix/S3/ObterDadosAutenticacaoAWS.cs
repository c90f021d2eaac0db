/*
 * An empty BRIMERIX_AWS_SERVICE_URL makes CriarCliente connect to the AWS region named in
 * BRIMERIX_AWS_REGION; a value sends requests to that compatible service with path-style addresses
 * instead.
 */
using BrimeRix.Utils;

namespace BrimeRix.S3
{
    public class ObterDadosAutenticacaoAWS
    {
        /// <summary>
        /// Dados do S3 lidos das variaveis BRIMERIX_AWS_*
        /// </summary>
        public static DadosAutenticacaoAWS _() => new DadosAutenticacaoAWS
        {
            AccessKey = Env._("BRIMERIX_AWS_ACCESS_KEY"),
            SecretKey = Env._("BRIMERIX_AWS_SECRET_KEY"),
            Regiao = Env._("BRIMERIX_AWS_REGION"),
            Bucket = Env._("BRIMERIX_AWS_BUCKET"),
            ServiceURL = Env._("BRIMERIX_AWS_SERVICE_URL"),
        };
    }
}
