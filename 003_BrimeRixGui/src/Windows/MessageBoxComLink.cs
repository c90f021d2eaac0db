/*
 * Builds a small alert window in code, with wrapped text and an optional hyperlink, then shows it
 * modally. An optional callback runs when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Diagnostics;

namespace BrimeRixGui.Windows
{
    public class MessageBoxComLink
    {
        public void Show(string texto, string? link = null, string? textoLink = null, Action? onClose = null)
        {
            // Cria uma nova janela personalizada
            var customMessageBox = new Window
            {
                Width = 300,
                Height = 300,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "Alerta",
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                Topmost = true
            };

            // Cria um StackPanel para organizar os elementos
            var stackPanel = new StackPanel
            {
                Margin = new Thickness(10),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Adiciona o texto principal
            var textBlock = new TextBlock
            {
                Text = texto,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            stackPanel.Children.Add(textBlock);

            // Adiciona o link se estiver definido
            if (!string.IsNullOrEmpty(link))
            {
                // new Uri throws UriFormatException if link is not an absolute URI, before any
                // window is shown.
                var hyperlink = new Hyperlink
                {
                    NavigateUri = new Uri(link),
                    TargetName = "_blank",
                    Foreground = Brushes.Blue,
                    TextDecorations = null // Remove o sublinhado
                };
                // Abre o link no navegador padrão
                hyperlink.RequestNavigate += (s, e) =>
                {
                    // UseShellExecute must be true for a URL to be handed to the default browser
                    // on .NET Core and later.
                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
                    {
                        UseShellExecute = true,
                        Verb = "open"
                    });
                };

                var linkTextBlock = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap
                };
                linkTextBlock.Inlines.Add(hyperlink);
                // With no textoLink the link shows the raw URL as its text.
                hyperlink.Inlines.Add(!string.IsNullOrEmpty(textoLink) ? textoLink : link);

                stackPanel.Children.Add(linkTextBlock);
            }

            customMessageBox.Content = stackPanel;

            if (onClose != null)
            {
                // Runs however the window is closed, including the title bar button.
                customMessageBox.Closed += (s, e) => onClose();
            }
  
            // Blocks the caller until the alert is closed.
            customMessageBox.ShowDialog();
        }
    }
}
