using System.IO.Compression;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.FS
{
    /// <summary>
    /// O inverso de ExtrairBackup: grava o .bak dentro de um zip
    /// </summary>
    public class CompactarBackup
    {
        public class Input
        {
            public string ArquivoBak { get; set; }
            public string ArquivoZip { get; set; }
        }

        public class Output
        {
            public string ArquivoZip { get; set; }
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                if (File.Exists(input.ArquivoZip))
                {
                    File.Delete(input.ArquivoZip);
                }

                using (var zip = ZipFile.Open(input.ArquivoZip, ZipArchiveMode.Create))
                {
                    // No Linux o caminho com "\" e um nome de arquivo so: a entrada leva o nome depois da ultima barra
                    var nomeEntrada = input.ArquivoBak.Substring(input.ArquivoBak.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    zip.CreateEntryFromFile(input.ArquivoBak, nomeEntrada, CompressionLevel.Optimal);
                }

                return ResultadoOperacao<Output>.Sucesso(new Output { ArquivoZip = input.ArquivoZip });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao compactar o backup {input.ArquivoBak}: {ex.Message}");
            }
        }
    }
}
