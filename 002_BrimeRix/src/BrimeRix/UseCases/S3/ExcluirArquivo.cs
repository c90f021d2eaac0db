/*
 * Deletes one object from the bucket by key, fetching the AWS credentials itself rather than
 * receiving them as a parameter. Exceptions return their raw message as the failure.
 */
using Amazon.S3.Model;
using BrimeRix.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.S3
{
    public class ExcluirArquivo
    {
        public class Input
        {
            /// <summary>
            /// Chave do arquivo no bucket
            /// </summary>
            public string NomeArquivo { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                var dadosAutenticacaoAWS = ObterDadosAutenticacaoAWS._();

                using var cliente = dadosAutenticacaoAWS.CriarCliente();
                // S3 reports success even for a key that does not exist, so a success here does
                // not prove the object was there.
                cliente.DeleteObjectAsync(new DeleteObjectRequest
                {
                    BucketName = dadosAutenticacaoAWS.Bucket,
                    Key = input.NomeArquivo
                }).GetAwaiter().GetResult();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
