/*
 * Each step returns its own failure and stops the flow, in this order: parent lookup, copy check,
 * name check, code reservation, restore, registration. The restore happens before registration,
 * and nothing here removes the restored local database if registration fails. Unexpected
 * exceptions are logged in full and returned with the parent's code.
 */
using BrimeRix.DB;
using BrimeRix.Logs;
using BrimeRix.UseCases.BrimeRixDb.Banco;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.S3;
using BrimeRix.UseCases.SqlServer;
using BrimeRix.Utils;

namespace BrimeRix.UseCases.Negocio
{
    /// <summary>
    /// Copia um banco do catalogo num banco filho: pega o proximo codigo, restaura a versao mais nova do
    /// pai no SQL Server local com o nome do filho (RestaurarBanco) e registra o filho a partir dele com
    /// os passos de CriarNovoBanco, guardando o pai em BancoPaiId. Recusa um pai com BloquearCopia.
    /// </summary>
    public class CriarBancoFilho
    {
        public class Input
        {
            public string CodigoBancoPai { get; set; }
            public string Nome { get; set; }
            public int OidUsuario { get; set; }
            public bool UsarCodigoComoNome { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, DadosConexao dadosConexao, BrimeRixDBContext dbContext)
        {
            try
            {
                var pai = dbContext.Bancos.FirstOrDefault(b => b.Codigo == input.CodigoBancoPai && (b.Excluido == null || b.Excluido == 0));

                if (pai == null)
                {
                    return ResultadoOperacao<Output>.Falha($"Banco de código {input.CodigoBancoPai} não encontrado");
                }

                // Only BloquearCopia equal to 1 refuses the copy here.
                if (pai.BloquearCopia == 1)
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {pai.Nome} não pode ser copiado");
                }

                // The name is trimmed, so a name of only spaces counts as empty. With
                // UsarCodigoComoNome, the typed name is ignored and replaced by the new code.
                var nome = input.Nome?.Trim();
                if (!input.UsarCodigoComoNome && string.IsNullOrEmpty(nome))
                {
                    return ResultadoOperacao<Output>.Falha("Informe o nome do banco ou use o código como nome");
                }

                // The code is taken before the restore because, with UsarCodigoComoNome, it is
                // also the name of the local database.
                var proximoCodigo = new ObterProximoCodigoBanco()._(dbContext);
                if (proximoCodigo.Status == StatusOperacao.ERRO)
                {
                    return ResultadoOperacao<Output>.Falha(proximoCodigo.Erro.Mensagem);
                }

                var codigo = proximoCodigo.Resultado.Codigo;
                if (input.UsarCodigoComoNome)
                {
                    nome = codigo;
                }

                // Restores the parent's latest version under the child's name, removing the .bak
                // afterwards.
                var restauracao = new RestaurarBanco()._(new RestaurarBanco.Input
                {
                    CodigoBanco = pai.Codigo,
                    NomeBancoLocal = nome,
                    ExcluirBakAposRestauracao = true,
                }, dadosConexao, dbContext, new BaixarArquivoS3(), new ExtrairBackup());
                if (restauracao.Status == StatusOperacao.ERRO)
                {
                    return ResultadoOperacao<Output>.Falha(restauracao.Erro.Mensagem);
                }

                // Descricao and Tags are copied from the parent. The version text cites the
                // parent, for example "Cópia do banco Vendas (código B7)" for parent Vendas with
                // code B7.
                var registro = new CriarNovoBanco()._Registrar(new CriarNovoBanco.Registro
                {
                    Codigo = codigo,
                    Nome = nome,
                    Descricao = pai.Descricao,
                    Tags = pai.Tags,
                    BancoPaiId = pai.Id,
                    NomeBancoLocal = nome,
                    DescricaoAlteracao = $"Cópia do banco {pai.Nome} (código {pai.Codigo})",
                    OidUsuario = input.OidUsuario,
                }, dbContext, dadosConexao);

                return registro.Status == StatusOperacao.ERRO
                    ? ResultadoOperacao<Output>.Falha(registro.Erro.Mensagem)
                    : ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(CriarBancoFilho)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha($"Falha ao copiar o banco {input.CodigoBancoPai}: {ex.Message}");
            }
        }
    }
}
