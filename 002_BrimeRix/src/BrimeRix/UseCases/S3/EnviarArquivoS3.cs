/*
 * Uploads a local file to the configured bucket under the given key. It waits synchronously on
 * PutObjectAsync and turns any exception into a failure that names the key.
 */
using Amazon.S3.Model;
using BrimeRix.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.S3
{
    public class EnviarArquivoS3
    {
        public class Input
        {
            /// <summary>
            /// Caminho local do arquivo a enviar
            /// </summary>
            public string CaminhoArquivo { get; set; }

            /// <summary>
            /// Chave do arquivo no bucket
            /// </summary>
            public string NomeArquivo { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, DadosAutenticacaoAWS dadosAutenticacaoAWS)
        {
            try
            {
                using var cliente = dadosAutenticacaoAWS.CriarCliente();
                // With FilePath set, the SDK reads the file itself. UseChunkEncoding false sends
                // the body without the SDK's chunked payload encoding.
                cliente.PutObjectAsync(new PutObjectRequest
                {
                    BucketName = dadosAutenticacaoAWS.Bucket,
                    Key = input.NomeArquivo,
                    FilePath = input.CaminhoArquivo,
                    UseChunkEncoding = false
                }).GetAwaiter().GetResult();

                // The empty output means only that the upload call completed without throwing.
                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao enviar o arquivo {input.NomeArquivo} para o S3: {ex.Message}");
            }
        }
    }
}
