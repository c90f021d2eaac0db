/*
 * Runs a SQL query against SQL Server and returns its first result set as a list of rows, each row
 * a dictionary from column name to the value's text. Both overloads take the same path: get a
 * connection string, open a connection, load the reader into a DataTable, close it, then copy the
 * table row by row. They differ only in where the connection string comes from.
 */
using System;
using System.Collections.Generic;
using BrimeRix.Logs;
using System.Data.SqlClient;
using System.Data;
using BrimeRix.DB;

namespace BrimeRix.DB
{
    public class ExecutarConsultaSQL
    {
        /// <summary>
        /// Takes the connection string from the context and fails early if it is empty. The query
        /// text runs exactly as given, with no parameters.
        /// </summary>
        public static List<Dictionary<string, string>> Dict(string query, BrimeRixDBContext dbContext)
        {
            DataSet dataSet = new DataSet();
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();

            string connectionString = dbContext.StringConexao;
            if (string.IsNullOrEmpty(connectionString)) { throw new Exception("String de conexao nao encontrada no dbcontext"); }

            using (SqlConnection conexao = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conexao))
            {
                cmd.Connection.Open();
                DataTable dt = new DataTable();
                // Load copies only the first result set. Any later result sets from the same query
                // are not read.
                dt.Load(cmd.ExecuteReader());
                dataSet.Tables.Add(dt);
                cmd.Connection.Close();
            }

            DataTable principal = dataSet.Tables[0];
            // A statement with no result set, such as an update, leaves the table with no columns
            // and returns null. A query that matches no rows still has columns, so it returns an
            // empty list.
            if (principal.Columns.Count == 0) { return null; }

            for (int i = 0; i < principal.Rows.Count; i++)
            {
                DataRow row = principal.Rows[i];
                Dictionary<string, string> linha = new Dictionary<string, string>();
                for (int j = 0; j < principal.Columns.Count; j++)
                {
                    DataColumn column = principal.Columns[j];
                    // Values are turned into text with ToString. A database NULL becomes an empty
                    // string, and numbers and dates follow the current culture's formatting.
                    linha.Add(column.ColumnName, row.ItemArray[j].ToString());
                }
                result.Add(linha);
            }

            return result;
        }

        /// <summary>
        /// Same steps as the overload above, but the connection string is built from the connection
        /// data, and there is no empty check here.
        /// </summary>
        public static List<Dictionary<string, string>> Dict(string query, DadosConexao dadosConexao)
        {
            DataSet dataSet = new DataSet();
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();

            string connectionString = ObterStringConexao._ (dadosConexao);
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
            if (principal.Columns.Count == 0) { return null; }

            for (int i = 0; i < principal.Rows.Count; i++)
            {
                DataRow row = principal.Rows[i];
                Dictionary<string, string> linha = new Dictionary<string, string>();
                for (int j = 0; j < principal.Columns.Count; j++)
                {
                    DataColumn column = principal.Columns[j];
                    linha.Add(column.ColumnName, row.ItemArray[j].ToString());
                }
                result.Add(linha);
            }

            return result;
        }
    }
}
