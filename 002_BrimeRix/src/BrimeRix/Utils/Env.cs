namespace BrimeRix.Utils
{
    public static class Env
    {
        /// <summary>
        /// Valor da variavel de ambiente, ou null quando ela nao existe
        /// </summary>
        public static string _(string nome) => Environment.GetEnvironmentVariable(nome);
    }
}
