/*
 * Copies one SQL Server database to a new name after a yes/no confirmation. The copy runs on a
 * background thread while a non-modal loading window is shown. Errors go to the shared
 * background-exception handler. Whatever the result, the window is closed and OnFinalizado is
 * raised back on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BrimeRix.UseCases.SqlServer;

namespace BrimeRixGui.Pages;

public partial class DuplicarBancoPage : Page
{
    public event Action OnFinalizado;
    public DuplicarBancoPage()
    {
        InitializeComponent();
    }

    private void btnDuplicar_Click(object sender, RoutedEventArgs e)
    {
        string nomeBancoOrigem = txtNomeBancoOrigem.Text.Trim();
        string nomeBancoDestino = txtNomeBancoDestino.Text.Trim();

        MessageBoxResult result = MessageBox.Show($"Confirma duplicação do banco {nomeBancoOrigem}?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result == MessageBoxResult.Yes)
        {
            var clonarBanco = new ClonarBanco();

            var loadingWindow = new BrimeRixGui.Windows.LoadingWindow();
            new Thread(() =>
            {
                try
                {
                    clonarBanco._(new ClonarBanco.Input
                    {
                        BancoOrigem = nomeBancoOrigem,
                        BancoDestino = nomeBancoDestino,
                    }, DadosConexaoSqlServer.ObterDadosConexao())
                    .RBang();
                }
                catch (Exception ex)
                {
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    // Dispatcher.Invoke moves the close and the event onto the UI thread that owns
                    // the window. Because it sits in finally, it runs even when cloning fails.
                    Dispatcher.Invoke(() =>
                    {
                        loadingWindow.Close();
                        OnFinalizado?.Invoke();
                    });
                }
            }).Start();

            loadingWindow.Show();
        }
    }
}
