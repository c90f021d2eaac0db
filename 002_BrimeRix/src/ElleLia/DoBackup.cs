/*
 * Writes a full backup of one database to a .bak file. It creates the target folder if needed and
 * removes any existing file first. The command runs over a connection to master with a one-hour
 * timeout, and is optionally timed and logged.
 */
using System.Data.SqlClient;
using System.IO;

namespace ElleLia
{
    public class DoBackup
    {

        public static void Execute(string host, string port, string database, string user, string password, string bakFile,
            bool measureExecutionTime = true)
        {
            var bakPath = new FileInfo(bakFile).DirectoryName;

            if (!Directory.Exists(bakPath))
            {
                Directory.CreateDirectory(bakPath);
            }

            // BACKUP TO DISK appends to an existing file by default, so deleting the file first
            // keeps the .bak holding only this backup.
            if (File.Exists(bakFile))
            {
                File.Delete(bakFile);
            }

            var connectionString = GetConnectionString.Execute(
                host,
                port,
                user,
                password,
                "master"
            );

            using (var connection = new SqlConnection(connectionString))
            {
                void runCommand()
                {
                    // Opening the connection inside runCommand puts the connection time into the
                    // measured time.
                    connection.Open();
                    // A database name cannot be a parameter, so it is bracketed with ] doubled,
                    // while the file path is passed in as @bakFile.
                    var command =
                        new SqlCommand(
                            $"backup database [{database?.Replace("]", "]]")}] to disk = @bakFile", connection);
                    command.Parameters.AddWithValue("@bakFile", bakFile);
                    command.CommandTimeout = 3600;
                    command.ExecuteNonQuery();
                }

                if (measureExecutionTime)
                {
                    var tempo = new MeasureExecutionTime().Execute(runCommand);
                    Logger.debug($"Tempo de execucao do backup: {new GetHumanReadableTime().Execute(tempo)}");
                }
                else
                {
                    runCommand();
                }
            }
        }
    }
}
