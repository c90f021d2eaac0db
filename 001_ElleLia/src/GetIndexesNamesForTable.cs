/*
 * Lists a table's index names by running sp_helpindex on the connection's database and reading the
 * first column of each row. The table name is passed as a parameter, so an already quoted
 * [schema].[name] reaches the procedure as is. If there are no rows, the result is an empty list.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace ElleLia
{
    public class GetIndexesNamesForTable 
    {
        public List<string> Execute(string tableName, DBConnectionData dbData)
        {
            List<string> result = new List<string>();

            string connString = GetConnectionString.Execute(dbData);

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                string sql = "EXEC sp_helpindex @objname";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@objname", tableName);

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
