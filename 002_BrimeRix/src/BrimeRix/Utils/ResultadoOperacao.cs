namespace BrimeRix.Utils
{
    /// <summary>
    /// Resultado de um caso de uso: o status, o erro quando houver e o resultado quando houver
    /// </summary>
    public class ResultadoOperacao<T>
    {
        public StatusOperacao Status { get; set; }
        public Erro Erro { get; set; }
        public T Resultado { get; set; }

        public static ResultadoOperacao<T> Sucesso(T resultado) => new() { Status = StatusOperacao.SUCESSO, Resultado = resultado };

        public static ResultadoOperacao<T> Falha(string mensagem, string codigoErro = null) => new() { Status = StatusOperacao.ERRO, Erro = new Erro { CodigoErro = codigoErro, Mensagem = mensagem } };

        /// <summary>
        /// Devolve o resultado, ou lanca uma excecao com a mensagem do erro
        /// </summary>
        public T RBang()
        {
            if (Status == StatusOperacao.ERRO)
            {
                throw new Exception(Erro?.Mensagem);
            }

            return Resultado;
        }
    }

    public class Erro
    {
        public string CodigoErro { get; set; }
        public string Mensagem { get; set; }
    }
}
