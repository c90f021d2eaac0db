/*
 * Drops a local database in two steps: it first ends the database's sessions with
 * KillAllDBSessions, then runs DROP DATABASE from a master connection. Errors are returned as a
 * failure that names the database.
 */
using System.Data.SqlClient;
using BrimeRix.DB;
using BrimeRix.Utils;
using ElleLia;

namespace BrimeRix.UseCases.SqlServer
{
    public class ExcluirBancoLocal
    {
        public class Input
        {
            public DadosConexao DadosConexao { get; set; }
            public string NomeBanco { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                var dadosConexao = input.DadosConexao;

                // Sessoes abertas no banco impedem o drop
                KillAllDBSessions.Execute(dadosConexao.Host, dadosConexao.Porta, input.NomeBanco, dadosConexao.Usuario, dadosConexao.Senha);

                using var conexao = new SqlConnection(ObterStringConexao._(dadosConexao with { Banco = "master" }));
                conexao.Open();
                // The name is wrapped in brackets with any ] doubled, so a]b becomes [a]]b] and
                // cannot close the identifier early.
                new SqlCommand($"drop database [{input.NomeBanco.Replace("]", "]]")}]", conexao).ExecuteNonQuery();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao excluir o banco {input.NomeBanco}: {ex.Message}");
            }
        }
    }
}
