/*
 * Drives each GUI use case directly against the shared environment from Ambiente: a test seeds
 * catalog rows or local databases, calls the use case with a catalog context and connection data
 * from Ambiente, then reads the effect back through fresh contexts and SQL queries. The helpers
 * Buscar and Arquivos each open their own catalog context, and Cliente queries the local database,
 * so assertions see what the use case committed rather than what a tracked context still holds.
 * Use cases that raise progress events get handlers that record the order in which the events
 * fire. Refusals are checked on the returned Status and Erro.CodigoErro, not on exceptions.
 */
using BrimeRix.UseCases.BrimeRixDb.Banco;
using BrimeRix.UseCases.BrimeRixDb.Banco.Tags;
using BrimeRix.UseCases.FS;
using BrimeRix.UseCases.Intranet;
using BrimeRix.UseCases.Negocio;
using BrimeRix.UseCases.S3;
using BrimeRix.UseCases.SqlServer;
using BrimeRix.UseCases.Usuario;
using BrimeRix.Utils;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// G.1 to G.14: each GUI job through the core use case its page calls, with the arguments the page
/// passes (G.15, ConfigurarDSN, writes Windows' ODBC settings and cannot run here).
/// </summary>
public class CasosDeUsoGuiTests
{
    /// <summary>
    /// Oid of a second user, used where a test needs someone other than Ambiente.OidAna to hold or
    /// request a lock.
    /// </summary>
    private const int OidBruno = 2;

    /// <summary>
    /// xUnit builds a new instance for each test, so Ambiente.Preparar runs before every test in
    /// this class.
    /// </summary>
    public CasosDeUsoGuiTests() => Ambiente.Preparar();

    /// <summary>
    /// Finds a bank by exact name through BuscarBancos and gives null when none matches;
    /// SingleOrDefault throws if the name matches more than one bank, so each test's names must
    /// stay unique.
    /// </summary>
    private static BuscarBancos.Output.Banco Buscar(string nome)
    {
        using var db = Ambiente.Catalogo();
        return new BuscarBancos()._(db, new BuscarBancos.Input { NomeBanco = nome }).RBang().Bancos.SingleOrDefault();
    }

    /// <summary>
    /// Lists a bank's versions by its code through ListarArquivosBanco on a new catalog context, so
    /// rows written through another context are read from the database.
    /// </summary>
    private static List<ListarArquivosBanco.Output.Arquivo> Arquivos(string codigo)
    {
        using var db = Ambiente.Catalogo();
        return new ListarArquivosBanco()._(new ListarArquivosBanco.Input { CodigoBanco = codigo }, db).RBang().ArquivosBanco;
    }

    /// <summary>
    /// Reads the name in the Cliente row with Id 1 of the named local database; tests seed a known
    /// name there and check that it survives restores, copies and snapshots.
    /// </summary>
    private static string Cliente(string banco) => (string)Ambiente.Consultar(banco, "select Nome from Cliente where Id = 1");

    [Fact]
    public void G1_BuscarBancos_por_nome_exato_codigo_exato_e_texto_livre()
    {
        var banco = Ambiente.CriarBancoNoCatalogo();
        var excluido = Ambiente.CriarBancoNoCatalogo(b => b.Excluido = 1);
        using var db = Ambiente.Catalogo();
        var buscar = (BuscarBancos.Input input) => new BuscarBancos()._(db, input).RBang().Bancos.Select(b => b.Codigo).ToList();

        Assert.Equal(new[] { banco.Codigo }, buscar(new() { NomeBanco = banco.Nome }));
        Assert.Equal(new[] { banco.Codigo }, buscar(new() { CodigoBanco = banco.Codigo }));
        // Dropping the first three characters leaves only part of the name, so the free search
        // must match inside a name and not just whole names; a name shorter than three characters
        // would make Substring throw.
        var livre = banco.Nome.Substring(3);
        var achados = buscar(new() { CodigoAproximado = livre, NomeAproximado = livre });
        Assert.Contains(banco.Codigo, achados);
        // The excluded bank must stay out of the results even when the free text could match it.
        Assert.DoesNotContain(excluido.Codigo, achados);
    }

    [Fact]
    public void G2_RestaurarBanco_baixa_extrai_e_restaura_com_o_nome_escolhido()
    {
        var banco = Ambiente.CriarBancoComVersao(clientes: "Joana");
        var nomeLocal = Ambiente.NomeUnico("brx_baixado_");
        var restaurar = new RestaurarBanco();
        var eventos = new List<string>();
        // The handlers record the progress events so the assertion below can check that each fires
        // once, in download, extract, restore order.
        restaurar.OnBaixandoArquivo += (_, _) => eventos.Add("baixando");
        restaurar.OnDescompactandoArquivo += (_, _) => eventos.Add("descompactando");
        restaurar.OnRestaurandoBackup += () => eventos.Add("restaurando");
        using var db = Ambiente.Catalogo();

        // The page passes the negation of the user's keep-bak setting and turns the DSN step off.
        restaurar._(new RestaurarBanco.Input
        {
            CodigoBanco = banco.Codigo,
            NomeBancoLocal = nomeLocal,
            ExcluirBakAposRestauracao = !new ObterConfiguracoesDoUsuario().ManterBakAposRestaurar(),
            ConfigurarDSN = false,
        }, Ambiente.Conexao(), db, new BaixarArquivoS3(), new ExtrairBackup()).RBang();

        Assert.Equal(new[] { "baixando", "descompactando", "restaurando" }, eventos);
        // The client name seeded in the bank's version comes back from the new local database, so
        // the downloaded backup was restored under the chosen name.
        Assert.Equal("Joana", Cliente(nomeLocal));
    }

    [Fact]
    public void G3_CriarBancoFilho_registra_o_filho_com_o_pai_e_o_restaura_localmente()
    {
        var pai = Ambiente.CriarBancoComVersao(clientes: "Pedro");
        var nomeFilho = Ambiente.NomeUnico("brx_filho_");
        // The context is disposed before the checks, which then read through fresh contexts.
        using (var db = Ambiente.Catalogo())
        {
            new CriarBancoFilho()._(new CriarBancoFilho.Input
            {
                CodigoBancoPai = pai.Codigo,
                Nome = nomeFilho,
                OidUsuario = Ambiente.OidAna,
                UsarCodigoComoNome = false
            }, Ambiente.Conexao(), db).RBang();
        }

        var filho = Buscar(nomeFilho);
        // The child is registered with the parent as BancoPai and holds the parent's data locally.
        // It has exactly one version, numbered 1 and credited to the user who asked for it.
        Assert.Equal(pai.Codigo, filho.BancoPai.Codigo);
        Assert.Equal("Pedro", Cliente(nomeFilho));
        var arquivo = Assert.Single(Arquivos(filho.Codigo));
        Assert.Equal(1, arquivo.Ordem);
        Assert.Equal("Ana", arquivo.CriadoPorNome);
    }

    [Fact]
    public void G4_BloquearBanco_e_DesbloquearBanco_trocam_quem_bloqueia()
    {
        var banco = Ambiente.CriarBancoNoCatalogo();
        using var db = Ambiente.Catalogo();

        new BloquearBanco()._(new BloquearBanco.Input { CodigoBanco = banco.Codigo, OidUsuario = Ambiente.OidAna }, db).RBang();
        Assert.Equal(Ambiente.OidAna, Buscar(banco.Nome).DadosBloqueio.OidUsuario);
        // When one user already holds the lock, a second user's request comes back with ERRO
        // status instead of throwing.
        var deOutro = new BloquearBanco()._(new BloquearBanco.Input { CodigoBanco = banco.Codigo, OidUsuario = OidBruno }, db);
        Assert.Equal(StatusOperacao.ERRO, deOutro.Status);

        // Unlocking takes no user and leaves DadosBloqueio null.
        new DesbloquearBanco()._(new DesbloquearBanco.Input { CodigoBanco = banco.Codigo }, db).RBang();
        Assert.Null(Buscar(banco.Nome).DadosBloqueio);
    }

    [Fact]
    public void G5_AlterarBanco_salva_o_banco_local_como_nova_versao()
    {
        // The bank is locked by the same user who saves it, which is the case AlterarBanco lets
        // through; the next test shows that a lock held by another user is refused.
        var banco = Ambiente.CriarBancoComVersao(b => b.BloqueadoPorId = Ambiente.OidAna);
        // Changing the local copy makes the new version's content differ from version 1.
        Ambiente.ExecutarSql(banco.Nome, "update Cliente set Nome = 'Alterada' where Id = 1");
        using var db = Ambiente.Catalogo();

        new AlterarBanco()._(new AlterarBanco.Input
        {
            CodigoBanco = banco.Codigo,
            DescricaoAlteracao = "nova versao pela tela",
            OidUsuario = Ambiente.OidAna,
            NomeBancoLocal = banco.Nome
        }, db, Ambiente.Conexao()).RBang();

        var nova = Arquivos(banco.Codigo).Last();
        // Ordem is 2 because CriarBancoComVersao left one version, numbered 1.
        Assert.Equal(2, nova.Ordem);
        Assert.Equal("nova versao pela tela", nova.Alteracao);
    }

    [Fact]
    public void G5_AlterarBanco_bloqueado_por_outro_usuario_e_recusado_com_E0009()
    {
        var banco = Ambiente.CriarBancoNoCatalogo(b => b.BloqueadoPorId = OidBruno);
        using var db = Ambiente.Catalogo();

        var resultado = new AlterarBanco()._(new AlterarBanco.Input
        {
            CodigoBanco = banco.Codigo,
            DescricaoAlteracao = "nao entra",
            OidUsuario = Ambiente.OidAna,
            NomeBancoLocal = banco.Nome
        }, db, Ambiente.Conexao());

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Equal("E0009", resultado.Erro.CodigoErro);
        // A refused save writes no version row.
        Assert.Empty(Arquivos(banco.Codigo));
    }

    [Fact]
    public void G6_AlterarInformacoesBanco_e_EditarTags_e_as_tags_aparecem_em_ListarTagsExistentes()
    {
        var banco = Ambiente.CriarBancoNoCatalogo();
        var novoNome = Ambiente.NomeUnico("brx_renomeado_");
        var tag = Ambiente.NomeUnico("tag");
        using var db = Ambiente.Catalogo();

        new AlterarInformacoesBanco()._(new AlterarInformacoesBanco.Input
        {
            CodigoBanco = banco.Codigo,
            Nome = novoNome,
            Descricao = "descricao nova",
            OidUsuario = Ambiente.OidAna
        }, db).RBang();
        // As DetalhesEdicaoBancoPage splits the box: on commas, untrimmed
        new EditarTags()._(new EditarTags.Input { CodigoBanco = banco.Codigo, Tags = "dev, qa,,qa".Split(',').Append(tag).ToArray() }, db).RBang();

        var lido = Buscar(novoNome);
        Assert.Equal("descricao nova", lido.Descricao);
        // The split gives "dev", " qa", "" and "qa", plus the new tag. The expected list therefore
        // requires EditarTags to trim each tag, drop empty ones and keep one copy of a repeat, in
        // first-seen order.
        Assert.Equal(new[] { "dev", "qa", tag }, lido.Tags);
        var existentes = new ListarTagsExistentes()._(db).RBang().Tags.ToList();
        Assert.Contains(tag, existentes);
        // Each tag appears only once in ListarTagsExistentes, even though this test stored qa
        // twice.
        Assert.Equal(existentes.Count, existentes.Distinct().Count());
    }

    [Fact]
    public void G7_AlterarInformacoesArquivoBanco_troca_a_descricao_da_versao()
    {
        var banco = Ambiente.CriarBancoComVersao();
        // The version to edit is identified by its NomeArquivo, taken from the listing.
        var arquivo = Arquivos(banco.Codigo).Single();
        using var db = Ambiente.Catalogo();

        new AlterarInformacoesArquivoBanco()._(new AlterarInformacoesArquivoBanco.Input
        {
            CodigoBanco = banco.Codigo,
            NomeArquivo = arquivo.NomeArquivo,
            Alteracao = "descricao corrigida",
            OidUsuario = Ambiente.OidAna
        }, db).RBang();

        Assert.Equal("descricao corrigida", Arquivos(banco.Codigo).Single().Alteracao);
    }

    [Fact]
    public void G8_ListarDescendenciaBanco_lista_a_familia_inteira_com_a_geracao()
    {
        // Builds a family across three generations: avo is the root, pai and the excluded tio are
        // its children, and neto is pai's child. CriadoPorId is set only on the root, whose
        // creator name is checked below.
        var avo = Ambiente.CriarBancoNoCatalogo(b => b.CriadoPorId = Ambiente.OidAna);
        var pai = Ambiente.CriarBancoNoCatalogo(b => b.BancoPaiId = avo.Id);
        var neto = Ambiente.CriarBancoNoCatalogo(b => b.BancoPaiId = pai.Id);
        var tio = Ambiente.CriarBancoNoCatalogo(b => { b.BancoPaiId = avo.Id; b.Excluido = 1; });
        using var db = Ambiente.Catalogo();

        // The family is requested from the middle bank, yet the expected list starts at the root.
        var familia = new ListarDescendenciaBanco()._(new ListarDescendenciaBanco.Input { CodigoBanco = pai.Codigo }, db)
            .RBang().BancosFamilia;

        // Ordem is the generation, counting the root as 1. The expected order is a depth-first
        // walk, with neto listed under pai before pai's sibling tio, and excluded banks are kept
        // but flagged.
        Assert.Equal(new[] { (1, avo.Nome, false), (2, pai.Nome, false), (3, neto.Nome, false), (2, tio.Nome, true) },
            familia.Select(f => (f.Ordem, f.Nome, f.Excluido)));
        Assert.Equal("Ana", familia[0].CriadoPor);
        Assert.NotNull(familia[0].CriadoEm);
    }

    [Fact]
    public void G9_ListarArquivosBanco_lista_as_versoes_nao_excluidas_em_ordem()
    {
        var banco = Ambiente.CriarBancoNoCatalogo();
        using (var db = Ambiente.Catalogo())
        {
            // Versions are inserted in the order 2, 1, 3 and each is saved on its own, so a
            // listing in insertion order would differ from one sorted by Ordem; version 3 is
            // marked excluded.
            foreach (var (ordem, excluido) in new[] { (2, 0), (1, 0), (3, 1) })
            {
                db.ArquivosBancos.Add(new DB.Models.ArquivoBanco
                {
                    BancoId = banco.Id, NomeArquivo = $"{banco.Codigo}_{ordem}.zip", Ordem = ordem, Excluido = excluido,
                    CriadoPorId = Ambiente.OidAna, DescricaoAlteracao = "versao " + ordem
                });
                db.SaveChanges();
            }
        }

        var arquivos = Arquivos(banco.Codigo);

        // Only versions 1 and 2 come back, sorted by Ordem and not by insertion.
        Assert.Equal(new[] { 1, 2 }, arquivos.Select(a => a.Ordem));
        Assert.Equal($"{banco.Codigo}_2.zip", arquivos[1].NomeArquivo);
        Assert.Equal("versao 2", arquivos[1].Alteracao);
        Assert.Equal("Ana", arquivos[1].CriadoPorNome);
        Assert.NotNull(arquivos[1].CriadoEm);
    }

    [Fact]
    public void G10_ExcluirBanco_marca_o_banco_como_excluido()
    {
        var banco = Ambiente.CriarBancoNoCatalogo();
        using var db = Ambiente.Catalogo();

        new ExcluirBanco()._(new ExcluirBanco.Input { CodigoBanco = banco.Codigo }, db).RBang();

        // Deletion only sets a flag: the search no longer finds the bank, but its row remains.
        Assert.Null(Buscar(banco.Nome));
        // A second context reads the row from the database rather than from any copy that db
        // tracks.
        using var outro = Ambiente.Catalogo();
        Assert.Equal(1, outro.Bancos.Single(b => b.Id == banco.Id).Excluido);
    }

    [Fact]
    public void G11_ExecutarScriptDeFichaPAEmBanco_roda_os_scripts_e_salva_uma_nova_versao()
    {
        var banco = Ambiente.CriarBancoComVersao();
        // The script run needs a login token and Oid, so the user logs in first; the task's Result
        // blocks until the login finishes.
        var login = new FazerLogin()._(new FazerLogin.Input { Usuario = "ana", Senha = "ana123" }).Result.RBang();

        // Scripts for fichas 1 and 2 run in the bank's local database, and the bank is then saved
        // as a new version through the AlterarBanco instance passed in the parameters.
        new ExecutarScriptDeFichaPAEmBanco()._(new ExecutarScriptDeFichaPAEmBanco.Input
        {
            NumerosFichasPAs = new List<int> { 1, 2 },
            NomeBanco = banco.Nome,
            Token = login.Token,
            OidUsuarioLogado = login.Oid,
        }, new ExecutarScriptDeFichaPAEmBanco.ParametrosCasoDeUso
        {
            RestaurarBanco = new RestaurarBanco(),
            DadosConexao = Ambiente.Conexao() with { Banco = banco.Nome },
            DbContext = Ambiente.Catalogo(),
            BaixarArquivoS3 = new BaixarArquivoS3(),
            ExtrairBackup = new ExtrairBackup(),
            BuscarScriptFichaPA = new BuscarScriptFichaPA(),
            AlterarBanco = new AlterarBanco()
        }).RBang();

        Assert.Equal("aplicada", (string)Ambiente.Consultar(banco.Nome, "select Descricao from FichaPA1"));
        Assert.Equal(30, Convert.ToInt32(Ambiente.Consultar(banco.Nome, "select sum(Valor) from FichaPA2")));
        var nova = Arquivos(banco.Codigo).Last();
        Assert.Equal(2, nova.Ordem);
        // The new version's description carries the ficha numbers, joined as "1, 2".
        Assert.Contains("1, 2", nova.Alteracao);
    }

    [Fact]
    public void G12_CriarNovoBanco_registra_o_banco_local_com_o_proximo_codigo()
    {
        var nomeLocal = Ambiente.NomeUnico("brx_novo_");
        Ambiente.CriarBancoLocal(nomeLocal, "Carla");
        var nome = Ambiente.NomeUnico("Novo ");
        var criar = new CriarNovoBanco();
        var eventos = new List<string>();
        // The handlers check that backup, upload and catalog registration happen in that order.
        criar.OnFazendoBackup += () => eventos.Add("backup");
        criar.OnFazendoUpload += () => eventos.Add("upload");
        criar.OnRegistrandoBanco += () => eventos.Add("registro");
        using (var db = Ambiente.Catalogo())
        {
            criar._(new CriarNovoBanco.Input
            {
                NomeBancoLocal = nomeLocal, CodigoExterno = "EXT1", Nome = nome, Descricao = "criado pela tela",
                OidUsuario = Ambiente.OidAna, UsarCodigoComoNome = false
            }, db, new ObterProximoCodigoBanco(), Ambiente.Conexao()).RBang();
        }

        Assert.Equal(new[] { "backup", "upload", "registro" }, eventos);
        var banco = Buscar(nome);
        // The code given to the new bank is numeric.
        Assert.True(int.TryParse(banco.Codigo, out _));
        Assert.Equal("EXT1", banco.CodigoExterno);
        using (var db = Ambiente.Catalogo())
        {
            // The UltimosCodigosBanco row with the lowest Id must hold the code that
            // ObterProximoCodigoBanco just handed out.
            Assert.Equal(banco.Codigo, db.UltimosCodigosBanco.OrderBy(u => u.Id).First().CodigoBanco);
        }

        // The saved version restores to the same data
        var copia = Ambiente.NomeUnico("brx_copia_");
        using (var db = Ambiente.Catalogo())
        {
            new RestaurarBanco()._(new RestaurarBanco.Input { CodigoBanco = banco.Codigo, NomeBancoLocal = copia, ExcluirBakAposRestauracao = true },
                Ambiente.Conexao(), db, new BaixarArquivoS3(), new ExtrairBackup()).RBang();
        }
        Assert.Equal("Carla", Cliente(copia));
    }

    [Fact]
    public void G12_CriarNovoBanco_de_um_banco_local_que_nao_existe_e_recusado_com_E0005()
    {
        var nome = Ambiente.NomeUnico("Nao existe ");
        var criar = new CriarNovoBanco();
        var eventos = 0;
        criar.OnFazendoBackup += () => eventos++;
        using var db = Ambiente.Catalogo();

        var resultado = criar._(new CriarNovoBanco.Input
        {
            NomeBancoLocal = Ambiente.NomeUnico("brx_ausente_"), Nome = nome, OidUsuario = Ambiente.OidAna
        }, db, new ObterProximoCodigoBanco(), Ambiente.Conexao());

        // The null-conditional stops the assertion from throwing when Erro is null, so a missing
        // error shows as a plain mismatch.
        Assert.Equal("E0005", resultado.Erro?.CodigoErro);
        // No backup event fired, so the refusal comes before any backup, and no bank was
        // registered either.
        Assert.Equal(0, eventos);
        Assert.Null(Buscar(nome));
    }

    [Fact]
    public void G13_CriarSnapshot_e_RestaurarSnapshot_voltam_o_banco_ao_snapshot()
    {
        var nome = Ambiente.NomeUnico("brx_snap_");
        Ambiente.CriarBancoLocal(nome, "Antes");

        // The snapshot must be taken before the change it is meant to undo.
        new CriarSnapshot()._(new CriarSnapshot.Input { NomeBanco = nome }, Ambiente.Conexao()).RBang();
        Ambiente.ExecutarSql(nome, "update Cliente set Nome = 'Depois' where Id = 1");
        // The snapshot's name is the database name with "_snapshot" appended, and the target
        // database is given through DadosConexao.
        new RestaurarSnapshot()._(new RestaurarSnapshot.Input
        {
            DadosConexao = Ambiente.Conexao() with { Banco = nome },
            NomeSnapshot = nome + "_snapshot"
        }).RBang();

        Assert.Equal("Antes", Cliente(nome));
    }

    [Fact]
    public void G14_ClonarBanco_duplica_o_banco_local()
    {
        var origem = Ambiente.NomeUnico("brx_origem_");
        var destino = Ambiente.NomeUnico("brx_destino_");
        Ambiente.CriarBancoLocal(origem, "Rita");

        new ClonarBanco()._(new ClonarBanco.Input { BancoOrigem = origem, BancoDestino = destino }, Ambiente.Conexao()).RBang();

        Assert.Equal("Rita", Cliente(destino));
        // The source database still holds its data after the clone.
        Assert.Equal("Rita", Cliente(origem));
    }
}
