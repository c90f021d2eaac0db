/*
 * Backs up a local database to a .bak file with ElleLia's DoBackup, then opens a master connection
 * to read which SQL Server release made the backup. Both steps share one try, so a backup that
 * succeeded is still reported as failed if the version query throws.
 */
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using BrimeRix.DB;
using BrimeRix.Utils;
using ElleLia;

namespace BrimeRix.UseCases.SqlServer
{
    public class FazerBackup : IFazerBackup
    {
        public class Input
        {
            public DadosConexao DadosConexao { get; set; }
            public string NomeBanco { get; set; }
            public string ArquivoBak { get; set; }
        }

        public class Output
        {
            public string ArquivoBak { get; set; }

            /// <summary>
            /// Ano da versao do SQL Server que fez o backup (ex.: 2019); null quando nao se sabe
            /// </summary>
            public int? VersaoSqlServer { get; set; }
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                var dadosConexao = input.DadosConexao;

                DoBackup.Execute(dadosConexao.Host, dadosConexao.Porta, input.NomeBanco, dadosConexao.Usuario, dadosConexao.Senha, input.ArquivoBak);

                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    ArquivoBak = input.ArquivoBak,
                    VersaoSqlServer = _ObterVersaoSqlServer(dadosConexao)
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao fazer o backup do banco {input.NomeBanco}: {ex.Message}");
            }
        }

        private static int? _ObterVersaoSqlServer(DadosConexao dadosConexao)
        {
            using var conexao = new SqlConnection(ObterStringConexao._(dadosConexao with { Banco = "master" }));
            conexao.Open();

            // A null result is replaced by an empty string, so the match simply fails and the
            // method returns null.
            var versao = new SqlCommand("select @@version", conexao).ExecuteScalar() as string ?? "";
            var match = Regex.Match(versao, "Microsoft SQL Server ([0-9]{4})");

            return match.Success ? int.Parse(match.Groups[1].Value) : null;
        }
    }
}
