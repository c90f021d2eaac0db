using System;
using System.Windows;

namespace BrimeRixGui.Windows
{
    public partial class LoadingWindow : Window
    {
        private bool fechada;

        public LoadingWindow() : this(null)
        {
        }

        /// <summary>
        /// A null message keeps the default text.
        /// </summary>
        public LoadingWindow(string mensagem)
        {
            InitializeComponent();

            if (mensagem != null)
            {
                txtMensagem.Text = mensagem;
            }
        }

        /// <summary>
        /// May be called from any thread: the text is set on the window's own thread.
        /// </summary>
        public void AtualizarMensagem(string mensagem)
        {
            Dispatcher.Invoke(() => txtMensagem.Text = mensagem);
        }

        /// <summary>
        /// Some pages close the window twice; the second call does nothing.
        /// </summary>
        public new void Close()
        {
            if (fechada)
            {
                return;
            }

            fechada = true;
            base.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            fechada = true;
            base.OnClosed(e);
        }
    }
}
