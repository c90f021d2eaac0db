/*
 * Contract for ListarArquivosS3, taking input plus AWS authentication data and returning a
 * ResultadoOperacao.
 */
using BrimeRix.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.S3
{
    public interface IListarArquivosS3
    {
        ResultadoOperacao<ListarArquivosS3.Output> _(ListarArquivosS3.Input input, DadosAutenticacaoAWS dadosAutenticacaoAWS);
    }
}
