/*
 * Reports whether the database named in dadosConexao.Banco exists, by counting matching
 * sys.databases rows over a copy of the connection data pointed at master. There is no try/catch,
 * so connection and query errors propagate to the caller.
 */
using System.Data.SqlClient;
using BrimeRix.DB;

namespace BrimeRix.UseCases.SqlServer
{
    public class BancoExiste
    {
        /// <summary>
        /// Diz se o banco dadosConexao.Banco existe no servidor
        /// </summary>
        public static bool _(DadosConexao dadosConexao)
        {
            using var conexao = new SqlConnection(ObterStringConexao._(dadosConexao with { Banco = "master" }));
            conexao.Open();

            var comando = new SqlCommand("select count(*) from sys.databases where name = @nomeBanco", conexao);
            comando.Parameters.AddWithValue("@nomeBanco", dadosConexao.Banco);

            return Convert.ToInt32(comando.ExecuteScalar()) > 0;
        }
    }
}
