/*
 * Shows and edits one bank's name, description and tags, and lists the bank's files from the
 * database. The caller passes the bank's data in a Model. On load the form is filled from that
 * Model, the original tags are kept, and the file grid is filled through a fresh database context.
 * Saving writes the name and description, writes the tags only when they differ from the original,
 * and raises OnFinalizado. Editing a file opens a modal dialog, and the grid reloads when that
 * dialog finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrimeRix.UseCases.BrimeRixDb.Banco.Tags;
using BrimeRix.UseCases.Negocio;
using BrimeRixGui.Windows;

namespace BrimeRixGui.Pages;

public partial class DetalhesEdicaoBancoPage : Page
{
    private Model model;
    public event Action OnFinalizado;
    /// <summary>
    /// Tags as they were at load time. Save compares the new list to this one, element by element
    /// and in order, to decide whether EditarTags runs.
    /// </summary>
    private string[] tagsOriginais;
    public DetalhesEdicaoBancoPage(Model model)
    {
        InitializeComponent();
        this.model = model;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        lblIdentificacaoBanco.Text = $"Dados do banco {model.DadosBanco.Nome} (código {model.DadosBanco.Codigo})";
        txtDescricao.Text = model.DadosBanco.Descricao;
        txtNome.Text = model.DadosBanco.Nome;
        // Tags are joined with a bare comma, so ["a","b"] shows as "a,b". That is the same form
        // the save handler splits back into ["a","b"].
        txtTags.Text = model.DadosBanco.Tags != null && model.DadosBanco.Tags.Count() > 0 ? string.Join(",", model.DadosBanco.Tags) : string.Empty;

        tagsOriginais = model.DadosBanco.Tags;

        AtualizarListaArquivos();
    }

    /// <summary>
    /// Rebuilds the grid from the database each time, using its own context that is disposed at the
    /// end. It runs on load and again after a file edit dialog finishes.
    /// </summary>
    private void AtualizarListaArquivos()
    {
        using (var dbContext = new ObterDBContextGui().Executar())
        {
            var resultadoListagemArquivosBanco = new ListarArquivosBanco()._(input: new ListarArquivosBanco.Input
            {
                CodigoBanco = model.DadosBanco.Codigo
            }
            , dbContext
            ).RBang();

            dgArquivosBanco.ItemsSource = resultadoListagemArquivosBanco.ArquivosBanco.Select(a => new Model.ArquivoBanco
            {
                Nome = a.NomeArquivo,
                CriadoEm = a.CriadoEm?.ToString("dd/MM/yyyy HH:mm") ?? string.Empty,
                CriadoPor = a.CriadoPorNome,
                AlteracaoAbreviada = string.IsNullOrEmpty(a.Alteracao) ? null : a.Alteracao.Length < 50 ? a.Alteracao : a.Alteracao?.Substring(0, 50) + "...",
                AlteracaoCompleta = a.Alteracao,
            }).ToList();
        }
    }

    private void ArquivoBanco_DoubleClick(object sender, RoutedEventArgs e)
    {
        var datagridRow = sender as DataGridRow;
        var arquivo = datagridRow.Item as Model.ArquivoBanco;

        // Files without a description open no window.
        if (string.IsNullOrEmpty(arquivo.AlteracaoCompleta)) return;
        new Mensagem("Consultando descrição do arquivo", arquivo.Nome ?? "", arquivo.AlteracaoCompleta ?? "")
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        }.ShowDialog();
    }

    private void btnSalvar_Click(object sender, RoutedEventArgs e)
    {
        using (var dbContext = new ObterDBContextGui().Executar())
        {
            new AlterarInformacoesBanco()._(new AlterarInformacoesBanco.Input
            {
                CodigoBanco = model.DadosBanco.Codigo,
                Nome = txtNome.Text.Trim(),
                Descricao = txtDescricao.Text.Trim(),
                OidUsuario = UsuarioLogado.Obter().Oid
            }, dbContext).RBang();

            // Split is on commas only, with no trimming of each piece, so "a, b" yields "a" and "
            // b". A blank box gives no tags, so clearing the box removes them.
            var tags = !string.IsNullOrEmpty(txtTags.Text.Trim()) ? txtTags.Text.Trim().Split(',') : new string[0];

            // A change of order counts as a change: original ["a","b"] against typed "b,a" sends
            // the edit. With no original tags, any entry is sent, even an empty one.
            if (tags != null && (tagsOriginais == null || !tags.SequenceEqual(tagsOriginais)))
            {
                new EditarTags()._(new EditarTags.Input
                {
                    CodigoBanco = model.DadosBanco.Codigo,
                    Tags = tags
                }, dbContext)
                .RBang();
            }

            // Raised inside the using block, once both writes have returned.
            OnFinalizado?.Invoke();
        }
    }

    private void BotaoEditarArquivoBancoClicado(object sender, RoutedEventArgs e)
    {
        // The button sits in a grid row, so its DataContext is that row's ArquivoBanco.
        var arquivo = (sender as Button).DataContext as Model.ArquivoBanco;

        var paginaEdicao = new DetalhesEdicaoArquivoBancoPage(new DetalhesEdicaoArquivoBancoPage.Model
        {
            DadosBanco = new DetalhesEdicaoArquivoBancoPage.Model.Banco
            {
                Codigo = model.DadosBanco.Codigo,
                Nome = model.DadosBanco.Nome
            },
            DadosArquivoBanco = new DetalhesEdicaoArquivoBancoPage.Model.ArquivoBanco
            {
                Nome = arquivo.Nome,
                Alteracao = arquivo.AlteracaoCompleta
            }
        });

        var dialogWindow = new DialogWindow(paginaEdicao);
        // The handler is attached before ShowDialog, which blocks until the dialog closes. The
        // handler closes the dialog and refreshes the grid so the edit shows.
        paginaEdicao.OnFinalizado += () =>
        {
            dialogWindow.Close();
            AtualizarListaArquivos();
        };

        dialogWindow.ShowDialog();
    }

    private void btnListarTagsExistentes_Click(object sender, RoutedEventArgs e)
    {
        var pagina = new TagsExistentesPage();
        var dialog = new DialogWindow(pagina, DialogWindow.TamanhoDaJanela.AJUSTAR_AO_CONTEUDO);
        dialog.ShowDialog();
    }

    public class Model
    {
        public Banco DadosBanco { get; set; }
        public List<ArquivoBanco> Arquivos { get; set; }

        public class Banco
        {
            public string Codigo { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public string[] Tags { get; set; }
        }

        public class ArquivoBanco
        {
            public string Nome { get; set; }
            public string CriadoEm { get; set; }
            public string CriadoPor { get; set; }
            public string AlteracaoAbreviada { get; set; }
            public string AlteracaoCompleta { get; set; }
        }
    }
}
