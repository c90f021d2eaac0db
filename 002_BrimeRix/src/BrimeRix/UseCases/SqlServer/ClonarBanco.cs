using BrimeRix.Logs;
using BrimeRix.Utils;
using ElleLia;

namespace BrimeRix.UseCases.SqlServer
{
    /// <summary>
    /// Duplica um banco local (ElleLia CloneDatabase: backup temporario e restauracao com o novo nome).
    /// Recusa uma origem que nao existe e um destino que ja existe.
    /// </summary>
    public class ClonarBanco
    {
        public class Input
        {
            public string BancoOrigem { get; set; }
            public string BancoDestino { get; set; }
        }

        public class Output
        {
        }

        public ResultadoOperacao<Output> _(Input input, DadosConexao dadosConexao)
        {
            if (string.IsNullOrWhiteSpace(input.BancoOrigem) || string.IsNullOrWhiteSpace(input.BancoDestino))
            {
                return ResultadoOperacao<Output>.Falha("Informe o banco de origem e o banco de destino");
            }

            if (input.BancoOrigem == input.BancoDestino)
            {
                return ResultadoOperacao<Output>.Falha("O banco de destino deve ser diferente do banco de origem");
            }

            try
            {
                if (!BancoExiste._(dadosConexao with { Banco = input.BancoOrigem }))
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {input.BancoOrigem} não existe");
                }

                // A restauracao do ElleLia usa REPLACE: um destino que ja existe seria sobrescrito
                if (BancoExiste._(dadosConexao with { Banco = input.BancoDestino }))
                {
                    return ResultadoOperacao<Output>.Falha($"O banco {input.BancoDestino} já existe");
                }

                new CloneDatabase().Execute(dadosConexao.Host, dadosConexao.Porta, dadosConexao.Usuario, dadosConexao.Senha,
                    input.BancoOrigem, input.BancoDestino);

                return ResultadoOperacao<Output>.Sucesso(new Output());
            }
            catch (Exception ex)
            {
                new Log(nameof(ClonarBanco)).Error(ex.ToString());
                return ResultadoOperacao<Output>.Falha(ex.Message);
            }
        }
    }
}
