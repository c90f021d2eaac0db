/*
 * Connection settings record whose port defaults to "1433" when null or empty; Copiar builds a
 * copy through the full constructor.
 */
namespace BrimeRix
{
    public record DadosConexao
    {
        private string porta;

        public DadosConexao() { }

        /// <summary>
        /// Reads Porta through its getter, so an empty source port becomes "1433" in the copy.
        /// </summary>
        public static DadosConexao Copiar(DadosConexao connectionData) => new DadosConexao(connectionData.Host, connectionData.Usuario, connectionData.Senha, connectionData.Banco, connectionData.Porta);
        public DadosConexao(string host, string usuario, string senha, string banco, string porta)
        {
            this.Host = host;
            this.Usuario = usuario;
            this.Senha = senha;
            this.Banco = banco;

            this.Porta = string.IsNullOrEmpty(porta) ? "1433" : porta;
        }

        public string Host { get; set; }
        public string Usuario { get; set; }
        public string Banco { get; set; }
        public string Senha { get; set; }
        /// <summary>
        /// The setter stores null or empty as given, and the getter substitutes "1433" on each
        /// read.
        /// </summary>
        public string Porta { get => string.IsNullOrEmpty(this.porta) ? "1433" : this.porta; set => this.porta = value; }
    }
}
