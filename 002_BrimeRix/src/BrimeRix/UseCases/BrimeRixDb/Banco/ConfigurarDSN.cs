/*
 * Registers an ODBC data source for a local database in the current user's registry in two steps:
 * the DSN key named after the database, holding driver, server address and database, then an entry
 * in the ODBC Data Sources list pointing that name at the SQL Server driver. Any exception comes
 * back as a failed result naming the DSN.
 */
using BrimeRix.Utils;
using ElleLia;
using Microsoft.Win32;

namespace BrimeRix.UseCases.BrimeRixDb.Banco
{
    /// <summary>
    /// Cria (ou atualiza) o DSN ODBC do usuario com o nome do banco, apontando para o SQL Server local
    /// </summary>
    public class ConfigurarDSN
    {
        public class Output
        {
        }

        public ResultadoOperacao<Output> _(DadosConexao dadosConexao, string nomeBanco)
        {
            // The Windows registry exists only there, so other systems get a failure before any
            // registry call.
            if (!OperatingSystem.IsWindows())
            {
                return ResultadoOperacao<Output>.Falha("DSNs ODBC existem apenas no Windows");
            }

            try
            {
                // CreateSubKey opens the key when it already exists, so a second run overwrites
                // the values instead of failing.
                using (var chave = Registry.CurrentUser.CreateSubKey($@"Software\ODBC\ODBC.INI\{nomeBanco}"))
                {
                    chave.SetValue("Driver", Path.Combine(Environment.SystemDirectory, "SQLSRV32.dll"));
                    chave.SetValue("Server", GetConnectionString._GetServerAddress(dadosConexao.Host, dadosConexao.Porta));
                    chave.SetValue("Database", nomeBanco);

                    // Without a user name the DSN uses Windows authentication; with one, only the
                    // name is stored as LastUser and no password is written.
                    if (string.IsNullOrEmpty(dadosConexao.Usuario))
                    {
                        chave.SetValue("Trusted_Connection", "Yes");
                    }
                    else
                    {
                        chave.SetValue("LastUser", dadosConexao.Usuario);
                    }
                }

                using (var fontes = Registry.CurrentUser.CreateSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
                {
                    fontes.SetValue(nomeBanco, "SQL Server");
                }

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao configurar o DSN {nomeBanco}: {ex.Message}");
            }
        }
    }
}
