/*
 * Restores the newest non-deleted file version of a catalogue bank into the local SQL Server under
 * NomeBancoLocal. The steps run in a fixed order: find the bank, pick its highest Ordem file,
 * download the zip into the BrimeRix folder, extract a .bak beside it, restore with DoRestore,
 * then optionally delete the .bak and configure a DSN. Each event fires just before its stage, so
 * a caller can show progress. A step reporting ERRO stops the flow and returns that step's
 * message. Exceptions become a failure prefixed with the bank code.
 */
using BrimeRix.DB;
using BrimeRix.S3;
using BrimeRix.UseCases.BrimeRixDb;
using BrimeRix.UseCases.BrimeRixDb.Banco;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.S3;
using BrimeRix.Utils;
using ElleLia;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Baixa a versao mais nova de um banco do catalogo e a restaura no SQL Server local
    /// </summary>
    public class RestaurarBanco
    {
        /// <summary>
        /// This class always passes 1 and 1 as the two int arguments of both progress events.
        /// </summary>
        public event Action<int, int> OnBaixandoArquivo;
        public event Action<int, int> OnDescompactandoArquivo;
        public event Action OnRestaurandoBackup;
        public event Action OnFinalizado;
        /// <summary>
        /// Receives the full path of the .bak that was just deleted.
        /// </summary>
        public event Action<string> OnArquivoBakExcluido;

        public class Input
        {
            public string CodigoBanco { get; set; }
            public string NomeBancoLocal { get; set; }
            public bool ExcluirBakAposRestauracao { get; set; }
            /// <summary>
            /// When true and the .bak is already on disk, extraction is skipped and that existing
            /// file is restored; the zip is still downloaded first.
            /// </summary>
            public bool NaoExtrairSeArquivoBakExistir { get; set; }
            public bool ConfigurarDSN { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, DadosConexao dadosConexao, BrimeRixDBContext dbContext,
            IBaixarArquivoS3 baixarArquivoS3, IExtrairBackup extrairBackup)
        {
            try
            {
                var banco = dbContext.Bancos
                    .Where(b => b.Codigo == input.CodigoBanco && (b.Excluido == null || b.Excluido == 0))
                    .FirstOrDefault();

                if (banco == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco {input.CodigoBanco} não encontrado");
                }

                // Descending Ordem with FirstOrDefault takes the newest version; with Ordem 1, 2
                // and 3 live, version 3 is restored.
                var arquivo = dbContext.ArquivosBancos
                    .Where(a => a.BancoId == banco.Id && (a.Excluido == null || a.Excluido == 0))
                    .OrderByDescending(a => a.Ordem)
                    .FirstOrDefault();

                if (arquivo == null)
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {banco.Codigo} não tem arquivos");
                }

                var pasta = DriveDeDiretorios.ObterPastaBrimeRix();
                // The folder is concatenated without Path.Combine, so it must already end in a
                // separator. For example, NomeArquivo x.zip gives <pasta>x.zip here and
                // <pasta>x.bak on the next line.
                var arquivoZip = pasta + arquivo.NomeArquivo;
                var arquivoBak = pasta + Path.GetFileNameWithoutExtension(arquivo.NomeArquivo) + ".bak";

                OnBaixandoArquivo?.Invoke(1, 1);
                var download = baixarArquivoS3._(new BaixarArquivoS3.Input
                {
                    NomeArquivo = arquivo.NomeArquivo,
                    CaminhoDestino = arquivoZip
                }, ObterDadosAutenticacaoAWS._());
                if (download.Status == StatusOperacao.ERRO)
                {
                    return ResultadoOperacao<Output>.Falha(download.Erro.Mensagem);
                }

                if (!(input.NaoExtrairSeArquivoBakExistir && File.Exists(arquivoBak)))
                {
                    OnDescompactandoArquivo?.Invoke(1, 1);
                    var extracao = extrairBackup._(new ExtrairBackup.Input
                    {
                        ArquivoZip = arquivoZip,
                        ArquivoBak = arquivoBak
                    });
                    if (extracao.Status == StatusOperacao.ERRO)
                    {
                        return ResultadoOperacao<Output>.Falha(extracao.Erro.Mensagem);
                    }
                }

                OnRestaurandoBackup?.Invoke();
                // DoRestore returns no status; a failure during the restore reaches the caller
                // only as an exception caught below.
                DoRestore.Execute(dadosConexao.Host, dadosConexao.Porta, input.NomeBancoLocal, dadosConexao.Usuario,
                    dadosConexao.Senha, arquivoBak);

                if (input.ExcluirBakAposRestauracao)
                {
                    // Only the .bak is removed; the downloaded zip stays in the folder.
                    File.Delete(arquivoBak);
                    OnArquivoBakExcluido?.Invoke(arquivoBak);
                }

                if (input.ConfigurarDSN)
                {
                    // A DSN failure is returned after the restore has already completed, so the
                    // local database exists even though the result is Falha.
                    var dsn = new ConfigurarDSN()._(dadosConexao, input.NomeBancoLocal);
                    if (dsn.Status == StatusOperacao.ERRO)
                    {
                        return ResultadoOperacao<Output>.Falha(dsn.Erro.Mensagem);
                    }
                }

                // Fires only when every earlier step succeeded.
                OnFinalizado?.Invoke();

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                return ResultadoOperacao<Output>.Falha($"Falha ao restaurar o banco {input.CodigoBanco}: {ex.Message}");
            }
        }
    }
}
