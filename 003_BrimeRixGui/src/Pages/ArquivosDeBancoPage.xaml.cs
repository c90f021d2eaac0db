/*
 * Shows the files of one database in a grid and lets the user read each file's change description.
 * The files are fetched when the page loads, through the ListarArquivosBanco use case, on the UI
 * thread. A button in each row opens a Mensagem window with that file's description.
 */
using System.Windows;
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.DB.Models;
using BrimeRix.UseCases.Negocio;
using BrimeRix.Utils;
using System.Windows.Controls;
using System.Windows.Interop;

namespace BrimeRixGui.Pages
{
    public partial class ArquivosDeBancoPage
    {
        private Model model;

        public ArquivosDeBancoPage(Model model)
        {
            this.InitializeComponent();
            this.model = model;
            this.txtIdentificacao.Text = $"Arquivos do banco {model.NomeBanco} (código {model.CodigoBanco})";
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.AtualizarListaArquivosBanco();
        }

        private void AtualizarListaArquivosBanco()
        {
            using (var dbContext = new ObterDBContextGui().Executar())
            {
                // Runs synchronously on the UI thread; RBang is applied to the result before its
                // ArquivosBanco list becomes the grid's source.
                dgArquivosBanco.ItemsSource = new ListarArquivosBanco()._(new ListarArquivosBanco.Input
                {
                    CodigoBanco = model.CodigoBanco
                }, dbContext).RBang().ArquivosBanco;
            }
        }

        private void BotaoMaisInformacoesClicado(object sender, RoutedEventArgs e)
        {
            // Each row button's DataContext is its row item; if it is not a file entry, the
            // null-conditional check below returns early.
            var arquivo = (sender as Button).DataContext as ListarArquivosBanco.Output.Arquivo;

            // Files without a change description open nothing.
            if (string.IsNullOrEmpty(arquivo?.Alteracao))
            {
                return;
            }

            // A null file name becomes an empty message line; the description goes into the
            // details field, which the window's copy button copies.
            new Windows.Mensagem("Consultando descrição do arquivo", arquivo.NomeArquivo ?? "", arquivo.Alteracao)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }

        public class Model
        {
            public string CodigoBanco { get; set; }
            public string NomeBanco { get; set; }
        }
    }
}
