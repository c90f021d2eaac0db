using System.Data.SqlClient;
using System.Collections.Generic;

namespace ElleLia 
{
    public class ListAllTablesNames 
    {
        /// <summary>
        /// Returns only the bare names from sys.tables, without their schemas.
        /// </summary>
        public List<string> Execute(DBConnectionData dbData)
        {
            List<string> result = new List<string>();
            
            string query = "SELECT name FROM sys.tables ";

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
