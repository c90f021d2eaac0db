using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb
{
    /// <summary>
    /// O drive onde ficam os diretorios do BrimeRix ({drive}:\BrimeRix\...)
    /// </summary>
    public class DriveDeDiretorios
    {
        public const string NomeArquivo = "drive";

        public class Dados
        {
            public string Drive { get; set; }
        }

        public static void Salvar(string drive)
        {
            ArquivoDoUsuario.Salvar(NomeArquivo, new Dados { Drive = drive });
        }

        /// <summary>
        /// Pasta {drive}:\BrimeRix\ do drive salvo no login; c quando nenhum foi salvo
        /// </summary>
        public static string ObterPastaBrimeRix()
        {
            var drive = ArquivoDoUsuario.Ler<Dados>(NomeArquivo)?.Drive ?? "c";

            return $@"{drive}:\BrimeRix\";
        }
    }
}
