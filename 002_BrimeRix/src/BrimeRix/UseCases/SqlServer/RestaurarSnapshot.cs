/*
 * Reverts a database to a named snapshot from a master connection. The database is first set to
 * single-user with immediate rollback, so other sessions cannot block the restore. The restore
 * itself may run for up to an hour. The finally block sets multi-user again even when the restore
 * throws, so the database is not left locked to one session.
 */
using System.Data.SqlClient;
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.SqlServer
{
    public class RestaurarSnapshot
    {
        public class Input
        {
            /// <summary>
            /// Conexao com Banco = o banco a restaurar
            /// </summary>
            public DadosConexao DadosConexao { get; set; }
            public string NomeSnapshot { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                // The name is bracket-quoted with ] doubled, because ALTER and RESTORE take the
                // database name as an identifier, not as a parameter.
                var banco = $"[{input.DadosConexao.Banco.Replace("]", "]]")}]";

                using var conexao = new SqlConnection(ObterStringConexao._(input.DadosConexao with { Banco = "master" }));
                conexao.Open();

                // A restauracao exige o banco sem outras sessoes
                new SqlCommand($"alter database {banco} set single_user with rollback immediate", conexao).ExecuteNonQuery();
                try
                {
                    // O nome do snapshot nao pode ser parametro aqui: vai como texto com ' dobrado
                    new SqlCommand($"restore database {banco} from database_snapshot = '{input.NomeSnapshot.Replace("'", "''")}'", conexao)
                    {
                        // 3600 seconds, one hour, replaces SqlCommand's default of 30 seconds,
                        // which a large restore can exceed.
                        CommandTimeout = 3600
                    }.ExecuteNonQuery();
                }
                finally
                {
                    new SqlCommand($"alter database {banco} set multi_user", conexao).ExecuteNonQuery();
                }

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
