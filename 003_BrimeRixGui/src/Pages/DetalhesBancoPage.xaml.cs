/*
 * Shows a database's details: name and code, description, comma-joined tags, its files and its
 * family of related databases. Page_Loaded fills these from the Model given to the constructor. It
 * queries ListarArquivosBanco and ListarDescendenciaBanco synchronously on the UI thread, each
 * with its own short-lived DB context. Double-clicking a file row or the description opens the
 * full text in a Mensagem window. Double-clicking a family row looks that database up by name and
 * opens another DetalhesBancoPage for it in a DialogWindow.
 */
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using BrimeRixGui.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static BrimeRix.UseCases.Negocio.ListarDescendenciaBanco.Output;
using static BrimeRixGui.Pages.DetalhesBancoPage.Model;

namespace BrimeRixGui.Pages
{
    public partial class DetalhesBancoPage
    {
        public event Action? OnFinalizado;

        /// <summary>
        /// Set once by the constructor and read by every loader and handler; DadosBanco is
        /// dereferenced on load, so it must not be null by then.
        /// </summary>
        private Model model;

        public DetalhesBancoPage(Model model)
        {
            InitializeComponent();

            this.model = model;
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            lblIdentificacaoBanco.Text = $"Dados do banco {model.DadosBanco.Nome} (código {model.DadosBanco.Codigo})";
            txtDescricao.Text = model.DadosBanco.Descricao;
            // Null and empty tag arrays both yield an empty box; otherwise tags a and b show as
            // "a,b".
            txtTags.Text = model.DadosBanco.Tags != null && model.DadosBanco.Tags.Count() > 0
                ? string.Join(",", model.DadosBanco.Tags)
                : string.Empty;

            AtualizarListaArquivos();
            AtualizarListaFamilia();
        }

        private void AtualizarListaFamilia()
        {
            using var db = new ObterDBContextGui().Executar();

            var resultado = new ListarDescendenciaBanco()._(
                new ListarDescendenciaBanco.Input()
                {
                    CodigoBanco = model.DadosBanco.Codigo,
                },
                db
            ).RBang();

            // The projection is not materialized, so the DataGrid enumerates it; row order is
            // whatever ListarDescendenciaBanco returns.
            dgFamiliaBanco.ItemsSource = resultado.BancosFamilia.Select(a => new ItemGeracaoBanco() {
                Ordem = a.Ordem,
                Nome = a.Nome,
                CriadoEm = a.CriadoEm,
                CriadoPor = a.CriadoPor,
                Excluido = a.Excluido
            });
        }

        private void AtualizarListaArquivos()
        {
            using var db = new ObterDBContextGui().Executar();

            var resultado = new ListarArquivosBanco()._(
                new ListarArquivosBanco.Input()
                {
                    CodigoBanco = model.DadosBanco.Codigo,
                },
                db
            ).RBang();

            // CriadoEm becomes day/month/year hour:minute text, or empty when null; the list is
            // materialized with the highest Ordem first.
            dgArquivosBanco.ItemsSource = resultado.ArquivosBanco.Select(a => new ArquivoBanco() {
                Ordem = a.Ordem,
                Nome = a.NomeArquivo,
                CriadoEm = a.CriadoEm?.ToString("dd/MM/yyyy HH:mm") ?? string.Empty,
                CriadoPor = a.CriadoPorNome,
                AlteracaoCompleta = a.Alteracao,
                AlteracaoAbreviada = (a.Alteracao ?? "").Length <= 50
                    ? (a.Alteracao ?? "")
                    : (a.Alteracao ?? "")[..50] + "...",
            }).OrderByDescending(o => o.Ordem).ToList();
        }

        private void ArquivoBanco_DoubleClick(object sender, RoutedEventArgs e)
        {
            // Expects sender to be a DataGridRow bound to an ArquivoBanco; rows with no change
            // text open nothing.
            var row = (sender as DataGridRow).Item as ArquivoBanco;

            if (string.IsNullOrEmpty(row.AlteracaoCompleta)) {
                return;
            }

            var janela = new Mensagem(
                "Consultando descrição do arquivo",
                row.Nome ?? "",
                row.AlteracaoCompleta ?? "")
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            janela.ShowDialog();
        }

        private void FamiliaBanco_DoubleClick(object sender, RoutedEventArgs e)
        {
            var row = (sender as DataGridRow).Item as ItemGeracaoBanco;

            // Rows without a name and deleted entries are skipped, since the lookup below searches
            // by name.
            if (row == null || string.IsNullOrEmpty(row.Nome) || row.Excluido)
            {
                return;
            }

            // Unlike the loaders, this context is built from the BrimeRix.CLI access data; it is
            // disposed when the handler returns.
            using var db = new BrimeRix.DB.ObterDBContext()._(
                BrimeRix.CLI.ObterDadosDeAcessoBancoBrimeRixParaCLI._
            );

            // First throws when the name search finds no database; if several match, only the
            // first is shown.
            var banco = new BuscarBancos()._(db, new BuscarBancos.Input()
            {
                NomeBanco = row.Nome
            }).RBang().Bancos.First();

            // The nested page gets a Model rebuilt from the search result, so it loads its own
            // files and family the same way when it opens.
            var paginaDetalhesBanco = new DetalhesBancoPage(new()
                {
                    DadosBanco = new() {
                        Codigo = banco.Codigo,
                        Nome = banco.Nome,
                        Descricao = banco.Descricao,
                        Tags = banco.Tags,
                    },
                });

            var janela = new DialogWindow(
                paginaDetalhesBanco,
                DialogWindow.TamanhoDaJanela.TAMANHO_CUSTOMIZADO,
                600,
                800
            );

            janela.ShowDialog();
        }

        private void TextBox_Descricao_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var texto = (sender as System.Windows.Controls.TextBox).Text;

            // An empty description opens nothing; otherwise the same Mensagem window as for file
            // rows is used, with the identification label and a fixed heading.
            if (string.IsNullOrEmpty(texto))
            {
                return;
            }

            var janela = new Mensagem(lblIdentificacaoBanco.Text, "Descrição do banco", texto)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            janela.ShowDialog();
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
                /// <summary>
                /// Held as preformatted text, already converted by AtualizarListaArquivos.
                /// </summary>
                public string CriadoEm { get; set; }
                public string CriadoPor { get; set; }
                public string AlteracaoAbreviada { get; set; }
                public string AlteracaoCompleta { get; set; }
                public int Ordem { get; set; }
            }
        }
    }
}
