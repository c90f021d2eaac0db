/*
 * Downloads one object from the configured S3 bucket into a local file, creating the destination
 * folder first. The GetObject call is waited on synchronously, and the response stream is copied
 * into the file at CaminhoDestino. Any exception becomes a failure that names the object key.
 */
using Amazon.S3.Model;
using BrimeRix.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.S3
{
    public class BaixarArquivoS3 : IBaixarArquivoS3
    {
        public class Input
        {
            /// <summary>
            /// Chave do arquivo no bucket
            /// </summary>
            public string NomeArquivo { get; set; }

            /// <summary>
            /// Caminho local onde o arquivo sera gravado
            /// </summary>
            public string CaminhoDestino { get; set; }
        }

        public class Output
        {
            public string CaminhoArquivo { get; set; }
        }

        public ResultadoOperacao<Output> _(Input input, DadosAutenticacaoAWS dadosAutenticacaoAWS)
        {
            try
            {
                // Directory.CreateDirectory also creates any missing parent folders of the
                // destination.
                var pasta = new FileInfo(input.CaminhoDestino).DirectoryName;
                if (!Directory.Exists(pasta))
                {
                    Directory.CreateDirectory(pasta);
                }

                using var cliente = dadosAutenticacaoAWS.CriarCliente();
                using var resposta = cliente.GetObjectAsync(new GetObjectRequest
                {
                    BucketName = dadosAutenticacaoAWS.Bucket,
                    Key = input.NomeArquivo
                }).GetAwaiter().GetResult();

                // File.Create truncates an existing file at that path, so downloading again
                // replaces the earlier copy.
                using (var arquivo = File.Create(input.CaminhoDestino))
                {
                    resposta.ResponseStream.CopyTo(arquivo);
                }

                // The output only echoes CaminhoDestino back to the caller.
                return ResultadoOperacao<Output>.Sucesso(new Output { CaminhoArquivo = input.CaminhoDestino });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao baixar o arquivo {input.NomeArquivo} do S3: {ex.Message}");
            }
        }
    }
}
