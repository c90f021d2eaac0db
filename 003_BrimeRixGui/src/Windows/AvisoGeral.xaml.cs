/*
 * A notice window that shows the given title and message and closes when its OK button is clicked.
 */
using System.Windows;

namespace BrimeRixGui.Windows
{
    public partial class AvisoGeral : Window
    {
        public AvisoGeral(string titulo, string mensagem)
        {
            InitializeComponent();

            Title = titulo;
            txtMensagem.Text = mensagem;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
