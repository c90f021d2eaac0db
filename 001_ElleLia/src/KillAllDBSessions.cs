/*
 * Ends every user session connected to the named database except its own. On master it builds a
 * string of one "kill N;" per session and runs it with EXEC. The name is passed as a parameter; an
 * unknown name or no matching sessions leaves the string empty, and nothing is killed.
 */
using System.Data.SqlClient;


namespace ElleLia 
{
    public class KillAllDBSessions 
    {
        public static void Execute(string host, string port, string database, string user, string password)
        {
            string connString = GetConnectionString.Execute(host, port, user, password);

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                string killSessionsScript = @"
                    use master; 
                    DECLARE @kill varchar(8000) = '';  
                    SELECT @kill = @kill + 'kill ' + CONVERT(varchar(5), session_id) + ';'  
                    FROM sys.dm_exec_sessions
                    WHERE database_id  = db_id(@database)
                        AND session_id <> @@SPID
                        AND is_user_process = 1

                    EXEC(@kill);
                ";

                SqlCommand cmd = new SqlCommand(killSessionsScript, conn);
                cmd.Parameters.AddWithValue("@database", database);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
