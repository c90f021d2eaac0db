/*
 * Lets the user configure a DSN for a database name, pre-filled from the database selected on
 * BancosPage. The click handler runs ConfigurarDSN on a new thread with the SQL Server connection
 * data while a modal LoadingWindow blocks the page. The worker's finally block goes back through
 * Dispatcher to close that window and raise OnFinalizado, whether the work succeeded or threw.
 */
using BrimeRix;
using BrimeRix.UseCases.BrimeRixDb.Banco;
using BrimeRixGui.Windows;
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrimeRixGui.Pages
{
    public partial class ConfigurarDsnPage : Page
    {
        public event Action? OnFinalizado;

        public ConfigurarDsnPage()
        {
            InitializeComponent();

            ObterSugestaoNomeBanco();
        }

        private void btnConfigurarDsn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var loadingWindow = new LoadingWindow();

            // Read here on the UI thread, because the worker thread cannot touch txtNomeBanco;
            // surrounding spaces are dropped before the name is used.
            var nomeBanco = txtNomeBanco.Text.Trim();

            new Thread(() =>
            {
                try
                {
                    new ConfigurarDSN()._(
                        DadosConexaoSqlServer.ObterDadosConexao(),
                        nomeBanco
                    ).RBang();
                }
                catch (Exception ex)
                {
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    Dispatcher.Invoke(() => {
                        loadingWindow.Close();

                        OnFinalizado?.Invoke();
                    });
                }
            }).Start();

            loadingWindow.ShowDialog();
        }

        private void ObterSugestaoNomeBanco()
        {
            var bancoSelecionado = BancosPage.bancoSelecionado;

            if (bancoSelecionado != null)
            {
                txtNomeBanco.Text = bancoSelecionado;
            }

        }
    }
}
