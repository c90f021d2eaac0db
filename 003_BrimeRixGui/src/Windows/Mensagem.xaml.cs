/*
 * Shows a titled window with a message and a details text, where the copy button puts only the
 * details text on the clipboard.
 */
using System.Windows;

namespace BrimeRixGui.Windows
{
    public partial class Mensagem : Window
    {

        public Mensagem()
        {
        }

        public Mensagem(string titulo, string mensagem, string detalhes)
        {
            InitializeComponent();

            txtMensagem.Text = mensagem;
            txtDetalhes.Text = detalhes;
            Title = titulo;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
        }

        private void btnCopiarMensagemDetalhes_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtDetalhes.Text);
        }
    }
}
