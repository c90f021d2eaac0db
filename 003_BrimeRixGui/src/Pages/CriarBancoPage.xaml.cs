/*
 * Collects the data for a new database and runs CriarNovoBanco on a background thread, behind a
 * modal LoadingWindow. The window's message follows the use case's backup, upload and registration
 * events. Form values are copied into locals on the UI thread before the thread starts, so the
 * worker never reads controls. An invalid-data error is shown in a message box, any other error
 * status goes to RBang, and exceptions go to the background-thread handler. In every path, the
 * finally block closes the loading window and raises OnFinalizado on the UI thread.
 */
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.UseCases.BrimeRixDb.Banco;
using BrimeRix.UseCases.Negocio;
using BrimeRix.Utils;
using BrimeRixGui.Windows;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrimeRixGui.Pages
{
    public partial class CriarBancoPage : Page
    {
        public event Action? OnFinalizado;

        public CriarBancoPage()
        {
            InitializeComponent();
        }

        private void btnSalvar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            new Log("CriarBancoPage.btnSalvar_Click");

            var criarNovoBanco = new CriarNovoBanco();

            var loadingWindow = new LoadingWindow();

            // Subscribed before the worker starts, so every progress event raised during the call
            // reaches the loading window's message.
            criarNovoBanco.OnFazendoBackup += () =>
            {
                loadingWindow.AtualizarMensagem("Fazendo backup");
            };

            criarNovoBanco.OnFazendoUpload += () =>
            {
                loadingWindow.AtualizarMensagem("Fazendo upload");
            };

            criarNovoBanco.OnRegistrandoBanco += () =>
            {
                loadingWindow.AtualizarMensagem("Registrando banco");
            };

            var nomeBancoLocal = txtNomeBancoLocal.Text;
            var codigoExterno = txtCodigoExterno.Text;
            var nome = txtNome.Text;
            var descricao = txtDescricao.Text;
            var usarCodigoComoNome = chkUsarCodigoComoNome.IsChecked.GetValueOrDefault();

            new Thread(() => {
                // Shared by the finally block, so the window closes and OnFinalizado fires on the
                // UI thread whatever path the worker takes.
                Action finalizarProcesso = () =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        loadingWindow.Close();

                        OnFinalizado?.Invoke();
                    });
                };

                try
                {
                    // The context lives only for this worker run and is disposed when the try
                    // block exits.
                    using var db = new ObterDBContextGui().Executar();

                    var resultadoCriarNovoBanco = criarNovoBanco._(
                        new CriarNovoBanco.Input()
                        {
                            NomeBancoLocal = nomeBancoLocal,
                            CodigoExterno = codigoExterno,
                            Nome = nome,
                            Descricao = descricao,
                            OidUsuario = UsuarioLogado.Obter().Oid,
                            UsarCodigoComoNome = usarCodigoComoNome
                        },
                        db,
                        new ObterProximoCodigoBanco(),
                        DadosConexaoSqlServer.ObterDadosConexao()
                    );

                    // Only ERRO is inspected; any other status falls through to the finally block
                    // and ends like a success.
                    if(resultadoCriarNovoBanco.Status == StatusOperacao.ERRO)
                    {
                        // Invalid-data errors get a message box instead of the unknown-error
                        // handler; the finally block still runs afterwards, so OnFinalizado is
                        // raised here too.
                        if (resultadoCriarNovoBanco.Erro?.CodigoErro == CriarNovoBanco.CODIGO_ERRO_DADOS_INVALIDOS)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                MessageBox.Show(resultadoCriarNovoBanco.Erro.Mensagem);

                                loadingWindow.Close();
                            });
                        }
                        else
                        {
                            resultadoCriarNovoBanco.RBang();
                        }
                    }

                }
                catch (Exception ex)
                {
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    finalizarProcesso();
                }
            }).Start();

            loadingWindow.ShowDialog();
        }

        private void chkUsarCodigoComoNome_Click(object sender, RoutedEventArgs e)
        {
            // The name box is disabled while the code is used as the name; an unset (null) check
            // state counts as unchecked.
            txtNome.IsEnabled = !chkUsarCodigoComoNome.IsChecked.GetValueOrDefault();
        }
    }
}
