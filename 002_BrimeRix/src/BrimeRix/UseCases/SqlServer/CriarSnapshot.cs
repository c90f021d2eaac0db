/*
 * Creates a database snapshot of NomeBanco through ElleLia's CreateSnapshot, copying the
 * DadosConexao fields into a DBConnectionData. Any exception becomes a failure that names the
 * database.
 */
using BrimeRix.Utils;
using ElleLia;

namespace BrimeRix.UseCases.SqlServer
{
    public class CriarSnapshot
    {
        public class Input
        {
            public string NomeBanco { get; set; }
        }

        public class Output
        {
        }

        /// <summary>
        /// Cria o snapshot &lt;NomeBanco&gt;_snapshot
        /// </summary>
        public ResultadoOperacao<Output> _(Input input, DadosConexao dadosConexao)
        {
            try
            {
                // Database is taken from Input.NomeBanco; any Banco already set in dadosConexao is
                // not used.
                new CreateSnapshot().Execute(new DBConnectionData
                {
                    Host = dadosConexao.Host,
                    Port = dadosConexao.Porta,
                    User = dadosConexao.Usuario,
                    Password = dadosConexao.Senha,
                    Database = input.NomeBanco
                });

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao criar o snapshot do banco {input.NomeBanco}: {ex.Message}");
            }
        }
    }
}
