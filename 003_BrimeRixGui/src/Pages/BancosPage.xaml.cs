/*
 * Lists the stored banks in a grid and runs the actions each row offers: edit, save, delete,
 * clone, download, files, script, lock and unlock. AtualizarListaBancos is the one path that
 * refills the grid, and almost every action calls it again when its dialog finishes or its use
 * case returns. Each row's buttons are turned on and off from its lock owner, its own copy and
 * change flags, and MainWindow.VersaoEhAtual. Typed searches go through FiltrarBancos, which
 * queries on a background task and hands the result to the UI thread through Dispatcher. A newer
 * search cancels the token of the one before it.
 */
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using BrimeRixGui.Utils;
using BrimeRixGui.Windows;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrimeRixGui.Pages;

public partial class BancosPage : Page
{
    /// <summary>
    /// Static, so every BancosPage instance shares it. The grid's selection handler sets it, and so
    /// does a reload that leaves exactly one row.
    /// </summary>
    public static string bancoSelecionado = "";
    /// <summary>
    /// Token source of the latest search; FiltrarBancos cancels it whenever a newer search starts.
    /// </summary>
    private CancellationTokenSource? pesquisaPorCodigoNomeCancellationTokenSource = null;
    /// <summary>
    /// Window set as Owner of several dialogs opened from this page.
    /// </summary>
    private Window owner;

    public BancosPage(Window owner)
    {
        // InitializeComponent must run first, because the first load writes to
        // txtPesquisaCodigoNome and dgBancos.
        InitializeComponent();
        AtualizarListaBancos();
        this.owner = owner;

    }


    /// <summary>
    /// Reloads the grid from the database. The search text may start with '#' to match a name
    /// exactly or '@' to match a code exactly; otherwise it matches code and name approximately.
    /// When pesquisando is true the call comes from a background task, so the text box is left
    /// untouched; a search cancelled meanwhile leaves the grid as it is.
    /// </summary>
    public void AtualizarListaBancos(string? codigoOuNomeInformado = null, bool pesquisando = false, CancellationToken cancelamento = default)
    {
        // An empty string is treated like null, so the box is cleared and no exact filter is sent.
        var codigoNome = string.IsNullOrEmpty(codigoOuNomeInformado) ? null : codigoOuNomeInformado;

        // A background search must not write the box while the user may still be typing, and it is
        // also off the UI thread.
        if (!pesquisando)
        {
            txtPesquisaCodigoNome.Text = codigoNome ?? "";
        }

        // Only a leading marker counts, and a string cannot start with both. So the "isNome &&
        // isCodigo" branches below never apply, and the approximate fields always get the stripped
        // text. For example, "#Teste" gives NomeBanco "Teste" with both approximate fields
        // "Teste", and an empty search sends "" to both approximate fields.
        var isNome = (codigoNome ?? "").StartsWith("#");
        var isCodigo = (codigoNome ?? "").StartsWith("@");

        // Removes every '#' and '@' in the text, not only the leading marker.
        codigoNome = (codigoNome ?? "").Replace("#", "").Replace("@", "");

        // The query runs on the caller's thread: the UI thread for direct calls, a pool thread for
        // FiltrarBancos. Only the grid update below is marshalled.
        using (var dBContext = new ObterDBContextGui().Executar())
        {
            var bancosCompletos = new BuscarBancos()._(dBContext, new BuscarBancos.Input()
            {
                CodigoAproximado = isNome && isCodigo ? null : codigoNome,
                NomeAproximado = isNome && isCodigo ? null : codigoNome,
                NomeBanco = isNome ? codigoNome : null,
                CodigoBanco = isCodigo ? codigoNome : null,
            }).RBang().Bancos;

            Dispatcher.Invoke(() =>
            {
                // A search replaced by a newer one after its query started is dropped here, so
                // older results never overwrite newer ones.
                if (cancelamento.IsCancellationRequested) return;

                dgBancos.ItemsSource = null;

                // Builds the row's info text from its tags, lock owner and parent bank. Example:
                // tags a and b, locked by Ana, copied from Base code 7 with external code X gives
                // "Tags: a,b\nBloqueado por Ana\nCopiado do banco Base (código 7) Cod. Ext. X".
                Func<BuscarBancos.Output.Banco, string> obterInformacoesDoBanco = (BuscarBancos.Output.Banco banco) =>
                {
                    return (banco.Tags != null && banco.Tags.Count() > 0 ? "Tags: " + string.Join(",", banco.Tags) + "\n" : string.Empty) +
                        (!string.IsNullOrEmpty(banco.DadosBloqueio?.NomeUsuario) ? $"Bloqueado por " + banco.DadosBloqueio.NomeUsuario + "\n" : string.Empty) +
                        (new Func<string>(() =>
                        {
                            return string.Empty
                                + (!string.IsNullOrEmpty(banco.BancoPai?.Nome) ? $"Copiado do banco {banco.BancoPai.Nome} (código {banco.BancoPai.Codigo}) " : string.Empty)
                                + (!string.IsNullOrEmpty(banco.BancoPai?.CodigoExterno) ? $"Cod. Ext. " + banco.BancoPai.CodigoExterno : string.Empty);
                        }))();
                };

                // Read once per reload; when it is false, lock, save, edit, delete and clone are
                // all disabled.
                var versaoEhAtual = MainWindow.VersaoEhAtual;

                dgBancos.ItemsSource = bancosCompletos.Select(b =>
                {
                    // Each opacity uses the same condition as its button flag (1 when enabled, 0.5
                    // when not). Lock needs no current lock and no change block; unlock, save,
                    // edit and delete depend on the lock belonging to UsuarioLogado; clone depends
                    // only on BloquearCopia.
                    return new BancoItemLista
                    {
                        Codigo = b.Codigo,
                        Nome = b.Nome,
                        CriadoPor = b.CriadoPor,
                        Descricao = b.Descricao,
                        BotaoBloquearHabilitado = (b.DadosBloqueio == null && !b.BloquearAlteracoes && versaoEhAtual),
                        BotaoDesabloquearHabilitado = b.DadosBloqueio != null && b.DadosBloqueio.OidUsuario == UsuarioLogado.Obter().Oid,
                        OpacidadeBotaoBloquear = (b.DadosBloqueio == null && !b.BloquearAlteracoes && versaoEhAtual) ? 1f : 0.5f,
                        OpacidadeBotaoDesbloquear = b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid ? 1f : 0.5f,
                        Informacoes = obterInformacoesDoBanco(b),
                        BotaoSalvarHabilitado = (b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid && !b.BloquearAlteracoes && versaoEhAtual),
                        OpacidadeBotaoSalvar = (b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid && !b.BloquearAlteracoes && versaoEhAtual) ? 1f : 0.5f,
                        BotaoEditarHabilitado = (b.DadosBloqueio == null || b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid) && versaoEhAtual,
                        OpacidadeBotaoEditar = (b.DadosBloqueio == null || b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid) && versaoEhAtual ? 1f : 0.5f,
                        BotaoExcluirHabilitado = (b.DadosBloqueio == null || b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid) && versaoEhAtual,
                        OpacidadeBotaoExcluir = (b.DadosBloqueio == null || b.DadosBloqueio?.OidUsuario == UsuarioLogado.Obter().Oid) && versaoEhAtual ? 1f : 0.5f,
                        CodigoExterno = b.CodigoExterno,
                        Tags = b.Tags,
                        BotaoClonarHabilitado = !b.BloquearCopia && versaoEhAtual,
                        OpacidadeBotaoClonar = (!b.BloquearCopia && versaoEhAtual) ? 1f : 0.5f,
                        CriadoEm = b.DataCriacao,
                        AlteradoEm = b.DataAtualizacao
                    };
                }).ToList();

                // With a single match, that bank becomes the shared selection even without a
                // click.
                if (dgBancos.Items.Count == 1)
                {
                    bancoSelecionado = (dgBancos.Items[0] as BancoItemLista).Nome;
                }
            });
        }
    }

    /// <summary>
    /// One grid row; the buttons bind to its flags and opacities, and the handlers read the row
    /// back from the button's DataContext.
    /// </summary>
    public class BancoItemLista
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string CodigoBancoPai { get; set; }
        public string CriadoPor { get; set; }
        public string CodigoExterno { get; set; }
        public string Descricao { get; set; }
        public bool BotaoBloquearHabilitado { get; set; }
        public bool BotaoDesabloquearHabilitado { get; set; }
        public float OpacidadeBotaoBloquear { get; set; }
        public float OpacidadeBotaoDesbloquear { get; set; }
        public string Informacoes { get; set; }
        public bool BotaoSalvarHabilitado { get; set; }
        public float OpacidadeBotaoSalvar { get; set; }
        public bool BotaoEditarHabilitado { get; set; }
        public float OpacidadeBotaoEditar { get; set; }
        public bool BotaoExcluirHabilitado { get; set; }
        public float OpacidadeBotaoExcluir { get; set; }
        public string[] Tags { get; set; }
        public bool BotaoClonarHabilitado { get; set; }
        public float OpacidadeBotaoClonar { get; set; }
        public DateTime? CriadoEm { get; set; }
        public DateTime? AlteradoEm { get; set; }

    }

    /// <summary>
    /// Opens AlterarBancoPage for the row; when the page finishes, the dialog closes and the list
    /// reloads filtered by that bank's exact name.
    /// </summary>
    private void BotaoSalvarBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        var model = new AlterarBancoPage.Model()
        {
            CodigoBanco = banco.Codigo,
            NomeBanco = banco.Nome,
        };

        var page = new AlterarBancoPage(model);

        var dialogWindow = new DialogWindow(page, DialogWindow.TamanhoDaJanela.TAMANHO_CUSTOMIZADO, 400, 500);

        // OnFinalizado may be raised off the UI thread, so closing and reloading go through
        // Dispatcher.
        page.OnFinalizado += () =>
        {
            Dispatcher.Invoke(() =>
            {
                dialogWindow.Close();
                AtualizarListaBancos("#" + banco.Nome);
            });
        };

        dialogWindow.ShowDialog();
    }

    /// <summary>
    /// After a Yes, the delete runs on a new thread while the modal loading window blocks the page.
    /// </summary>
    private void BotaoExcluirBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        new Log(nameof(BotaoExcluirBancoClicado));

        if (MessageBox.Show("Confirma a exclusão do banco " + banco.Codigo + "? ESTA OPERAÇÃO É IRREVERSÍVEL", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            var loadingWindow = new LoadingWindow();

            Action finalizar = () =>
            {
                Dispatcher.Invoke(() =>
                {
                    loadingWindow.Close();
                });
            };

            new Thread(() =>
            {
                try
                {
                    using (var dBContext = new ObterDBContextGui().Executar())
                    {
                        new ExcluirBanco()._(new ExcluirBanco.Input()
                        {
                            CodigoBanco = banco.Codigo
                        }, dBContext).RBang();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported by the shared handler for background threads; the
                    // finally block still runs.
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    finalizar();

                    // The list reloads without a filter whether the delete succeeded or not.
                    Dispatcher.Invoke(() =>
                    {
                        loadingWindow.Close();
                        AtualizarListaBancos();
                    });
                }
            }).Start();

            // ShowDialog is called after Start, and it returns only once the worker closes the
            // window.
            loadingWindow.ShowDialog();
        }
    }

    /// <summary>
    /// Opens ClonarBancoPage with the row as parent; when it finishes, the whole list reloads
    /// unfiltered so the new copy appears.
    /// </summary>
    private void BotaoClonarBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        var model = new ClonarBancoPage.Model()
        {
            CodigoBancoPai = banco.Codigo,
            NomeBancoPai = banco.Nome,
        };

        var page = new ClonarBancoPage(model);

        var dialogWindow = new DialogWindow(page, DialogWindow.TamanhoDaJanela.AJUSTAR_AO_CONTEUDO, 600, 800);

        page.OnFinalizado += () =>
        {
            Dispatcher.Invoke(() =>
            {
                dialogWindow.Close();
                AtualizarListaBancos();
            });
        };

        dialogWindow.ShowDialog();
    }

    /// <summary>
    /// The download dialog opens only after the user acknowledges the manual-backup notice, which
    /// is shown without blocking the page.
    /// </summary>
    private void BotaoDownloadBancoClicado(object sender, RoutedEventArgs e)
    {
        var avisoGui = new AvisoBackupManual();
        avisoGui.OnEstouCiente += () =>
        {
            // Sender is captured by the handler, so the row is read when the notice is
            // acknowledged, not when the button was clicked.
            var banco = (sender as Button).DataContext as BancoItemLista;

            var page = new BaixarBancoPage(new BaixarBancoPage.DadosBanco()
            {
                Codigo = banco.Codigo,
                CodigoExterno = banco.CodigoExterno,
                Nome = banco.Nome
            });
            var dialogWindow = new DialogWindow(page, DialogWindow.TamanhoDaJanela.AJUSTAR_AO_CONTEUDO, 600, 800);

            page.OnFinalizado += () =>
            {
                dialogWindow.Close();
            };

            dialogWindow.Owner = owner;
            dialogWindow.ShowDialog();
        };
        avisoGui.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        avisoGui.Show();

    }

    /// <summary>
    /// Opens the script page for this bank by name; nothing is reloaded afterwards.
    /// </summary>
    private void BotaoExecutarScriptFichaPAClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        var page = new ExecucaoScriptFichaPAPage(banco.Nome);
        var dialogWindow = new DialogWindow(page, DialogWindow.TamanhoDaJanela.AJUSTAR_AO_CONTEUDO, 600, 800);

        page.OnFinalizado += () =>
        {
            dialogWindow.Close();
        };

        dialogWindow.Owner = owner;
        dialogWindow.ShowDialog();

    }

    /// <summary>
    /// Shows the bank's files in a fixed 250 by 600 dialog; no finish event is wired.
    /// </summary>
    private void BotaoArquivosBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        var dialogWindow = new DialogWindow(new ArquivosDeBancoPage(new ArquivosDeBancoPage.Model()
        {
            CodigoBanco = banco.Codigo,
            NomeBanco = banco.Nome
        }), DialogWindow.TamanhoDaJanela.TAMANHO_CUSTOMIZADO, 250, 600)
        {
            Owner = owner
        };
        dialogWindow.ShowDialog();
    }

    /// <summary>
    /// After editing, the list reloads filtered to the edited bank's exact name so its new data
    /// shows.
    /// </summary>
    private void BotaoEditarBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        var page = new DetalhesEdicaoBancoPage(new DetalhesEdicaoBancoPage.Model()
        {
            DadosBanco = new DetalhesEdicaoBancoPage.Model.Banco()
            {
                Codigo = banco.Codigo,
                Nome = banco.Nome,
                Descricao = banco.Descricao,
                Tags = banco.Tags
            }
        });

        var dialogWindow = new DialogWindow(page, DialogWindow.TamanhoDaJanela.TAMANHO_CUSTOMIZADO, 600, 800)
        {
            Owner = owner
        };

        page.OnFinalizado += () =>
        {
            dialogWindow.Close();
            AtualizarListaBancos("#" + banco.Nome);
        };

        dialogWindow.ShowDialog();
    }

    /// <summary>
    /// Locks the bank for the logged-in user synchronously on the UI thread, then reloads that bank
    /// so its buttons reflect the new owner.
    /// </summary>
    private void BotaoBloquearBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        if (MessageBox.Show("Confirma o bloqueio do banco " + banco.Nome + "? Enquanto este banco estiver bloqueado nenhum outro usuário pode alterá-lo", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            // RBang is called on the result; the reload runs only if it returns normally.
            using (var dBContext = new ObterDBContextGui().Executar())
            {
                new BloquearBanco()._(new BloquearBanco.Input()
                {
                    CodigoBanco = banco.Codigo,
                    OidUsuario = UsuarioLogado.Obter().Oid
                }, dBContext).RBang();

                AtualizarListaBancos("#" + banco.Nome);
            }
        }
    }

    /// <summary>
    /// Unlocks by bank code alone, then reloads that bank.
    /// </summary>
    private void BotaoDesbloquearBancoClicado(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        if (MessageBox.Show("Confirma o desbloqueio do banco " + banco.Nome + "?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            using (var dBContext = new ObterDBContextGui().Executar())
            {
                new DesbloquearBanco()._(new DesbloquearBanco.Input()
                {
                    CodigoBanco = banco.Codigo
                }, dBContext).RBang();

                AtualizarListaBancos("#" + banco.Nome);
            }
        }
    }

    /// <summary>
    /// Opens the read-only details page; afterwards it reloads using whatever the search box
    /// currently holds, so the user's filter is kept.
    /// </summary>
    private void BotaoObterInformacoes(object sender, RoutedEventArgs e)
    {
        var banco = (sender as Button).DataContext as BancoItemLista;

        var page = new DetalhesBancoPage(new DetalhesBancoPage.Model
        {
            DadosBanco = new DetalhesBancoPage.Model.Banco()
            {
                Codigo = banco.Codigo,
                Nome = banco.Nome,
                Descricao = banco.Descricao,
                Tags = banco.Tags
            }
        });
        var dialogWindow = new DialogWindow(page, DialogWindow.TamanhoDaJanela.TAMANHO_CUSTOMIZADO, 600, 800);

        dialogWindow.Owner = owner;

        page.OnFinalizado += () =>
        {
            dialogWindow.Close();
            AtualizarListaBancos(txtPesquisaCodigoNome.Text.Trim());
        };

        dialogWindow.ShowDialog();

    }

    /// <summary>
    /// Return or Tab starts a search. FiltrarBancos only schedules work, so the box is disabled
    /// only for that short call.
    /// </summary>
    private void txtPesquisaCodigoNome_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return || e.Key == Key.Tab)
        {
            var txtPesquisaCodigoNome = sender as TextBox;
            txtPesquisaCodigoNome.IsEnabled = false;
            FiltrarBancos(txtPesquisaCodigoNome.Text.Trim());
            txtPesquisaCodigoNome.IsEnabled = true;
        }
    }

    private void BotaoPesquisarBancos(object sender, RoutedEventArgs e)
    {
        FiltrarBancos(txtPesquisaCodigoNome.Text.Trim());
    }

    /// <summary>
    /// Each call cancels the previous search's token source before making its own, so at most one
    /// search is current.
    /// </summary>
    private void FiltrarBancos(string filtro)
    {
        if (pesquisaPorCodigoNomeCancellationTokenSource != null)
        {
            pesquisaPorCodigoNomeCancellationTokenSource.Cancel();
            pesquisaPorCodigoNomeCancellationTokenSource = null;
        }

        pesquisaPorCodigoNomeCancellationTokenSource = new CancellationTokenSource();
        var tokenCancelamento = pesquisaPorCodigoNomeCancellationTokenSource.Token;

        var liberado = false;

        Task.Run(() =>
        {
            // Polls every 250 ms, up to 16 times. A fresh token passes on the first check unless a
            // newer search cancels it within that first delay. Once cancelled it stays cancelled,
            // so a superseded search waits about 4 s and then returns without querying.
            for (var i = 0; i < 16; i++)
            {
                Task.Delay(250).Wait();
                if (!tokenCancelamento.IsCancellationRequested)
                {
                    liberado = true;
                    break;
                }
            }

            if (!liberado)
            {
                return;
            }

            // pesquisando=true keeps the box untouched; the token lets the UI-thread update drop
            // stale results.
            AtualizarListaBancos(filtro, true, tokenCancelamento);
        }, pesquisaPorCodigoNomeCancellationTokenSource.Token);
    }

    /// <summary>
    /// Clearing the selection leaves bancoSelecionado at its last value.
    /// </summary>
    private void ao_selecionar_nagrid_bancos(object sender, SelectionChangedEventArgs e)
    {
        var banco = dgBancos.SelectedItem as BancoItemLista;
        if (banco != null)
        {
            bancoSelecionado = banco.Nome;
        }
    }
}
