/*
 * Hosts BancosPage in a frame and, for each button, builds a page, shows it in a modal
 * DialogWindow owned by this window, and closes that window when the page raises OnFinalizado.
 * Only the create-bank handler refreshes the bank list afterwards.
 */
using System.Windows;
using BrimeRixGui.Pages;
using BrimeRixGui.Windows;

namespace BrimeRixGui
{
    /// <summary>
    /// Shows the bank list and opens, each in a dialog closed when the page finishes, the pages
    /// that work on local databases or register a new bank.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read by BancosPage to enable the buttons that change banks.
        /// </summary>
        public static bool VersaoEhAtual;

        private BancosPage bancosPage;

        public MainWindow()
        {
            // Set before the bank page exists, so anything BancosPage reads while it is being
            // built already sees true.
            VersaoEhAtual = true;
            InitializeComponent();
            // The field keeps this page so the create-bank handler can refresh the same list the
            // frame shows.
            bancosPage = new BancosPage(this);
            frmBancos.Navigate(bancosPage);
        }

        private void BotaoCriarBancoClicado(object sender, RoutedEventArgs e)
        {
            var page = new CriarBancoPage();
            // Owner ties the dialog to this window, so it stays above it.
            var dialogWindow = new DialogWindow(page) { Owner = this };
            // Subscribed before ShowDialog, which blocks until the dialog closes; the page's
            // finish event is the only thing here that closes it.
            page.OnFinalizado += () => dialogWindow.Close();
            dialogWindow.ShowDialog();
            // Runs only after the dialog has closed, so the list includes a bank the page may have
            // just registered.
            bancosPage.AtualizarListaBancos();
        }

        private void BotaoConfigurarDsnClicado(object sender, RoutedEventArgs e)
        {
            // Same dialog pattern as creating a bank, but the bank list is not refreshed
            // afterwards.
            var page = new ConfigurarDsnPage();
            var dialogWindow = new DialogWindow(page) { Owner = this };
            page.OnFinalizado += () => dialogWindow.Close();
            dialogWindow.ShowDialog();
        }

        private void BotaoCriarSnapshotClicado(object sender, RoutedEventArgs e)
        {
            var page = new CriarSnapshotPage();
            var dialogWindow = new DialogWindow(page) { Owner = this };
            page.OnFinalizado += () => dialogWindow.Close();
            dialogWindow.ShowDialog();
        }

        private void BotaoRestaurarSnapshotClicado(object sender, RoutedEventArgs e)
        {
            var page = new RestaurarSnapshotPage();
            var dialogWindow = new DialogWindow(page) { Owner = this };
            page.OnFinalizado += () => dialogWindow.Close();
            dialogWindow.ShowDialog();
        }

        private void BotaoDuplicarBancoClicado(object sender, RoutedEventArgs e)
        {
            var page = new DuplicarBancoPage();
            var dialogWindow = new DialogWindow(page) { Owner = this };
            page.OnFinalizado += () => dialogWindow.Close();
            dialogWindow.ShowDialog();
        }
    }
}
