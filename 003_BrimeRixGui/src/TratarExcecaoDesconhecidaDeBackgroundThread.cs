using System;
using System.Windows;
using BrimeRixGui.Windows;

namespace BrimeRixGui
{
    public static class TratarExcecaoDesconhecidaDeBackgroundThread
    {
        /// <summary>
        /// Logs the error and shows it on the UI thread; returns when the user closes the message.
        /// </summary>
        public static void Executar(Exception ex)
        {
            new Log(nameof(TratarExcecaoDesconhecidaDeBackgroundThread)).Error(ex.ToString());

            Application.Current.Dispatcher.Invoke(() =>
            {
                new Mensagem("Erro", ex.Message, ex.ToString()).ShowDialog();
            });
        }
    }
}
