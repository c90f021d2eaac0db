/*
 * Takes the zip downloaded from S3 and writes the .bak inside it to the given path; the zip is
 * closed when the method returns. A zip without a .bak, or any IO error, becomes a failed result
 * whose message names the zip.
 */
using System.IO.Compression;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.FS
{
    public class ExtrairBackup : IExtrairBackup
    {
        public class Input
        {
            /// <summary>
            /// Zip baixado do S3, que contem o .bak
            /// </summary>
            public string ArquivoZip { get; set; }

            /// <summary>
            /// Caminho onde o .bak sera gravado
            /// </summary>
            public string ArquivoBak { get; set; }
        }

        public class Output
        {
            public string ArquivoBak { get; set; }
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                using var zip = ZipFile.OpenRead(input.ArquivoZip);

                // The first entry whose name ends in .bak in any letter case is taken and the
                // others are ignored: a zip with notes.txt and base.BAK yields base.BAK.
                var entrada = zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".bak", StringComparison.OrdinalIgnoreCase));
                if (entrada == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Nenhum arquivo .bak encontrado em {input.ArquivoZip}");
                }

                // Passing true overwrites a file already at ArquivoBak.
                entrada.ExtractToFile(input.ArquivoBak, true);

                return ResultadoOperacao<Output>.Sucesso(new Output { ArquivoBak = input.ArquivoBak });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao extrair o backup de {input.ArquivoZip}: {ex.Message}");
            }
        }
    }
}
