/*
 * Copies a local database to a new name by delegating to ElleLia's CloneDatabase with the saved
 * host, port, user and password. Errors are logged with the full exception text under the class
 * name and returned as a failure carrying only the message.
 */
using BrimeRix.Logs;
using BrimeRix.Utils;
using ElleLia;

namespace BrimeRix.UseCases.SqlServer
{
    /// <summary>
    /// Duplica um banco local (ElleLia CloneDatabase: backup temporario e restauracao com o novo nome).
    /// </summary>
    public class ClonarBanco
    {
        public class Input
        {
            public string BancoOrigem { get; set; }
            public string BancoDestino { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, DadosConexao dadosConexao)
        {
            try
            {
                // Here the credentials come before the two database names, unlike the DoBackup and
                // DoRestore calls.
                new CloneDatabase().Execute(dadosConexao.Host, dadosConexao.Porta, dadosConexao.Usuario, dadosConexao.Senha,
                    input.BancoOrigem, input.BancoDestino);

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(ClonarBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
