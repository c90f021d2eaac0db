/*
 * Runs SQL against SQL Server in two ways. One method splits a script into GO-separated batches
 * and runs each one without reading results. The other returns the first result set as
 * dictionaries, keeping values as objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using BrimeRix.Logs;
using System.Text.RegularExpressions;
using System.Data;

namespace BrimeRix.DB
{
    public class ExecutarSQL
    {
        public static void _(string stringConexao, string sql)
        {
            Log log = new Log("ExecutarSQL");
            log.Info(sql);
            // Splits on any line made of optional spaces or tabs, the word GO in any case, and
            // anything after it. For example, "create table T(Id int)\nGO\ninsert into T values
            // (1)" gives two batches, but a line starting GOTO does not split. Blank batches are
            // dropped.
            List<string> lotes = Regex.Split(sql, @"^[ \t]*\bGO\b.*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => !string.IsNullOrEmpty(b.Trim())).ToList();

            foreach (var lote in lotes)
            {
                // Each batch opens its own connection, and batches run in order. An exception
                // stops the loop, and batches that already ran stay applied.
                using (SqlConnection conexao = new SqlConnection(stringConexao))
                {
                    conexao.Open();
                    SqlCommand cmd = new SqlCommand(lote, conexao);
                    // Allows each batch up to 3600 seconds, which is one hour.
                    cmd.CommandTimeout = 3600;
                    cmd.ExecuteNonQuery();
                }             
            }
        }

        /// <summary>
        /// Like the Dict helpers, but values stay as the reader's objects, so a database NULL comes
        /// back as DBNull.Value. Returns null when no result set comes back.
        /// </summary>
        public static List<Dictionary<string, object>> DictPlus(string query, DadosConexao dadosConexao)
        {
            DataSet dataSet = new DataSet();
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            string connectionString = ObterStringConexao._(dadosConexao);
            using (SqlConnection conexao = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conexao))
            {
                cmd.Connection.Open();
                DataTable dt = new DataTable();
                dt.Load(cmd.ExecuteReader());
                dataSet.Tables.Add(dt);
                cmd.Connection.Close();
            }

            DataTable principal = dataSet.Tables[0];
            if (principal.Columns.Count == 0) return null;

            for (int i = 0; i < principal.Rows.Count; i++)
            {
                DataRow row = principal.Rows[i];
                Dictionary<string, object> linha = new Dictionary<string, object>();
                for (int j = 0; j < principal.Columns.Count; j++)
                {
                    linha.Add(principal.Columns[j].ColumnName, row.ItemArray[j]);
                }
                result.Add(linha);
            }

            return result;
        }
    }
}
