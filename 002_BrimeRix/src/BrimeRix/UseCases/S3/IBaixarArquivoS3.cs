/*
 * Contract for BaixarArquivoS3, taking input plus AWS authentication data.
 */
using BrimeRix.S3;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.S3;

public interface IBaixarArquivoS3
{
    public ResultadoOperacao<BaixarArquivoS3.Output> _(BaixarArquivoS3.Input input, DadosAutenticacaoAWS dadosAutenticacaoAWS);
}
