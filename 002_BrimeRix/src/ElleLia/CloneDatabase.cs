/*
 * Copies one database into another on the same server. It backs the source up to a temporary .bak
 * file in a fixed temp folder, restores that file under the destination name, and deletes the file
 * afterwards. The whole sequence is timed once and logged.
 */
using System.Data.SqlClient;
using System.IO;

namespace ElleLia
{
    public class CloneDatabase
    {

        public void Execute(string host, string port, string user, string password, string source_database, string destination_database)
        {
            var executionTime = new MeasureExecutionTime().Execute(() =>
            {
                var rootFolder = @"c:\temp\";

                // The random ten-character suffix keeps separate clones of the same source from
                // writing to the same file.
                var tempBakFile = rootFolder + source_database + "_" + new GenerateRandomString().Execute(10) + ".bak";

                try
                {
                    // Both steps pass measureExecutionTime false, so only the total clone time is
                    // logged.
                    DoBackup.Execute(host, port, source_database, user, password, tempBakFile, measureExecutionTime: false);
                    DoRestore.Execute(host, port, destination_database, user, password, tempBakFile, measureExecutionTime: false);
                }
                finally
                {
                    // Runs whether backup and restore succeed or throw.
                    File.Delete(tempBakFile);
                }
            });

            Logger.debug("Tempo de execucao do clone: " + new GetHumanReadableTime().Execute(executionTime));
        }
    }
}
