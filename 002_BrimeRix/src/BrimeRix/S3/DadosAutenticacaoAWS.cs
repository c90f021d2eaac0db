using Amazon;
using Amazon.S3;

namespace BrimeRix.S3
{
    /// <summary>
    /// Chaves, regiao e bucket do S3 onde ficam os arquivos dos bancos
    /// </summary>
    public class DadosAutenticacaoAWS
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string Regiao { get; set; }
        public string Bucket { get; set; }

        /// <summary>
        /// Endereco de um servico compativel com o S3; quando informado, o cliente usa enderecos no estilo caminho
        /// </summary>
        public string ServiceURL { get; set; }

        public AmazonS3Client CriarCliente()
        {
            var config = new AmazonS3Config();

            if (string.IsNullOrEmpty(ServiceURL))
            {
                config.RegionEndpoint = RegionEndpoint.GetBySystemName(Regiao);
            }
            else
            {
                config.ServiceURL = ServiceURL;
                config.ForcePathStyle = true;
                config.AuthenticationRegion = Regiao;
            }

            return new AmazonS3Client(AccessKey, SecretKey, config);
        }
    }
}
