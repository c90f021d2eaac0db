/*
 * Lets the user point a database at a new local name with a change description, running the
 * AlterarBanco use case on a worker thread while a modal loading window holds the UI. The click
 * handler reads the text boxes, starts the thread, then blocks in the loading window's ShowDialog.
 * The worker opens its own context, shows an error dialog for one specific error code and passes
 * every other result through RBang. Its finally block closes the loading window and raises
 * OnFinalizado on the UI thread.
 */
using System;
using System.Windows;
using BrimeRix;
using BrimeRix.DB;
using BrimeRix.DB.Models;
using BrimeRix.UseCases.Negocio;
using BrimeRix.Utils;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Interop;

namespace BrimeRixGui.Pages
{
    public partial class AlterarBancoPage
    {
        private Windows.LoadingWindow loadingWindow;
        public event Action OnFinalizado;
        private Model model;

        private string nomeBanco { get; set; }

        public AlterarBancoPage(Model model)
        {
            this.InitializeComponent();
            this.model = model;
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            new Log("btnSalvar_Click");

            // Created before the thread starts so that the worker's finally block always has a
            // window to close.
            this.loadingWindow = new Windows.LoadingWindow(null);

            // WPF controls may only be read on their own thread, so both texts are captured here
            // for the worker lambda.
            string descricaoAlteracao = this.txtDescricaoAlteracao.Text.Trim();
            string nomeBancoLocal = this.txtNomeBanco.Text.Trim();

            var thread = new Thread(() =>
            {
                try
                {
                    using (var dbContext = new ObterDBContextGui().Executar())
                    {
                        var input = new AlterarBanco.Input()
                        {
                            CodigoBanco = model.CodigoBanco,
                            DescricaoAlteracao = descricaoAlteracao,
                            OidUsuario = UsuarioLogado.Obter().Oid,
                            NomeBancoLocal = nomeBancoLocal
                        };

                        var resultado = new AlterarBanco()._(input, dbContext, DadosConexaoSqlServer.ObterDadosConexao());
                        if (resultado.Status == StatusOperacao.ERRO && resultado.Erro.CodigoErro == AlterarBanco.CODIGO_ERRO_BANCO_NAO_PODE_SER_ALTERADO)
                        {
                            // The dialog must be built on the UI thread; Invoke also keeps the
                            // worker waiting until the user dismisses it.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                var windowErroValidacao = new Windows.AvisoGeral("ERRO", resultado.Erro.Mensagem);
                                windowErroValidacao.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                windowErroValidacao.ShowDialog();
                            });

                            // Returning still runs the finally block, so the loading window closes
                            // and OnFinalizado fires on this path too.
                            return;
                        }

                        // Results other than the handled error code go through RBang; any
                        // exception it or the use case throws reaches the catch below.
                        resultado.RBang();
                    }
                }
                catch (Exception ex)
                {
                    TratarExcecaoDesconhecidaDeBackgroundThread.Executar(ex);
                }
                finally
                {
                    // Runs after success, after the handled error and after an exception alike, so
                    // callers get OnFinalizado exactly once per click.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.loadingWindow.Close();
                        this.OnFinalizado?.Invoke();
                    });
                }
            });
            thread.Start();
            // ShowDialog runs a nested message loop, so the worker's Dispatcher.Invoke calls are
            // processed while it blocks here.
            this.loadingWindow.ShowDialog();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The warning names the database from the model passed in by the caller.
            this.lblAviso.Text = $"ATENÇÃO: CERTIFIQUE-SE QUE O NOME INFORMADO É A VERSÃO MAIS RECENTE DO BANCO {this.model.NomeBanco}. SE NÃO TIVER CERTEZA DISSO, FAÇA NOVO DOWNLOAD. ESTA OPERAÇÃO PODE CORROMPER ESTE BANCO!!!";
        }

        public class Model
        {
            public string CodigoBanco { get; set; }
            public string NomeBanco { get; set; }
        }
    }
}
