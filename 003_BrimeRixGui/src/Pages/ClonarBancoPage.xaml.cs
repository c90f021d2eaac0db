/*
 * Creates a copy of a parent bank under a name the user types, or under its generated code when
 * the checkbox is set. After confirmation, the CriarBancoFilho use case runs on its own thread
 * while a modal loading window blocks the page. Whether the copy succeeds or fails, the loading
 * window closes and OnFinalizado is raised on the UI thread. BancosPage uses that event to close
 * the dialog and reload its list.
 */
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using BrimeRix.Utils;
using BrimeRixGui.Utils;
using BrimeRixGui.Windows;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BrimeRixGui.Pages;

public partial class ClonarBancoPage : Page
{
    /// <summary>
    /// Identifies the parent bank; used only for the confirmation text and as the source code of
    /// the copy.
    /// </summary>
    public class Model
    {
        public string NomeBancoPai { get; set; }
        public string CodigoBancoPai { get; set; }
    }

    /// <summary>
    /// Raised after every attempt, failed ones included, so the host must not read it as success.
    /// </summary>
    public event Action OnFinalizado;

    private Model model;

    public ClonarBancoPage(Model model)
    {
        InitializeComponent();
        this.model = model;
    }

    private void btnClonar_Click(object sender, RoutedEventArgs e)
    {
        new Log(nameof(ClonarBancoPage) + "." + nameof(btnClonar_Click));

        if (MessageBox.Show($"Confirma a criação de uma cópia do banco {model.NomeBancoPai} (código {model.CodigoBancoPai})?"
            , "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            var loadingWindow = new LoadingWindow();

            // Both inputs are read here on the UI thread, because the worker thread below cannot
            // touch WPF controls.
            var nome = txtNome.Text;
            var usarCodigoComoNome = chkUsarCodigoComoNome.IsChecked.GetValueOrDefault();

            // Runs in the worker's finally block. Dispatcher moves the close and the event onto
            // the UI thread.
            Action finalizar = () =>
            {
                Dispatcher.Invoke(() =>
                {
                    loadingWindow.Close();
                    OnFinalizado?.Invoke();
                });
            };

            new Thread(() =>
            {
                try
                {
                    using (var dBContext = new ObterDBContextGui().Executar())
                    {
                        new CriarBancoFilho()._(new CriarBancoFilho.Input()
                        {
                            CodigoBancoPai = model.CodigoBancoPai,
                            Nome = nome,
                            OidUsuario = UsuarioLogado.Obter().Oid,
                            UsarCodigoComoNome = usarCodigoComoNome
                        }, DadosConexaoSqlServer.ObterDadosConexao(), dBContext).RBang();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are handed to the shared handler instead of ending the worker
                    // thread.
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    finalizar();
                }
            }).Start();

            // Called after Start; it blocks here until finalizar closes the window.
            loadingWindow.ShowDialog();
        }
    }

    private void chkUsarCodigoComoNome_Click(object sender, RoutedEventArgs e)
    {
        // When the code is used as the name, the name box is disabled, and its text is ignored
        // whenever UsarCodigoComoNome is true.
        txtNome.IsEnabled = !chkUsarCodigoComoNome.IsChecked.GetValueOrDefault();
    }
}
