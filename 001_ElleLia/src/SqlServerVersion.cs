/*
 * Opens a connection only to read the server version string, parses the number before its first
 * dot, and returns true when it is 13 or more, the SQL Server 2016 major version.
 */
using System;
using System.Data.SqlClient;

namespace ElleLia 
{
    public class SqlServerVersion 
    {
        static public bool AboveOrEqual2016(DBConnectionData dbData)
        {
            string connString = GetConnectionString.Execute(dbData);
            SqlConnection conn = new SqlConnection(connString);
            conn.Open();
            string? version = conn.ServerVersion;
            conn.Close();

            int majorVersion = Convert.ToInt32( version.Split(".")[0] );

            return majorVersion >= 13;
        }
    }
}
