using System.Windows;
using System.Windows.Threading;
using BrimeRixGui.Windows;

namespace BrimeRixGui
{
    public partial class App : Application
    {
        public App()
        {
            DispatcherUnhandledException += ErroNaoTratado;
        }

        /// <summary>
        /// The UI thread's counterpart of TratarExcecaoDesconhecidaDeBackgroundThread: logs the error
        /// and shows it instead of ending the program; an error before the main window has loaded
        /// (e.g. no saved login) ends it after the message.
        /// </summary>
        private void ErroNaoTratado(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            new Log(nameof(App)).Error(e.Exception.ToString());
            var janelaPrincipalCarregada = MainWindow != null && MainWindow.IsLoaded;
            // A constructor's error at the start comes wrapped by the XAML loader
            new Mensagem("Erro", e.Exception.GetBaseException().Message, e.Exception.ToString()).ShowDialog();
            e.Handled = true;

            if (!janelaPrincipalCarregada)
            {
                Shutdown(1);
            }
        }
    }
}
