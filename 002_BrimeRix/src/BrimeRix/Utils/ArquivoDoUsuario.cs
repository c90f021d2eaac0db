using Newtonsoft.Json;

namespace BrimeRix.Utils
{
    /// <summary>
    /// O que o BrimeRix guarda para o usuario: arquivos JSON na pasta BrimeRix dos dados de aplicativo
    /// </summary>
    public static class ArquivoDoUsuario
    {
        public static string Caminho(string nome) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "BrimeRix", nome + ".json");

        public static void Salvar(string nome, object dados)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Caminho(nome)));
            File.WriteAllText(Caminho(nome), JsonConvert.SerializeObject(dados, Formatting.Indented));
        }

        /// <summary>
        /// Devolve null quando nada foi salvo com esse nome
        /// </summary>
        public static T Ler<T>(string nome) where T : class =>
            File.Exists(Caminho(nome)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(Caminho(nome))) : null;
    }
}
