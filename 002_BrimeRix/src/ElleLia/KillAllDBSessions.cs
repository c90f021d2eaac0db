/*
 * Kills the sessions connected to a named database, working from a connection to master so its own
 * session is not among them. The SQL builds one batch such as "kill 53;kill 61;" from
 * sys.dm_exec_sessions and runs it with exec. With no sessions, or an unknown name whose db_id is
 * null, the batch is empty and nothing is killed.
 */
using System.Data.SqlClient;

namespace ElleLia
{
    public class KillAllDBSessions
    {
        public static void Execute(string host, string port, string database, string user, string password)
        {
            var connectionString = GetConnectionString.Execute(
                host,
                port,
                user,
                password,
                "master"
            );

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                var command = new SqlCommand(@"
                declare @kill varchar(8000) = '';
                select @kill = @kill + 'kill ' + convert(varchar(5),session_id) + ';'
                from sys.dm_exec_sessions
                where database_id = db_id(@database)

                exec(@kill)
                ", connection);
                command.Parameters.AddWithValue("@database", database);
                command.ExecuteNonQuery();
            }
        }
    }
}
