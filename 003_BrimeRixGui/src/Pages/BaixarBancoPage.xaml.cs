/*
 * Lets the user pick the local name under which a database described by DadosBanco is restored:
 * its code, its external code, its name or a custom text. It can also configure a DSN. After a
 * confirmation prompt, a worker thread runs RestaurarBanco, which downloads, decompresses and
 * restores the backup. Progress events are marshalled through the Dispatcher into a LoadingWindow.
 * When the worker ends, whether it succeeded or failed, the window is closed and OnFinalizado is
 * raised on the UI thread.
 */
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.Negocio;
using BrimeRix.UseCases.S3;
using BrimeRix.UseCases.Usuario;
using BrimeRixGui.Windows;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BrimeRixGui.Pages
{
    /// <summary>
    /// Interaction logic for BaixarBancoPage.xaml
    /// </summary>
    public partial class BaixarBancoPage : Page
    {
        /// <summary>
        /// Set once in the constructor; Page_Loaded uses it for the option labels and the worker
        /// thread reads Codigo from it.
        /// </summary>
        private DadosBanco dadosBanco;

        /// <summary>
        /// Raised on the UI thread from the worker's finally block, so it fires even when the
        /// restore threw.
        /// </summary>
        public event Action OnFinalizado;

        public BaixarBancoPage(DadosBanco dadosBanco)
        {
            InitializeComponent();
            this.dadosBanco = dadosBanco;
        }

        /// <summary>
        /// The radio buttons are checked in a fixed order and the first checked one wins. With none
        /// checked it returns null. A custom text of "  Teste  " yields "Teste", and
        /// whitespace-only text yields an empty string that btnBaixar_Click rejects.
        /// </summary>
        private string ObterNomeDoBancoParaRestaurar()
        {
            if (rbNomeBanco_Codigo.IsChecked == true) return dadosBanco.Codigo;
            if (rbNomeBanco_CodigoExterno.IsChecked == true) return dadosBanco.CodigoExterno;
            if (rbNomeBanco_Nome.IsChecked == true) return dadosBanco.Nome;
            if (rbNomeBanco_NomePersonalizado.IsChecked == true) return txtNomeBancoPersonalizado.Text.Trim();
            return default;
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) state counts as unchecked.
        /// </summary>
        private bool ConfigurarDSN() => chkConfigurarDSN.IsChecked == true;

        private void rbNomeBanco_Nome_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When CodigoExterno is null or empty its option is collapsed, so that choice can never
        /// return an empty value.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            rbNomeBanco_Nome.Content = $"Nome do banco ({dadosBanco.Nome})";
            if (!string.IsNullOrEmpty(dadosBanco.CodigoExterno))
            {
                rbNomeBanco_CodigoExterno.Visibility = Visibility.Visible;
                rbNomeBanco_CodigoExterno.Content = $"Código externo ({dadosBanco.CodigoExterno})";
            }
            else
            {
                rbNomeBanco_CodigoExterno.Visibility = Visibility.Collapsed;
            }
            rbNomeBanco_Codigo.Content = $"Código do banco ({dadosBanco.Codigo})";
            // Hidden rather than Collapsed keeps the text box's layout space; the
            // NomePersonalizado click handler shows it again.
            txtNomeBancoPersonalizado.Visibility = Visibility.Hidden;
        }

        private void rbNomeBanco_NomePersonalizado_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void rbNomeBanco_NomePersonalizado_Click(object sender, RoutedEventArgs e)
        {
            txtNomeBancoPersonalizado.Visibility = rbNomeBanco_NomePersonalizado.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
        }

        private void btnBaixar_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when ObterNomeDoBancoParaRestaurar gives null or empty, after telling
            // the user to choose a name.
            if (!new Func<bool>(delegate
            {
                if (string.IsNullOrEmpty(ObterNomeDoBancoParaRestaurar()))
                {
                    MessageBox.Show("Escolha o nome do banco que será restaurado");
                    return false;
                }
                return true;
            }).Invoke()) return;

            var confirmacao = MessageBox.Show($"Esta operação irá baixar e instalar o banco {ObterNomeDoBancoParaRestaurar()} no SQL Server local. Se este banco existir localmente ele será SOBRESCRITO. Continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (confirmacao == MessageBoxResult.Yes)
            {
                LoadingWindow loadingWindow = new LoadingWindow("Baixando...");
                // Both values are read here on the UI thread because WPF controls may only be
                // touched from their owning thread; the worker uses these captured copies.
                string nomeDoBancoParaRestaurar = ObterNomeDoBancoParaRestaurar();
                bool configurarDsn = ConfigurarDSN();
                new Thread(delegate ()
                {
                    try
                    {
                        var obterConfiguracoes = new ObterConfiguracoesDoUsuario();
                        var restaurarBanco = new RestaurarBanco();
                        // Progress events fire on the worker thread, so each update goes through
                        // Dispatcher.Invoke, which blocks the worker until the UI applies it, e.g.
                        // index 2 of 5 shows "Baixando arquivo 2 de 5".
                        restaurarBanco.OnBaixandoArquivo += delegate (int indiceArquivo, int numeroArquivos)
                        {
                            Dispatcher.Invoke(delegate
                            {
                                loadingWindow.AtualizarMensagem($"Baixando arquivo {indiceArquivo} de {numeroArquivos}");
                            });
                        };

                        restaurarBanco.OnDescompactandoArquivo += delegate (int indiceArquivo, int numeroArquivos)
                        {
                            Dispatcher.Invoke(delegate
                            {
                                loadingWindow.AtualizarMensagem($"Descompactando arquivo {indiceArquivo} de {numeroArquivos}");
                            });
                        };

                        restaurarBanco.OnRestaurandoBackup += delegate
                        {
                            Dispatcher?.Invoke(delegate
                            {
                                loadingWindow.AtualizarMensagem($"Restaurando backup");
                            });
                        };

                        // The context is disposed once the restore returns or throws.
                        using (var dbContext = new ObterDBContextGui().Executar())
                        {
                            // The user's keep-backup setting is inverted into
                            // ExcluirBakAposRestauracao. The with-expression builds a new
                            // connection record whose Banco is the chosen local name.
                            restaurarBanco._(
                                 new RestaurarBanco.Input
                                 {
                                     CodigoBanco = dadosBanco.Codigo,
                                     NomeBancoLocal = nomeDoBancoParaRestaurar,
                                     ExcluirBakAposRestauracao = !obterConfiguracoes.ManterBakAposRestaurar(),
                                     ConfigurarDSN = configurarDsn
                                 },
                                 DadosConexaoSqlServer.ObterDadosConexao() with { Banco = nomeDoBancoParaRestaurar },
                                 dbContext, new BaixarArquivoS3(), new ExtrairBackup()
                            ).RBang();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are handed to the handler instead of escaping the thread,
                        // since an unhandled exception on a thread would end the process.
                        TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                    }
                    finally
                    {
                        Dispatcher.Invoke(delegate
                        {
                            loadingWindow.Close();
                            OnFinalizado?.Invoke();
                        });
                    }
                }).Start();
                // Close is queued via Dispatcher.Invoke and can only run after this handler
                // returns, so Show always runs before it.
                loadingWindow.Show();
            }
        }

        /// <summary>
        /// Plain data holder for the remote database; CodigoExterno may be empty, and then its
        /// option is hidden.
        /// </summary>
        public class DadosBanco
        {
            public string Codigo { get; set; }
            public string CodigoExterno { get; set; }
            public string Nome { get; set; }
        }

    }
}
