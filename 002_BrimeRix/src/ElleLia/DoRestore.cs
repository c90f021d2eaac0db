/*
 * Restores a .bak file over a named database, replacing that database if it exists. It first tries
 * to kill the database's sessions. It then reads the data and log logical names from the backup
 * and moves those files into the backup's own folder as <database>.mdf and <database>.ldf. The
 * restore runs over a master connection with a one-hour timeout and is optionally timed.
 */
using System;
using System.Data.SqlClient;

namespace ElleLia
{
    public class DoRestore
    {
        public static void Execute(string host, string port, string database, string user, string password, string bakFile,
            bool measureExecutionTime = true)
        {
            var connectionString = GetConnectionString.Execute(
                host,
                port,
                user,
                password,
                "master"
            );

            var bakFileDirectory = _GetBakFileDirectoryPath(bakFile);
            Console.WriteLine("bakFileDirectory: " + bakFileDirectory);

            // A failure to kill sessions is only logged. The restore is still attempted and can
            // then fail if the database is in use.
            try
            {
                KillAllDBSessions.Execute(host, port, database, user, password);
            }
            catch (Exception e)
            {
                Logger.debug(
                    $"Nao foi possivel matar as conexoes abertas com o banco {database}. {GetCompleteStackTrace.Execute(e)}");
            }

            using (var connection = new SqlConnection(connectionString))
            {
                void runCommand()
                {
                    connection.Open();
                    // Example: bakFile d:\b\x.bak with database shop gives d:\b\shop.mdf and
                    // d:\b\shop.ldf.
                    var mdfFilePath = bakFileDirectory + @"\" + database + ".mdf";
                    var ldfFilePath = bakFileDirectory + @"\" + database + ".ldf";
                    // Each lookup opens its own connections and runs RESTORE FILELISTONLY on the
                    // same file.
                    var logicalName =
                        GetLogicalName.GetFromBakFile(bakFile, LogicalNameType.DATA, host, port, user, password);
                    var logLogicalName =
                        GetLogicalName.GetFromBakFile(bakFile, LogicalNameType.LOG, host, port, user, password);

                    // MOVE places the files at the new paths instead of the paths stored in the
                    // backup. REPLACE lets the restore overwrite an existing database of that
                    // name.
                    var command =
                        new SqlCommand(
                            $"USE MASTER RESTORE DATABASE [{database?.Replace("]", "]]")}] FROM DISK = @bakFile with move @logicalName to @mdfFilePath , move @logLogicalName to @ldfFilePath, REPLACE",
                            connection);
                    command.Parameters.AddWithValue("@bakFile", bakFile);
                    // A logical name not found in the backup is sent as SQL NULL rather than as a
                    // null reference.
                    command.Parameters.AddWithValue("@logicalName", (object)logicalName ?? DBNull.Value);
                    command.Parameters.AddWithValue("@mdfFilePath", mdfFilePath);
                    command.Parameters.AddWithValue("@logLogicalName", (object)logLogicalName ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ldfFilePath", ldfFilePath);
                    command.CommandTimeout = 3600;
                    command.ExecuteNonQuery();
                }

                if (measureExecutionTime)
                {
                    var tempo = new MeasureExecutionTime().Execute(runCommand);
                    Logger.debug($"Tempo de execucao da restauracao: {new GetHumanReadableTime().Execute(tempo)}");
                }
                else
                {
                    runCommand();
                }

            }
        }

        /// <summary>
        /// Returns the text before the last backslash, so d:\b\x.bak gives d:\b. A path with no
        /// backslash makes Substring receive -1, which throws ArgumentOutOfRangeException.
        /// </summary>
        public static string _GetBakFileDirectoryPath(string bakFile)
        {
            var lastSlashIndex = bakFile.LastIndexOf(@"\");
            return bakFile.Substring(0, lastSlashIndex);
        }


    }
}
