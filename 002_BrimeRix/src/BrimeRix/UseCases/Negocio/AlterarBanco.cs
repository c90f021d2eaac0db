/*
 * Saves a local SQL Server database as the next numbered version of a catalog bank. The bank must
 * exist, must not be deleted, must not have BloquearAlteracoes set, and must not be locked by
 * another user. _EnviarVersao then backs up the local database, zips it and uploads it to S3. Only
 * after a successful upload is the ArquivoBanco row added, so a failed backup, zip or upload
 * leaves the catalog unchanged.
 */
using BrimeRix.DB;
using BrimeRix.S3;
using BrimeRix.UseCases.BrimeRixDb;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.S3;
using BrimeRix.UseCases.SqlServer;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Salva um banco local como a nova versao (ArquivoBanco) de um banco do catalogo
    /// </summary>
    public class AlterarBanco : IAlterarBanco
    {
        /// <summary>
        /// Returned on both lock refusals so callers can tell them from other failures;
        /// ExecutarScriptDeFichaPAEmBanco forwards it through CodigoErro.
        /// </summary>
        public const string CODIGO_ERRO_BANCO_NAO_PODE_SER_ALTERADO = "E0009";

        public class Input
        {
            public string CodigoBanco { get; set; }
            public string NomeBancoLocal { get; set; }
            public string DescricaoAlteracao { get; set; }
            public int OidUsuario { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, BrimeRixDBContext dbContext, DadosConexao dadosConexao)
        {
            try
            {
                // A bank whose Excluido is neither null nor 0 is treated as if it did not exist.
                var banco = dbContext.Bancos
                    .Where(b => b.Codigo == input.CodigoBanco && (b.Excluido == null || b.Excluido == 0))
                    .FirstOrDefault();

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco {input.CodigoBanco} não encontrado");
                }

                if ((banco.BloquearAlteracoes ?? 0) != 0)
                {
                    return ResultadoOperacao<Output>.Falha(
                        $"O banco {banco.Codigo} não pode ser alterado", CODIGO_ERRO_BANCO_NAO_PODE_SER_ALTERADO);
                }

                // An unlocked bank (null) or one locked by the same user passes; only a lock held
                // by a different Oid refuses.
                if (banco.BloqueadoPorId != null && banco.BloqueadoPorId != input.OidUsuario)
                {
                    return ResultadoOperacao<Output>.Falha(
                        $"O banco {banco.Codigo} está bloqueado por outro usuário", CODIGO_ERRO_BANCO_NAO_PODE_SER_ALTERADO);
                }

                // The cast to int? makes Max return null for a bank with no versions, so the first
                // version gets 1. Versions 1, 2 and 5 give 6. Every ArquivosBancos row of the bank
                // is counted, including rows marked Excluido.
                var ordem = (dbContext.ArquivosBancos
                    .Where(a => a.BancoId == banco.Id)
                    .Max(a => (int?)a.Ordem) ?? 0) + 1;

                // The name is also the S3 key. For example, code B12 with ordem 3 gives B12_3.zip.
                var nomeArquivo = $"{banco.Codigo}_{ordem}.zip";
                // On failure only the message is passed on; the lock code is not set.
                var backup = _EnviarVersao(nomeArquivo, input.NomeBancoLocal, dadosConexao);
                if (backup.Status == StatusOperacao.ERRO)
                {
                    return ResultadoOperacao<Output>.Falha(backup.Erro.Mensagem);
                }

                // Runs before the row that sets CriadoPorId to this user is added.
                GarantirUsuario._(dbContext, input.OidUsuario);

                dbContext.ArquivosBancos.Add(new DB.Models.ArquivoBanco
                {
                    BancoId = banco.Id,
                    NomeArquivo = nomeArquivo,
                    DescricaoAlteracao = input.DescricaoAlteracao,
                    CriadoPorId = input.OidUsuario,
                    Ordem = ordem,
                    Excluido = 0,
                    VersaoBackupSqlServer = backup.Resultado.VersaoSqlServer
                });
                // This is the only write to the catalog. If it throws, the zip is already in S3
                // and the catch returns a Falha.
                dbContext.SaveChanges();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao salvar o banco {input.CodigoBanco}: {ex.Message}");
            }
        }

        /// <summary>
        /// Backup do banco local, zip e envio ao S3 com a chave nomeArquivo; aoEnviar avisa o envio.
        /// </summary>
        internal static ResultadoOperacao<FazerBackup.Output> _EnviarVersao(string nomeArquivo, string nomeBancoLocal, DadosConexao dadosConexao, Action aoEnviar = null)
        {
            // Paths are built by plain concatenation with the folder. For nomeArquivo B12_3.zip,
            // the backup is B12_3.bak and the zip is B12_3.zip, both in that folder.
            var pasta = DriveDeDiretorios.ObterPastaBrimeRix();
            var arquivoBak = pasta + Path.ChangeExtension(nomeArquivo, ".bak");
            var arquivoZip = pasta + nomeArquivo;

            // A backup failure is returned as-is, before any file is zipped or uploaded.
            var backup = new FazerBackup()._(new FazerBackup.Input
            {
                DadosConexao = dadosConexao,
                NomeBanco = nomeBancoLocal,
                ArquivoBak = arquivoBak
            });
            if (backup.Status == StatusOperacao.ERRO)
            {
                return backup;
            }

            var compactacao = new CompactarBackup()._(new CompactarBackup.Input
            {
                ArquivoBak = arquivoBak,
                ArquivoZip = arquivoZip
            });
            // The .bak is deleted right after compression, whether or not the compression
            // succeeded.
            File.Delete(arquivoBak);
            if (compactacao.Status == StatusOperacao.ERRO)
            {
                return ResultadoOperacao<FazerBackup.Output>.Falha(compactacao.Erro.Mensagem);
            }

            // Invoked only after a successful compression and just before the upload starts.
            aoEnviar?.Invoke();
            var envio = new EnviarArquivoS3()._(new EnviarArquivoS3.Input
            {
                CaminhoArquivo = arquivoZip,
                NomeArquivo = nomeArquivo
            }, ObterDadosAutenticacaoAWS._());
            // The zip is deleted after the upload attempt either way. On success the FazerBackup
            // result is returned, which is where the caller gets VersaoSqlServer.
            File.Delete(arquivoZip);
            return envio.Status == StatusOperacao.ERRO ? ResultadoOperacao<FazerBackup.Output>.Falha(envio.Erro.Mensagem) : backup;
        }
    }
}
