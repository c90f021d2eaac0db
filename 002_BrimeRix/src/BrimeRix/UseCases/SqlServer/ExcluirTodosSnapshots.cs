/*
 * Drops every database snapshot on the server, not only those of one database. Snapshots are found
 * as sys.databases rows with a source_database_id. Names are read first and the reader is disposed
 * before any drop, because the same connection cannot run another command while a reader is open.
 * A failure midway leaves the earlier snapshots already dropped.
 */
using System.Data.SqlClient;
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.SqlServer
{
    public class ExcluirTodosSnapshots
    {
        public class Input
        {
            public DadosConexao DadosConexao { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                using var conexao = new SqlConnection(ObterStringConexao._(input.DadosConexao with { Banco = "master" }));
                conexao.Open();

                // Snapshots sao os bancos que tem um banco de origem
                var snapshots = new List<string>();
                using (var leitor = new SqlCommand("select name from sys.databases where source_database_id is not null", conexao).ExecuteReader())
                {
                    while (leitor.Read())
                    {
                        snapshots.Add(leitor.GetString(0));
                    }
                }

                foreach (var snapshot in snapshots)
                {
                    // Same bracket quoting with doubled ] as for any identifier built into SQL
                    // text.
                    new SqlCommand($"drop database [{snapshot.Replace("]", "]]")}]", conexao).ExecuteNonQuery();
                }

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao excluir os snapshots: " + ex.Message);
            }
        }
    }
}
