/*
 * Edits the change description of one file of a database. The constructor fills the labels and
 * text box from the Model. The save button writes the trimmed text back through
 * AlterarInformacoesArquivoBanco with the logged-in user's Oid, synchronously on the UI thread,
 * and then raises OnFinalizado.
 */
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.UseCases.Negocio;
using System;
using System.Windows;

namespace BrimeRixGui.Pages
{
    public partial class DetalhesEdicaoArquivoBancoPage
    {
        public event Action? OnFinalizado;

        private Model model;

        public DetalhesEdicaoArquivoBancoPage(Model model)
        {
            InitializeComponent();

            this.model = model;
            // Model, DadosBanco and DadosArquivoBanco are read right here, so all must be set
            // before the page is built.
            lblIdentificacaoBanco.Text = $"Banco {model.DadosBanco.Nome} (código {model.DadosBanco.Codigo})";
            lblIdentificacaoArquivoBanco.Text = "Arquivo " + model.DadosArquivoBanco.Nome;
            txtAlteracao.Text = model.DadosArquivoBanco.Alteracao;
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            using var db = new ObterDBContextGui().Executar();

            new AlterarInformacoesArquivoBanco()._(
                new AlterarInformacoesArquivoBanco.Input()
                {
                    CodigoBanco = model.DadosBanco.Codigo,
                    NomeArquivo = model.DadosArquivoBanco.Nome,
                    Alteracao = txtAlteracao.Text.Trim(),
                    OidUsuario = UsuarioLogado.Obter().Oid,
                },
                db
            ).RBang();

            // Raised only after the save call and RBang return; if either throws, OnFinalizado
            // does not fire.
            OnFinalizado?.Invoke();
        }

        public class Model
        {
            public Banco DadosBanco { get; set; }
            public ArquivoBanco DadosArquivoBanco { get; set; }

            public class ArquivoBanco
            {
                public string Nome { get; set; }
                public string Alteracao{ get; set; }
            }

            public class Banco
            {
                public string Codigo { get; set; }
                public string Nome { get; set; }
            }
        }
    }
}
