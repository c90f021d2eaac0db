using BrimeRix.Utils;

namespace BrimeRix.UseCases.Usuario
{
    public class ObterConfiguracoesDoUsuario
    {
        public const string NomeArquivo = "configuracoes";

        public class Configuracoes
        {
            public bool ManterBakAposRestaurar { get; set; }
        }

        /// <summary>
        /// Se o .bak deve ficar no disco depois da restauracao; false quando o usuario nao configurou
        /// </summary>
        public bool ManterBakAposRestaurar() =>
            ArquivoDoUsuario.Ler<Configuracoes>(NomeArquivo)?.ManterBakAposRestaurar ?? false;
    }
}
