/*
 * Checks the catalog's EF Core migrations and schema, the TransactionContext wrapper, and the CLI
 * commands that read or change the catalog, restore local databases and upload versions to S3.
 * Most tests seed catalog rows or versions through Ambiente, run a command through
 * Ambiente.Executar, and check both the exit code and the printed text. They then read the result
 * back from the catalog, a local database or the S3 bucket.
 */
using Amazon.S3.Model;
using BrimeRix.CLI;
using BrimeRix.S3;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace BrimeRix.Tests;

/// <summary>
/// B.3 to B.7, B.16 and B.19: the commands that read or write the catalog (and S3), through the CLI.
/// </summary>
public class CatalogoTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so Ambiente.Preparar runs before every one.
    /// </summary>
    public CatalogoTests() => Ambiente.Preparar();

    [Fact]
    public void Migracoes_aplicadas_criam_o_esquema_do_modelo()
    {
        using var db = Ambiente.Catalogo();

        // No migration is pending, and every migration the context knows has been applied to the
        // test catalog.
        Assert.Empty(db.Database.GetPendingMigrations());
        Assert.Equal(db.Database.GetMigrations().Count(), db.Database.GetAppliedMigrations().Count());
        // Every mapped column is read back
        db.Bancos.Take(1).ToList();
        // Each query selects every mapped column of its entity, so a column that the model maps
        // but the database lacks makes the query throw.
        db.ArquivosBancos.Take(1).ToList();
        db.Usuarios.Take(1).ToList();
        db.UltimosCodigosBanco.Take(1).ToList();
        db.LogDatas.Take(1).ToList();
    }

    [Fact]
    public void Migracoes_aplicadas_a_um_catalogo_antigo_com_versoes_mantem_as_versoes()
    {
        var nome = Ambiente.NomeUnico("catalogo_");
        // An empty database is created through master, so the migrations can be walked up from
        // nothing.
        Ambiente.ExecutarSql("master", $"create database [{nome}]");
        using var db = new ObterDBContext()._(() => new ObterDBContext.DadosDeAcesso { Host = Ambiente.Host, Banco = nome, Usuario = Ambiente.Usuario, Senha = Ambiente.Senha });
        var migrador = db.GetService<IMigrator>();
        // Migrating only up to the named migration builds the older schema, and the raw SQL then
        // inserts a version row without setting Ordem.
        migrador.Migrate("20230512143338_Criar_Coluna_CriadoPor_Tabela_Banco");
        Ambiente.ExecutarSql(nome, "insert into Banco (Codigo, Nome) values ('T1', 'antigo'); insert into ArquivoBanco (BancoId, NomeArquivo) values (1, 'antigo.zip')");

        migrador.Migrate();

        Assert.Empty(db.Database.GetPendingMigrations());
        // After the remaining migrations run, the old version row still exists and reads Ordem 0.
        Assert.Equal(0, db.ArquivosBancos.Single().Ordem);
    }

    [Fact]
    public void TransactionContext_depois_de_um_rollback_abre_uma_nova_transacao()
    {
        using var db = Ambiente.Catalogo();
        var transacoes = new DB.TransactionContext.TransactionContext();
        // A rollback must leave the wrapper able to begin and commit a new transaction on the same
        // context; the test passes if nothing throws.
        transacoes.BeginTransaction(db);
        transacoes.Rollback();

        transacoes.BeginTransaction(db);
        transacoes.Commit();
    }

    [Fact]
    public void ListarBancos_imprime_os_bancos_em_json_sem_os_excluidos()
    {
        var banco = Ambiente.CriarBancoNoCatalogo();
        var excluido = Ambiente.CriarBancoNoCatalogo(b => b.Excluido = 1);

        var (codigo, saida) = Ambiente.Executar("listarBancos");

        Assert.Equal(0, codigo);
        // The output is JSON with a space after each colon, which these substring checks depend
        // on.
        Assert.Contains($"\"Codigo\": \"{banco.Codigo}\"", saida);
        Assert.Contains($"\"Nome\": \"{banco.Nome}\"", saida);
        Assert.DoesNotContain(excluido.Codigo, saida);
    }

    [Fact]
    public void ObterDadosBanco_mostra_o_banco_pelo_codigo_externo_com_pai_e_bloqueio()
    {
        var pai = Ambiente.CriarBancoNoCatalogo();
        // BloqueadoPorId 2 is the user whose name the lock data must show.
        var filho = Ambiente.CriarBancoNoCatalogo(b => { b.BancoPaiId = pai.Id; b.BloqueadoPorId = 2; });

        var (codigo, saida) = Ambiente.Executar("obterDadosBanco", "-codigoExterno", filho.CodigoExterno);

        Assert.Equal(0, codigo);
        var json = Newtonsoft.Json.Linq.JObject.Parse(saida);
        Assert.Equal(filho.Codigo, (string)json["Codigo"]);
        // The tags come from what CriarBancoNoCatalogo stores when the lambda sets none.
        Assert.Equal(new[] { "teste", "cli" }, json["Tags"].ToObject<string[]>());
        Assert.Equal("Bruno", (string)json["DadosBloqueio"]["NomeUsuario"]);
        Assert.Equal(pai.Codigo, (string)json["BancoPai"]["Codigo"]);
        Assert.NotNull((DateTime?)json["DataCriacao"]);
    }

    [Fact]
    public void ObterDadosBanco_sem_codigo_nome_ou_codigo_externo_e_parametro_invalido_e_sem_banco_nao_encontrado()
    {
        var (codigo, saida) = Ambiente.Executar("obterDadosBanco");

        // With no identifier, the command fails as invalid parameters before any lookup; an
        // unknown code gives BANCO_NAO_ENCONTRADO instead.
        Assert.Equal(CodigosErro.PARAMETROS_INVALIDOS, codigo);
        Assert.Contains("Informe o codigo, nome do banco ou codigo externo do banco", saida);

        (codigo, saida) = Ambiente.Executar("obterDadosBanco", "-codigo", Ambiente.NomeUnico("Z"));

        Assert.Equal(CodigosErro.BANCO_NAO_ENCONTRADO, codigo);
        Assert.Contains("Banco não encontrado", saida);
    }

    [Fact]
    public void Restaurar_baixa_a_versao_mais_nova_e_restaura_com_o_nome_local()
    {
        var banco = Ambiente.BancoComVersao();
        var nomeLocal = Ambiente.NomeUnico("brx_local_");

        var (codigo, saida) = Ambiente.Executar("restaurar", "-codigoBanco", banco.Codigo, "-nomeLocal", nomeLocal, "-excluirBak");

        Assert.True(codigo == 0, saida);
        Assert.Contains("Baixando arquivo 1 de 1", saida);
        Assert.Contains("Restaurando backup", saida);
        Assert.Contains($"Banco {nomeLocal} restaurado", saida);
        // Because of -excluirBak, the extracted .bak, named from the bank code and version 1 in
        // c:\BrimeRix, is deleted and reported.
        Assert.Contains($@"Arquivo c:\BrimeRix\{banco.Codigo}_1.bak excluido", saida);
        Assert.Equal("Maria", Ambiente.Consultar(nomeLocal, "select Nome from Cliente where Id = 1"));
    }

    [Fact]
    public void BaixarBanco_pelo_codigo_restaura_com_o_nome_do_banco()
    {
        var banco = Ambiente.BancoComVersao();
        // Dropping the local database first means the command must recreate it under the catalog
        // name.
        Ambiente.ExecutarSql("master", $"drop database [{banco.Nome}]");

        var (codigo, saida) = Ambiente.Executar("baixarBanco", "-codigoBanco", banco.Codigo);

        Assert.True(codigo == 0, saida);
        Assert.Equal(1, Convert.ToInt32(Ambiente.Consultar(banco.Nome, "select count(*) from Cliente")));
    }

    [Fact]
    public void RestaurarTodosBancos_somente_copiaveis_pelo_codigo()
    {
        var copiavel = Ambiente.BancoComVersao();
        var naoCopiavel = Ambiente.CriarBancoNoCatalogo(b => b.BloquearCopia = 1);

        // With -identificador codigo, each restored database is named after the bank's code, which
        // the last assertion checks.
        var (codigo, saida) = Ambiente.Executar("restaurarTodosBancos", "-identificador", "codigo", "-somenteBancosQuePodemSerCopiados");

        Assert.Equal(0, codigo);
        Assert.Contains($"Banco codigo {copiavel.Codigo}, nome {copiavel.Nome} restaurado", saida);
        Assert.DoesNotContain(naoCopiavel.Codigo, saida);
        Assert.True(Ambiente.BancoLocalExiste(copiavel.Codigo));
    }

    [Fact]
    public void AlterarBanco_salva_o_banco_local_como_nova_versao()
    {
        var banco = Ambiente.CriarBancoComVersao();
        Ambiente.ExecutarSql(banco.Nome, "insert into Cliente (Id, Nome) values (2, N'José')");

        var (codigo, saida) = Ambiente.Executar("alterarBanco", "-nomeBanco", banco.Nome, "-descricaoAlteracao", "novo cliente");

        Assert.True(codigo == 0, saida);
        using var db = Ambiente.Catalogo();
        // Takes the newest version by Ordem.
        var versao = db.ArquivosBancos.Where(a => a.BancoId == banco.Id).OrderByDescending(a => a.Ordem).First();
        Assert.Equal(2, versao.Ordem);
        // The file name is the bank code followed by the version number.
        Assert.Equal($"{banco.Codigo}_2.zip", versao.NomeArquivo);
        Assert.Contains("novo cliente", versao.DescricaoAlteracao);
        Assert.Equal(Ambiente.OidAna, versao.CriadoPorId);
        Assert.NotNull(versao.CriadoEm);
        var aws = ObterDadosAutenticacaoAWS._();
        using var s3 = aws.CriarCliente();
        // The upload is confirmed by reading the object's metadata under the version's file name
        // in the bucket; a size above zero shows that content was sent.
        var objeto = s3.GetObjectMetadataAsync(new GetObjectMetadataRequest { BucketName = aws.Bucket, Key = versao.NomeArquivo })
            .GetAwaiter().GetResult();
        Assert.True(objeto.ContentLength > 0);
    }

    [Fact]
    public void AlterarBanco_recusa_banco_com_alteracoes_bloqueadas()
    {
        var banco = Ambiente.CriarBancoNoCatalogo(b => b.BloquearAlteracoes = 1);

        var (codigo, saida) = Ambiente.Executar("alterarBanco", "-nomeBanco", banco.Nome, "-descricaoAlteracao", "x");

        // The refusal exits with 21 and writes no version row.
        Assert.Equal(21, codigo);
        Assert.Contains("não pode ser alterado", saida);
        using var db = Ambiente.Catalogo();
        Assert.False(db.ArquivosBancos.Any(a => a.BancoId == banco.Id));
    }
}
