/*
 * Lists every object in the configured bucket by following continuation tokens until S3 stops
 * marking the listing as truncated. Each object is mapped to its key, last-modified time and size.
 * Input carries nothing; all pages are collected into one list that is returned at the end.
 */
using Amazon.S3.Model;
using BrimeRix.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.S3
{
    public class ListarArquivosS3 : IListarArquivosS3
    {
        public class Input
        {
        }

        public class Output
        {
            public List<registro> Arquivos { get; set; }
        }

        /// <summary>
        /// DataCriacao holds the object's LastModified time, which is not necessarily when it was
        /// first created.
        /// </summary>
        public class registro
        {
            public string NomeArquivo { get; set; }
            public DateTime? DataCriacao { get; set; }
            public long Tamanho { get; set; }
        }

        public ResultadoOperacao<Output> _(Input input, DadosAutenticacaoAWS dadosAutenticacaoAWS)
        {
            try
            {
                using var cliente = dadosAutenticacaoAWS.CriarCliente();
                var arquivos = new List<registro>();
                var requisicao = new ListObjectsV2Request { BucketName = dadosAutenticacaoAWS.Bucket };

                // O S3 devolve no maximo 1000 objetos por pagina
                ListObjectsV2Response resposta;
                do
                {
                    resposta = cliente.ListObjectsV2Async(requisicao).GetAwaiter().GetResult();

                    // A page with a null S3Objects adds nothing instead of throwing.
                    arquivos.AddRange((resposta.S3Objects ?? new List<S3Object>()).Select(o => new registro
                    {
                        NomeArquivo = o.Key,
                        DataCriacao = o.LastModified,
                        Tamanho = o.Size
                    }));

                    // Each request resumes from the previous page's token. For 2500 objects that
                    // means three calls returning 1000, 1000 and 500, with the last not truncated.
                    // A null or false IsTruncated ends the loop.
                    requisicao.ContinuationToken = resposta.NextContinuationToken;
                } while (resposta.IsTruncated == true);

                return ResultadoOperacao<Output>.Sucesso(new Output { Arquivos = arquivos });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
