using ElleLia;

namespace BrimeRix.DB
{
    public class ObterStringConexao
    {
        /// <summary>
        /// A string de conexao do ElleLia, sem criptografia: o Microsoft.Data.SqlClient do EF a exige por padrao
        /// </summary>
        public static string Obter(string host, string usuario, string senha, string porta, string banco) =>
            GetConnectionString.Execute(host, porta, usuario, senha, banco) + "; Encrypt=False";

        public static string _(DadosConexao dadosConexao) =>
            Obter(dadosConexao.Host, dadosConexao.Usuario, dadosConexao.Senha, dadosConexao.Porta, dadosConexao.Banco ?? "master");
    }
}
