/*
 * Runs the intranet login and S3 file commands through the CLI and checks their exit code, console
 * output and side effects. The login tests run inside a fresh user folder and read back the files
 * the command writes there through ArquivoDoUsuario. The S3 tests first upload an object with a
 * unique name through the AWS client built from ObterDadosAutenticacaoAWS, then run the command
 * and inspect the bucket directly. Chave reaches the deletion command's private key routine by
 * reflection, so the test can pass the same key the command checks.
 */
using System.Reflection;
using Amazon.S3.Model;
using BrimeRix.CLI.ExecucaoComandos;
using BrimeRix.S3;
using BrimeRix.Utils;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// B.2 (intranet login), B.17 and B.18 (S3 files) through the CLI.
/// </summary>
public class S3IntranetTests
{
    public S3IntranetTests() => Ambiente.Preparar();

    [Fact]
    public void LoginIntranet_salva_login_token_acesso_ao_catalogo_e_drive()
    {
        Ambiente.EmPastaDeUsuarioNova(_ =>
        {
            var (codigo, _) = Ambiente.Executar("loginIntranet", "-usuario", "bruno", "-senha", "bruno123", "-drive", "d");

            Assert.Equal(0, codigo);
            Assert.Contains("bruno123", File.ReadAllText(ArquivoDoUsuario.Caminho("login")));
            // The saved token must be a run of lowercase hex digits inside the JSON file.
            Assert.Matches("\"Token\": \"[0-9a-f]+\"", File.ReadAllText(ArquivoDoUsuario.Caminho("token")));
            Assert.Contains("\"d\"", File.ReadAllText(ArquivoDoUsuario.Caminho("drive")));
            var acesso = BrimeRix.CLI.ObterDadosDeAcessoBancoBrimeRixParaCLI._();
            Assert.Equal(Ambiente.Host, acesso.Host);
            Assert.Equal(Ambiente.Usuario, acesso.Usuario);
            // The expected database name comes from the BRIMERIX_DB_NAME environment variable, so
            // that variable has to be set in the test process.
            Assert.Equal(Environment.GetEnvironmentVariable("BRIMERIX_DB_NAME"), acesso.Banco);
        });
    }

    [Fact]
    public void LoginIntranet_com_senha_errada_nao_salva_nada()
    {
        Ambiente.EmPastaDeUsuarioNova(pasta =>
        {
            var (codigo, _) = Ambiente.Executar("loginIntranet", "-usuario", "ana", "-senha", "errada", "-drive", "c");

            // A wrong password still exits with 0. The only sign of the failure is that no
            // BrimeRix folder appears in the user folder.
            Assert.Equal(0, codigo);
            Assert.False(Directory.Exists(Path.Combine(pasta, "BrimeRix")));
        });
    }

    private static string EnviarArquivo(int tamanho)
    {
        var nome = Ambiente.NomeUnico("teste_") + ".zip";
        var aws = ObterDadosAutenticacaoAWS._();
        using var cliente = aws.CriarCliente();
        // The body is tamanho zero bytes, so only its size matters to the listing test. The async
        // upload is blocked on synchronously.
        cliente.PutObjectAsync(new PutObjectRequest
        {
            BucketName = aws.Bucket,
            Key = nome,
            InputStream = new MemoryStream(new byte[tamanho]),
            UseChunkEncoding = false
        }).GetAwaiter().GetResult();
        return nome;
    }

    private static bool ArquivoExiste(string nome)
    {
        var aws = ObterDadosAutenticacaoAWS._();
        using var cliente = aws.CriarCliente();
        // Prefix matching also returns longer keys that start with the same name, so the exact key
        // is compared afterwards. A null object list counts as empty.
        var resposta = cliente.ListObjectsV2Async(new ListObjectsV2Request { BucketName = aws.Bucket, Prefix = nome })
            .GetAwaiter().GetResult();
        return (resposta.S3Objects ?? new List<S3Object>()).Any(o => o.Key == nome);
    }

    [Fact]
    public void ListarArquivosS3_lista_tamanhos_e_total_e_grava_o_json()
    {
        var nome = EnviarArquivo(1234);

        var (codigo, saida) = Ambiente.Executar("listarArquivosS3", "-somenteZip", "true");

        Assert.Equal(0, codigo);
        Assert.Contains(nome + " - ", saida);
        Assert.Contains(" - 1234 bytes", saida);
        Assert.Contains("Total de espaço alocado pelos arquivos:", saida);
        // The substring starts at 23, the length of "Arquivo JSON salvo em: ". First throws if the
        // command printed no such line.
        var arquivoJson = saida.Split('\n').First(l => l.StartsWith("Arquivo JSON salvo em: ")).Substring(23).Trim();
        Assert.Contains($"\"NomeArquivo\": \"{nome}\"", File.ReadAllText(arquivoJson));
    }

    /// <summary>
    /// If the method is renamed or stops being private static, GetMethod returns null and Invoke
    /// throws.
    /// </summary>
    private static string Chave(string nomeArquivo) => (string)typeof(ExcluirArquivoS3)
        .GetMethod("ObterChaveCriptografada", BindingFlags.NonPublic | BindingFlags.Static)
        .Invoke(null, new object[] { nomeArquivo });

    [Fact]
    public void ExcluirArquivoS3_com_a_chave_da_hora_exclui_o_arquivo()
    {
        var nome = EnviarArquivo(10);

        var (codigo, saida) = Ambiente.Executar("excluirArquivoS3", "-nomeArquivo", nome, "-chave", Chave(nome));

        Assert.Equal(0, codigo);
        Assert.Contains($"Arquivo {nome} excluído com sucesso do S3.", saida);
        Assert.False(ArquivoExiste(nome));
    }

    [Fact]
    public void ExcluirArquivoS3_com_chave_errada_nao_exclui()
    {
        var nome = EnviarArquivo(10);

        // The key is computed for a different file name, so it cannot match. The exit code is
        // still 0, and the outcome shows only in the message and in the object staying in the
        // bucket.
        var (codigo, saida) = Ambiente.Executar("excluirArquivoS3", "-nomeArquivo", nome, "-chave", Chave("outro.zip"));

        Assert.Equal(0, codigo);
        Assert.Contains("Chave criptografada informada é inválida", saida);
        Assert.True(ArquivoExiste(nome));
    }
}
