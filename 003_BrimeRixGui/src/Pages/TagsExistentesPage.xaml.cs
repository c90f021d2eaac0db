/*
 * Lists the tags returned by ListarTagsExistentes, one per line.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrimeRix.DB;
using BrimeRix.UseCases.BrimeRixDb.Banco.Tags;

namespace BrimeRixGui.Pages;

public partial class TagsExistentesPage : Page
{
    public TagsExistentesPage()
    {
        InitializeComponent();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        var tags = new ListarTagsExistentes()._(new ObterDBContextGui().Executar()).RBang().Tags;

        // Tags are sorted with the default string ordering before being joined with newlines.
        txtTagsExistentes.Text = string.Join("\n", tags.OrderBy(t => t));
    }
}
