/*
 * Creates a snapshot of the named database with CriarSnapshot on a background thread, pre-filling
 * the name from the database selected on BancosPage. Exceptions from the worker go to the
 * background-thread handler. The finally block returns to the UI thread through Dispatcher to
 * close the LoadingWindow and raise OnFinalizado.
 */
using BrimeRix;
using BrimeRix.UseCases.SqlServer;
using BrimeRixGui.Windows;
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrimeRixGui.Pages
{
    public partial class CriarSnapshotPage : Page
    {
        public event Action? OnFinalizado;

        public CriarSnapshotPage()
        {
            InitializeComponent();

            ObterSugestaoNomeBanco();
        }

        private void btnCriarSnapshot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var loadingWindow = new LoadingWindow();

            // Captured on the UI thread before the worker starts, with surrounding spaces removed
            // before the name reaches CriarSnapshot.
            var nomeBanco = txtNomeBanco.Text.Trim();

            new Thread(() => {
                try
                {
                    new CriarSnapshot()
                        ._
                        (
                            new CriarSnapshot.Input()
                            {
                                NomeBanco = nomeBanco
                            },
                            DadosConexaoSqlServer.ObterDadosConexao()
                        )
                        .RBang();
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

            // Show is non-modal, so the click handler returns right away while the worker runs;
            // only the worker's finally block closes the window.
            loadingWindow.Show();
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
