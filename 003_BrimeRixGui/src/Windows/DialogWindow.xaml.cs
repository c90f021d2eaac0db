using System.Windows;
using System.Windows.Controls;

namespace BrimeRixGui.Windows
{
    /// <summary>
    /// Shows one page. TAMANHO_CUSTOMIZADO uses the given height and width; AJUSTAR_AO_CONTEUDO
    /// sizes the window to the page and ignores them.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public enum TamanhoDaJanela
        {
            TAMANHO_CUSTOMIZADO,
            AJUSTAR_AO_CONTEUDO
        }

        public DialogWindow(Page page, TamanhoDaJanela tamanho = TamanhoDaJanela.AJUSTAR_AO_CONTEUDO, double altura = 600, double largura = 800)
        {
            InitializeComponent();

            // Window.Title refuses null: a page without a title leaves the window's title as it is
            Title = page.Title ?? Title;
            Content = page;

            if (tamanho == TamanhoDaJanela.TAMANHO_CUSTOMIZADO)
            {
                Height = altura;
                Width = largura;
            }
            else
            {
                SizeToContent = SizeToContent.WidthAndHeight;
            }
        }
    }
}
