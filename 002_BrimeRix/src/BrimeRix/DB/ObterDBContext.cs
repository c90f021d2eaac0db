using Microsoft.EntityFrameworkCore;

namespace BrimeRix.DB;

public class ObterDBContext
{
    /// <summary>
    /// Access data come from the callback when given, otherwise from the BRIMERIX_DB_* environment
    /// variables. A callback returning null also falls back to the environment.
    /// </summary>
    public BrimeRixDBContext _(Func<DadosDeAcesso>? obterDadosDeAcesso = null)
    {
        var dadosDeAcesso = obterDadosDeAcesso?.Invoke() ?? new DadosDeAcesso
        {
            Host = Utils.Env._("BRIMERIX_DB_HOST"),
            Banco = Utils.Env._("BRIMERIX_DB_NAME"),
            Usuario = Utils.Env._("BRIMERIX_DB_USER"),
            Senha = Utils.Env._("BRIMERIX_DB_PASSWORD"),
        };

        // The port is fixed at 1433 regardless of the access data.
        var stringConexao = DB.ObterStringConexao.Obter(
            dadosDeAcesso.Host,
            dadosDeAcesso.Usuario,
            dadosDeAcesso.Senha,
            "1433",
            dadosDeAcesso.Banco);

        return new BrimeRixDBContext(new DbContextOptionsBuilder<BrimeRixDBContext>()
                .UseSqlServer(stringConexao)
                .EnableDetailedErrors(true)
                .EnableSensitiveDataLogging(true)
                .Options)
            .SetarStringConexao(stringConexao);
    }

    public class DadosDeAcesso
    {
        public string Host { get; set; }
        public string Banco { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }
}
