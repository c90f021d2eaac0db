/*
 * Numeric failure codes that the CLI command classes return instead of 0 when an operation fails.
 * Every value here is distinct, but the values are not in declaration order.
 */
namespace BrimeRix.CLI
{
    public static class CodigosErro
    {
        // Os nomes são autoexplicativos
        public const int LOGIN_NAO_REALIZADO = 1;
        public const int DADOS_CONEXAO_LOCAL_NAO_ENCONTRADOS = 2;
        /// <summary>
        /// This code lies far outside the 1 to 21 range used by the other codes.
        /// </summary>
        public const int ERRO_DESCONHECIDO = 101010;
        public const int FALHA_AO_RESTAURAR_BANCO = 3;
        public const int FALHA_AO_RESTAURAR_SNAPSHOT = 4;
        public const int FALHA_AO_CRIAR_SNAPSHOT = 5;
        public const int PARAMETROS_INVALIDOS = 6;
        public const int FALHA_AO_EXCLUIR_TODOS_SNAPSHOTS = 7;
        public const int FALHA_AO_EXCLUIR_BANCO = 8;
        public const int FALHA_AO_SALVAR_BANCO = 21;
        public const int FALTA_CODIGO_OU_NOME_BANCO = 9;
        public const int BANCO_NAO_ENCONTRADO = 10;
    }
}
