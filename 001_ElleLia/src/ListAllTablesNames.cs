/*
 * Reads the tables of the connection's database from sys.tables and returns them as a list, in the
 * order the server yields them.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace ElleLia 
{
    public class ListAllTablesNames 
    {
        /// <summary>
        /// Returns each table of sys.tables quoted with its schema, as [schema].[name].
        /// </summary>
        public List<string> Execute(DBConnectionData dbData)
        {
            List<string> result = new List<string>();
            
            // QUOTENAME doubles any ] inside a name, so the results can go straight into SQL text
            // such as the DROP INDEX statement.
            string query = "SELECT QUOTENAME(SCHEMA_NAME(schema_id)) + '.' + QUOTENAME(name) FROM sys.tables ";

            string connString = GetConnectionString.Execute(dbData);

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                SqlCommand cmd = new SqlCommand(query, conn);

                SqlDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    result.Add(rdr.GetString(0));
                }
                rdr.Close();
            }
            return result;
        }
    }
}
