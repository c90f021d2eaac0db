/*
 * Checks ElleLia's argument parsing, duration formatting, and bak-path and server-address helpers
 * directly, with no database.
 */
using ElleLia;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// The rules ElleLia's jobs rest on that need no server.
/// </summary>
public class ElleLiaRegrasTests
{
    [Fact]
    public void ParseArguments_le_acao_chaves_e_valores()
    {
        var args = new[] { "backup", "--database=vendas", "--password=a=b", "--help" };

        // Only the first '=' splits a key from its value, and a key with no '=' maps to the empty
        // string. The action is the first argument, or empty when there are none, and a repeated
        // key throws.
        var argumentos = ParseArguments.GetArguments(args);

        Assert.Equal("backup", ParseArguments.GetAction(args));
        Assert.Equal("vendas", argumentos["database"]);
        Assert.Equal("a=b", argumentos["password"]);
        Assert.Equal("", argumentos["help"]);
        Assert.Equal("", ParseArguments.GetAction(new string[0]));
        Assert.Throws<ArgumentException>(() => ParseArguments.GetArguments(new[] { "--port=1", "--port=2" }));
    }

    [Theory]
    [InlineData(999, "999 ms")]
    [InlineData(59_999, "59 s")]
    [InlineData(125_000, "2 min 5 s")]
    [InlineData(3_725_000, "1 hour 2 min")]
    public void GetHumanReadableTime_usa_as_duas_maiores_unidades(long ms, string esperado)
    {
        // Only the two largest units are shown and anything smaller is dropped: 3,725,000 ms is 1
        // hour 2 min 5 s and prints as "1 hour 2 min", while 59,999 ms prints as "59 s".
        Assert.Equal(esperado, new GetHumanReadableTime().Execute(ms));
    }

    [Fact]
    public void DoRestore_pasta_do_bak_e_o_que_vem_antes_da_ultima_barra_invertida()
    {
        Assert.Equal(@"c:\temp\bancos", DoRestore._GetBakFileDirectoryPath(@"c:\temp\bancos\vendas.bak"));
    }

    [Fact]
    public void GetConnectionString_omite_a_porta_1433_e_mantem_as_outras()
    {
        // Port 1433, the SQL Server default, is left out; any other port follows the host after a
        // comma.
        Assert.Equal("db1", GetConnectionString._GetServerAddress("db1", "1433"));
        Assert.Equal("db1,14330", GetConnectionString._GetServerAddress("db1", "14330"));
    }

    [Fact]
    public void Program_help_imprime_o_uso()
    {
        var saida = new StringWriter();
        var anterior = Console.Out;
        Console.SetOut(saida);
        try
        {
            // --help prints the usage instead of running the action.
            typeof(CheckArguments).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "backup", "--help" } });
        }
        finally
        {
            Console.SetOut(anterior);
        }

        Assert.Contains("backup, restore ou clone", saida.ToString());
        Assert.DoesNotContain("acao: backup", saida.ToString());
    }
}
