/*
 * Tells whether a named database is in the RESTORING state by reading state_desc from
 * sys.databases. A name with no row makes ExecuteScalar return null, so the result is false rather
 * than a failure.
 */
using System.Data.SqlClient;
using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.SqlServer
{
    public class BancoEstaEmEstadoRestoring
    {
        public class Input
        {
            public DadosConexao DadosConexao { get; set; }
            public string NomeBanco { get; set; }
        }

        public class Output
        {
            public bool EstaEmEstadoRestoring { get; set; }
        }

        public ResultadoOperacao<Output> _(Input input)
        {
            try
            {
                // The connection goes to master because a database that is still restoring cannot
                // be opened directly.
                using var conexao = new SqlConnection(ObterStringConexao._(input.DadosConexao with { Banco = "master" }));
                conexao.Open();

                var comando = new SqlCommand("select state_desc from sys.databases where name = @nomeBanco", conexao);
                comando.Parameters.AddWithValue("@nomeBanco", input.NomeBanco);

                var estado = comando.ExecuteScalar() as string;

                // The comparison is exact and case-sensitive against RESTORING.
                return ResultadoOperacao<Output>.Sucesso(new Output
                {
                    EstaEmEstadoRestoring = estado == "RESTORING"
                });
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
