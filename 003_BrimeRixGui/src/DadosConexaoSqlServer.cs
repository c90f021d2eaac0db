/*
 * Reads the saved local SQL Server connection data and turns a missing one into an exception whose
 * message tells the user how to set it up.
 */
using System;
using BrimeRix;
using BrimeRix.UseCases.SqlServer;

namespace BrimeRixGui
{
    public static class DadosConexaoSqlServer
    {
        /// <summary>
        /// The local SQL Server connection saved by the CLI's configurarConexaoLocal.
        /// </summary>
        public static DadosConexao ObterDadosConexao()
        {
            // RBang throws when the read fails; a read that succeeds with nothing saved gives null
            // here.
            var dadosConexao = new LerDadosConexaoSalvos()._().RBang().DadosConexao;

            if (dadosConexao == null)
            {
                throw new Exception("A conexão com o SQL Server local não foi configurada. Configure-a com o comando configurarConexaoLocal do BrimeRix.");
            }

            return dadosConexao;
        }
    }
}
