/*
 * Deletes one file from S3 only when the caller's key matches a key derived from the file name and
 * the current local hour. A wrong key prints a message and returns an empty string. An error from
 * ExcluirArquivo throws, and success returns a confirmation text.
 */
using System;
using BrimeRix.UseCases.S3;
using BrimeRix.Utils;

namespace BrimeRix.CLI.ExecucaoComandos;

public class ExcluirArquivoS3
{
    public string _(string nomeArquivo, string chave)
    {
        if (string.IsNullOrEmpty(nomeArquivo) || string.IsNullOrEmpty(chave))
            throw new ArgumentException("Nome do arquivo e chave não podem ser nulos ou vazios.");

        var chaveCriptografada = ObterChaveCriptografada(nomeArquivo);
        if (chaveCriptografada != chave)
        {
            Console.WriteLine("Chave criptografada informada é inválida: " + chave);

            return "";
        }

        Console.WriteLine("Excluindo arquivo " + nomeArquivo + " do S3...");
        var excluirArquivoS3 = new ExcluirArquivo();
        var excluirArquivoS3Input = new ExcluirArquivo.Input
        {
            NomeArquivo = nomeArquivo
        };

        var ret = excluirArquivoS3._(excluirArquivoS3Input);
        if (ret.Erro != null)
        {
            throw new Exception("Erro ao excluir arquivos S3: " + ret.Erro.Mensagem);
        }

        Console.WriteLine("Arquivo " + nomeArquivo + " excluído com sucesso do S3.");

        return "Arquivo excluído com sucesso.";
    }


    private static string ObterChaveCriptografada(string nomeArquivo)
    {
        // The key uses local time, so it only matches during the hour in which it was generated.
        var agora = DateTime.Now;
        var textoBase = agora.ToString("ddMMyyyy_HH") + nomeArquivo;

        // DayOfWeek runs from Sunday 0 to Saturday 6, so each character shifts by 3 to 9. On a
        // Wednesday the shift is 6, so '0' (0x30) becomes '6' (0x36).
        var deslocamento = ((int)agora.DayOfWeek + 3);
        var textoDeslocado = new System.Text.StringBuilder();
        foreach (var ch in textoBase)
        {
            textoDeslocado.Append((char)(ch + deslocamento));
        }

        // Each byte becomes two uppercase hex digits and the dashes are removed, so 0x36 gives 36.
        // The bytes depend on Encoding.Default.
        var hex = new System.Text.StringBuilder(BitConverter.ToString(System.Text.Encoding.Default.GetBytes(textoDeslocado.ToString()))
            .Replace("-", ""));


        return hex.ToString();
    }
}
