using BrimeRix.DB;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.DataLog
{
    /// <summary>
    /// Registra uma linha na tabela LogData do catalogo
    /// </summary>
    public class LogData : ILogData
    {
        public class Input
        {
            public int? OidUsuario { get; set; }
            public string Mensagem { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext, DadosConexao dadosConexao)
        {
            try
            {
                dbContext.LogDatas.Add(new DB.Models.LogData
                {
                    CriadoEm = DateTime.Now,
                    UsuarioId = input.OidUsuario,
                    Mensagem = input.Mensagem
                });
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha("Falha ao registrar o log: " + ex.Message);
            }
        }
    }
}
