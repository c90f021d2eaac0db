/*
 * Reverts a database to its snapshot. The name box is pre-filled from the bank selected on
 * BancosPage, and the snapshot name is derived from it. The restore runs on a background thread
 * behind a modal loading window. Whatever the outcome, the window is closed and OnFinalizado is
 * raised on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BrimeRix.UseCases.SqlServer;
using BrimeRixGui.Windows;

namespace BrimeRixGui.Pages;

public partial class RestaurarSnapshotPage : Page
{
    public event Action OnFinalizado;
    public RestaurarSnapshotPage()
    {
        InitializeComponent();
        ObterSugestaoNomeBanco();
    }

    private void btnRestaurarSnapshot_Click(object sender, RoutedEventArgs e)
    {
        var loadingWindow = new LoadingWindow();

        var restaurarSnapshot = new RestaurarSnapshot();
        var nomeBanco = txtNomeBanco.Text.Trim();
        // The snapshot name is the database name plus "_snapshot", so "Vendas" becomes
        // "Vendas_snapshot".
        var nomeSnapshot = $"{nomeBanco}_snapshot";

        new Thread(() =>
        {
            try
            {
                restaurarSnapshot._(new RestaurarSnapshot.Input
                {
                    DadosConexao = DadosConexaoSqlServer.ObterDadosConexao() with { Banco = nomeBanco },
                    NomeSnapshot = nomeSnapshot,
                })
                .RBang();
            }
            catch (Exception ex)
            {
                TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
            }
            finally
            {
                Dispatcher.Invoke(() =>
                {
                    loadingWindow.Close();
                    OnFinalizado?.Invoke();
                });
            }
        }).Start();

        loadingWindow.ShowDialog();
    }

    private void ObterSugestaoNomeBanco()
    {
        var sugestao = BrimeRixGui.Pages.BancosPage.bancoSelecionado;
        // With no selection, the box keeps whatever the XAML gave it.
        if (sugestao != null)
        {
            txtNomeBanco.Text = sugestao;
        }
    }
}
