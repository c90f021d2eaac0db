/*
 * Creates a catalog entry from a database on the local server. The public method checks the input
 * and that the local database exists, takes a new code from ObterProximoCodigoBanco and packs
 * everything into a Registro; _Registrar then does the backup and upload and inserts the rows. The
 * three events fire in the order backup, upload, registering, so a caller can show progress. The
 * code is taken before the backup, so a failure in a later step leaves that code spent and the
 * next bank gets the following one.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.UseCases.Negocio;
using BrimeRix.UseCases.SqlServer;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.BrimeRixDb.Banco
{
    /// <summary>
    /// Registra um banco local no catalogo: recusa entrada invalida com E0005, pega o proximo codigo,
    /// faz o backup, compacta e envia ao S3 (os mesmos passos de AlterarBanco) e grava o Banco e o seu
    /// primeiro ArquivoBanco (Ordem 1).
    /// </summary>
    public class CriarNovoBanco
    {
        /// <summary>
        /// Only the input refusals built by Recusar carry this code, letting callers tell bad input
        /// from other failures.
        /// </summary>
        public const string CODIGO_ERRO_DADOS_INVALIDOS = "E0005";

        /// <summary>
        /// Handlers are optional: each event is raised with a null check, so having no subscriber
        /// is fine.
        /// </summary>
        public event Action OnFazendoBackup;
        public event Action OnFazendoUpload;
        public event Action OnRegistrandoBanco;

        public class Input
        {
            public string NomeBancoLocal { get; set; }
            public string CodigoExterno { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public int OidUsuario { get; set; }
            /// <summary>
            /// When true, Nome is ignored and the new code becomes the name: code 17 gives the name
            /// 17.
            /// </summary>
            public bool UsarCodigoComoNome { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext, ObterProximoCodigoBanco obterProximoCodigoBanco, DadosConexao dadosConexao)
        {
            try
            {
                // Trimmed before the checks, so a name made only of spaces counts as empty.
                var nomeBancoLocal = input.NomeBancoLocal?.Trim();
                var nome = input.Nome?.Trim();

                if (string.IsNullOrEmpty(nomeBancoLocal))
                {
                    return Recusar("Informe o nome do banco local");
                }

                if (!input.UsarCodigoComoNome && string.IsNullOrEmpty(nome))
                {
                    return Recusar("Informe o nome do banco ou use o código como nome");
                }

                // The with expression checks a copy of the connection data pointed at the local
                // database; dadosConexao itself is passed on unchanged.
                if (!BancoExiste._(dadosConexao with { Banco = nomeBancoLocal }))
                {
                    return Recusar($"O banco local {nomeBancoLocal} não existe");
                }

                // If no code can be obtained, its error message is returned and no backup is made.
                var proximoCodigo = obterProximoCodigoBanco._(dbContext);
                if (proximoCodigo.Status == StatusOperacao.ERRO)
                {
                    return ResultadoOperacao<Output>.Falha(proximoCodigo.Erro.Mensagem);
                }

                var codigo = proximoCodigo.Resultado.Codigo;
                if (input.UsarCodigoComoNome)
                {
                    nome = codigo;
                }

                // A blank CodigoExterno is stored as null and any other value trimmed; Tags and
                // BancoPaiId are left unset, so a new bank has no tags and no parent.
                return _Registrar(new Registro
                {
                    Codigo = codigo,
                    Nome = nome,
                    Descricao = input.Descricao,
                    CodigoExterno = string.IsNullOrWhiteSpace(input.CodigoExterno) ? null : input.CodigoExterno.Trim(),
                    NomeBancoLocal = nomeBancoLocal,
                    DescricaoAlteracao = "Criação do banco",
                    OidUsuario = input.OidUsuario,
                }, dbContext, dadosConexao);
            }
            catch (Exception ex)
            {
                // The full exception goes to the log; the caller sees only its message.
                new Log(nameof(CriarNovoBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha($"Falha ao criar o banco: {ex.Message}");
            }
        }

        private static ResultadoOperacao<Output> Recusar(string mensagem) =>
            ResultadoOperacao<Output>.Falha(mensagem, CODIGO_ERRO_DADOS_INVALIDOS);

        /// <summary>
        /// O que entra no catalogo; CriarBancoFilho usa os mesmos passos com o banco pai.
        /// </summary>
        internal class Registro
        {
            public string Codigo { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public string CodigoExterno { get; set; }
            /// <summary>
            /// Set only by callers of _Registrar other than the public method here; from there they
            /// stay null.
            /// </summary>
            public string Tags { get; set; }
            public int? BancoPaiId { get; set; }
            public string NomeBancoLocal { get; set; }
            public string DescricaoAlteracao { get; set; }
            public int OidUsuario { get; set; }
        }

        /// <summary>
        /// Backup do banco local, zip e envio ao S3 (AlterarBanco._EnviarVersao) com a chave {codigo}_1.zip;
        /// depois o Banco e o seu ArquivoBanco de Ordem 1, cada um com o seu SaveChanges.
        /// </summary>
        internal ResultadoOperacao<Output> _Registrar(Registro registro, BrimeRixDBContext dbContext, DadosConexao dadosConexao)
        {
            // The first version always has Ordem 1, so code 17 gives the S3 key 17_1.zip.
            const int ordem = 1;
            var nomeArquivo = $"{registro.Codigo}_{ordem}.zip";

            OnFazendoBackup?.Invoke();
            // The callback hands _EnviarVersao a way to raise OnFazendoUpload itself.
            var backup = AlterarBanco._EnviarVersao(nomeArquivo, registro.NomeBancoLocal, dadosConexao, () => OnFazendoUpload?.Invoke());
            // If backup or upload fails nothing is written to the catalog, and OnRegistrandoBanco
            // never fires.
            if (backup.Status == StatusOperacao.ERRO)
            {
                return ResultadoOperacao<Output>.Falha(backup.Erro.Mensagem);
            }

            OnRegistrandoBanco?.Invoke();
            // Runs with the user's Oid before any row naming that user as creator is saved.
            GarantirUsuario._(dbContext, registro.OidUsuario);

            var banco = new DB.Models.Banco
            {
                Codigo = registro.Codigo,
                Nome = registro.Nome,
                Descricao = registro.Descricao,
                CodigoExterno = registro.CodigoExterno,
                Tags = registro.Tags,
                BancoPaiId = registro.BancoPaiId,
                CriadoPorId = registro.OidUsuario,
                Excluido = 0,
                BloquearCopia = 0,
                BloquearAlteracoes = 0,
            };
            dbContext.Bancos.Add(banco);
            // This first save fills banco.Id from the identity column, which ArquivoBanco needs as
            // BancoId. An exception in the second save leaves the Banco saved without its
            // ArquivoBanco.
            dbContext.SaveChanges();

            // VersaoBackupSqlServer comes from the result of the backup just sent.
            dbContext.ArquivosBancos.Add(new DB.Models.ArquivoBanco
            {
                BancoId = banco.Id,
                NomeArquivo = nomeArquivo,
                DescricaoAlteracao = registro.DescricaoAlteracao,
                CriadoPorId = registro.OidUsuario,
                Ordem = ordem,
                Excluido = 0,
                VersaoBackupSqlServer = backup.Resultado.VersaoSqlServer
            });
            dbContext.SaveChanges();

            new Log(nameof(CriarNovoBanco)).Info($"Banco {registro.Nome} (código {registro.Codigo}) registrado");

            return ResultadoOperacao<Output>.Sucesso(new Output());
        }
    }
}
