namespace BrimeRix.Logs
{
    /// <summary>
    /// Log do BrimeRix: cada linha vai para o erro padrao com a hora e o nome de quem registrou
    /// </summary>
    public class Log
    {
        private readonly string nome;

        public Log(string nome)
        {
            this.nome = nome;
        }

        public void Info(string mensagem) => Escrever("INFO", mensagem);
        public void Debug(string mensagem) => Escrever("DEBUG", mensagem);
        public void Error(string mensagem) => Escrever("ERROR", mensagem);

        private void Escrever(string nivel, string mensagem) =>
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {nivel} [{nome}] {mensagem}");
    }
}
