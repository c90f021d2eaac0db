using System;
using System.Data.SqlClient;

namespace ElleLia
{
    public class DropIndex 
    {
        /// <summary>
        /// Exceptions from the DROP are swallowed, so callers cannot tell whether the index was
        /// actually removed.
        /// </summary>
        public void Execute(DBConnectionData dbData, string tableName, string indexName)
        {
            string connString = GetConnectionString.Execute(dbData);

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                try
                {
                    // The index name is bracket-quoted with closing brackets doubled; the table name
                    // comes quoted with its schema from ListAllTablesNames.
                    SqlCommand cmd = new SqlCommand($"DROP INDEX [{indexName.Replace("]", "]]")}] on {tableName}", conn);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception) 
                {
                    // Ignore!
                }
            }
        }
    }
}
