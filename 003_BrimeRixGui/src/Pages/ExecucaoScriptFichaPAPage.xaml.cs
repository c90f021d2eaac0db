/*
 * Runs the scripts of one or more Fichas/PAs against a named database. The number list is
 * validated and confirmed on the UI thread. A background thread then calls
 * ExecutarScriptDeFichaPAEmBanco with the logged-in user's token and id and the services it needs,
 * while a modal loading window waits. A failure goes to the background-exception handler. Either
 * way, the window closes and OnFinalizado fires on the UI thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BrimeRix;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.Intranet;
using BrimeRix.UseCases.Negocio;
using BrimeRix.UseCases.S3;
using BrimeRixGui.Windows;

namespace BrimeRixGui.Pages;

public partial class ExecucaoScriptFichaPAPage : Page
{
    public string NomeBanco { get; set; }
    public event Action OnFinalizado;

    public ExecucaoScriptFichaPAPage(string nomeBanco)
    {
        InitializeComponent();
        NomeBanco = nomeBanco;
    }

    private void btnExecutar_Click(object sender, RoutedEventArgs e)
    {
        // A blank box is refused before any parsing.
        if (string.IsNullOrEmpty(txtNumeroFichaPA.Text.Trim()))
        {
            MessageBox.Show("Informe o número das Fichas ou PAs", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Entries are split on commas; an empty or non-numeric entry such as "12,abc" is refused
        // before any confirmation is shown. Spaces around numbers are tolerated by int.Parse.
        var numerosFichasPAsStr = txtNumeroFichaPA.Text.Trim().Split(",").ToList();
        if (numerosFichasPAsStr.Any(n => !int.TryParse(n, out _)))
        {
            MessageBox.Show("Informe somente números separados por vírgula", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        // Parse cannot fail here because every entry passed TryParse above. For example, "3, 7"
        // becomes [3, 7] and the confirmation lists "3, 7".
        var numerosFichasPAs = numerosFichasPAsStr.Select(int.Parse).ToList();

        MessageBoxResult result = MessageBox.Show($"Confirma a execução dos scripts das Fichas/PAs {string.Join(", ", numerosFichasPAs)} no banco {NomeBanco}?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result == MessageBoxResult.Yes)
        {

            var loadingWindow = new BrimeRixGui.Windows.LoadingWindow("Executando...");
            new Thread(() =>
            {
                try
                {
                    new ExecutarScriptDeFichaPAEmBanco()._(new ExecutarScriptDeFichaPAEmBanco.Input
                    {
                        NumerosFichasPAs = numerosFichasPAs,
                        NomeBanco = NomeBanco,
                        Token = UsuarioLogado.Obter().Token,
                        OidUsuarioLogado = UsuarioLogado.Obter().Oid,
                    }, new ExecutarScriptDeFichaPAEmBanco.ParametrosCasoDeUso
                    {
                        RestaurarBanco = new RestaurarBanco(),
                        DadosConexao = DadosConexaoSqlServer.ObterDadosConexao() with { Banco = NomeBanco },
                        DbContext = new ObterDBContextGui().Executar(),
                        BaixarArquivoS3 = new BaixarArquivoS3(),
                        ExtrairBackup = new ExtrairBackup(),
                        BuscarScriptFichaPA = new BuscarScriptFichaPA(),
                        AlterarBanco = new AlterarBanco()
                    })
                    .RBang();
                }
                catch (Exception ex)
                {
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    // Runs on the UI thread so the window is closed by the thread that created it.
                    // As part of finally, this happens whether or not the scripts succeed.
                    Dispatcher.Invoke(() =>
                    {
                        loadingWindow.Close();
                        OnFinalizado?.Invoke();
                    });
                }
            }).Start();

            // ShowDialog keeps this handler waiting until the close queued from the background
            // thread runs.
            loadingWindow.ShowDialog();
        }
    }
}
