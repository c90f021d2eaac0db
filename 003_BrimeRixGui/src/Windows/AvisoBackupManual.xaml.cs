using System;
using System.Windows;

namespace BrimeRixGui.Windows
{
    public partial class AvisoBackupManual : Window
    {
        public event Action OnEstouCiente;

        public AvisoBackupManual()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the notice first, so what the handler opens is not hidden behind it.
        /// </summary>
        private void btnEstouCiente_Click(object sender, RoutedEventArgs e)
        {
            Close();
            OnEstouCiente?.Invoke();
        }
    }
}
