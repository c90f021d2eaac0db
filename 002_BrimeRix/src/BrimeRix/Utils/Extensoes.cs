namespace BrimeRix
{
    public static class Extensoes
    {
        public static R Pipe<T, R>(this T valor, Func<T, R> funcao) => funcao(valor);

        public static void Pipe<T>(this T valor, Action<T> acao) => acao(valor);

        /// <summary>
        /// Remove os espacos do inicio e do fim de cada linha e do texto todo
        /// </summary>
        public static string AutoTrim(this string texto) =>
            string.Join("\n", texto.Split('\n').Select(linha => linha.Trim())).Trim();
    }
}
