namespace BrimeRix.UseCases.DataLog
{
    /// <summary>
    /// Entrada e saida de ILogData
    /// </summary>
    public class LogData
    {
        public class Input
        {
            public int? OidUsuario { get; set; }
            public string Mensagem { get; set; }
        }

        public class Output
        {
        }
    }
}
