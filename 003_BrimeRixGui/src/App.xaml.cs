using System.Windows;
using System.Windows.Threading;

namespace BrimeRixGui
{
    public partial class App : Application
    {
        public App()
        {
            DispatcherUnhandledException += ErroNaoTratado;
        }

        /// <summary>
        /// An error on the UI thread is shown instead of ending the program; an error before the
        /// main window has loaded (e.g. no saved login) ends it after the message.
        /// </summary>
        private void ErroNaoTratado(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            new Log(nameof(App)).Error(e.Exception.ToString());
            var excecao = e.Exception.InnerException ?? e.Exception;
            MessageBox.Show(excecao.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;

            if (MainWindow == null || !MainWindow.IsLoaded)
            {
                Shutdown(1);
            }
        }
    }
}
