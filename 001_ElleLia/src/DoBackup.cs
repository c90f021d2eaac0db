/*
 * Writes a copy-only, compressed full backup of one database to the given file after ending other
 * user sessions on that database, and logs how long both steps took when asked.
 */
using System.Data.SqlClient;

namespace ElleLia 
{
    public class DoBackup 
    {
        public static void Execute(string host, string port, string database, string user, string password, string bakFile, bool measureExecutionTime = true)
        {
            // The backup runs on a connection to the database itself, while the session kill
            // connects to master.
            string connString = GetConnectionString.Execute(host, port, user, password, database);

            string databaseIdentifier = database.Replace("]", "]]");
            string databaseLiteral = database.Replace("'", "''");
            string bakFileLiteral = bakFile.Replace("'", "''");
            
            var executionTime = new MeasureExecutionTime().Execute(()=> {
                KillAllDBSessions.Execute(host, port, database, user, password);
            
                // INIT overwrites any backup sets already in the file, and COPY_ONLY keeps this
                // backup out of the server's regular backup chain.
                executeSql( connString, $"BACKUP DATABASE [{databaseIdentifier}] TO DISK = N'{bakFileLiteral}' WITH COMPRESSION, INIT, COPY_ONLY, NAME = N'{databaseLiteral} BACKUP'" );
            });

            if (measureExecutionTime)
            {
                Logger.debug($"Backup of database {database} to file '{bakFile}' took {new GetHumanReadableTime().Execute(executionTime)}");
            }

            void executeSql(string connectionString, string script)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(script, conn);
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
