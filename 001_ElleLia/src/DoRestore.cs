/*
 * Restores a backup file into a database named by the caller and places the database files in the
 * folder that holds the backup. Before the timed block it locates that folder, which throws if the
 * backup file is missing, and reads the data and log logical names from the backup. Inside the
 * block, files 0.mdf, 1.mdf and 2.ldf in that folder are attached as "<name>1". Their logical
 * names and the database are renamed to the target. The restore script then drops whatever holds
 * the target name and restores the backup with its files moved to 0.mdf and 2.ldf.
 */
using System;
using System.IO;
using System.Data.SqlClient;

namespace ElleLia 
{
    public class DoRestore 
    {
        public static void Execute(string host, string port, string database, string user, string password, string bakFile, bool measureExecutionTime = true)
        {
            // On master, since the target database may not exist yet.
            string connString = GetConnectionString.Execute(host, port, user, password);

            string dirPath = _GetBakFileDirectoryPath(bakFile);

            string dataLogicalName = GetLogicalName.GetFromBakFile(bakFile, LogicalNameType.DATA, host, port, user, password);
            string logLogicalName = GetLogicalName.GetFromBakFile(bakFile, LogicalNameType.LOG, host, port, user, password);

            string databaseIdentifier = database.Replace("]", "]]");
            string databaseLiteral = database.Replace("'", "''");
            string dirPathLiteral = dirPath.Replace("'", "''");
            string bakFileLiteral = bakFile.Replace("'", "''");
            string dataLogicalNameLiteral = dataLogicalName.Replace("'", "''");
            string logLogicalNameLiteral = logLogicalName.Replace("'", "''");

            var executionTime = new MeasureExecutionTime().Execute(()=> {
                KillAllDBSessions.Execute(host, port, database, user, password);
                
                // The three files must already exist in the backup's folder; with database "Shop"
                // they are attached as [Shop1].
                executeSql($@"USE [master];  
                CREATE DATABASE [{databaseIdentifier}1] ON 
                ( FILENAME = N'{dirPathLiteral}\0.mdf' ), 
                ( FILENAME = N'{dirPathLiteral}\1.mdf' ), 
                ( FILENAME = N'{dirPathLiteral}\2.ldf' ) 
                     FOR ATTACH;"   , connString);
                
                // The logical files become "Shop" and "Shop_log", and the database is renamed from
                // [Shop1] to [Shop], so the name [Shop] must be free at this point.
                executeSql($@"USE [master];  
                ALTER DATABASE [{databaseIdentifier}1] MODIFY FILE (NAME = N'{dataLogicalNameLiteral}', NEWNAME = N'{databaseLiteral}'); 
                ALTER DATABASE [{databaseIdentifier}1] MODIFY FILE (NAME = N'{logLogicalNameLiteral}', NEWNAME = N'{databaseLiteral}_log'); 
                ALTER DATABASE [{databaseIdentifier}1] MODIFY NAME = [{databaseIdentifier}];", connString);

                KillAllDBSessions.Execute(host, port, database, user, password);

                // The script is only built here and runs last, after the leftover [Shop1] is
                // dropped; its DROP clears the target name so RESTORE can create it with the data
                // file at 0.mdf and the log at 2.ldf.
                string restoreDBScript = $@"
                    DROP DATABASE IF EXISTS [{databaseIdentifier}]
                    USE [master]
                    RESTORE DATABASE [{databaseIdentifier}] FROM DISK = N'{bakFileLiteral}' WITH  FILE = 1,  
                    MOVE N'{dataLogicalNameLiteral}' TO N'{dirPathLiteral}\0.mdf',  
                    MOVE N'{logLogicalNameLiteral}' TO N'{dirPathLiteral}\2.ldf';
                ";

                KillAllDBSessions.Execute(host, port, database, user, password);

                // Sessions are also ended on the suffixed name, so open connections to it do not
                // block the drop below.
                KillAllDBSessions.Execute(host, port, database + "1", user, password);
                executeSql($@"USE [master]
                DROP DATABASE IF EXISTS [{databaseIdentifier}1] 
                    ", connString);

                KillAllDBSessions.Execute(host, port, "master", user, password);
                // Other user sessions on master are ended first, and the restore then runs on a
                // new master connection.
                executeSql(restoreDBScript, GetConnectionString.Execute(host, port, user, password));

                })
            ;
            
            if (measureExecutionTime)
                Logger.debug($"Restoring database {database} from file '{bakFile}' took {new GetHumanReadableTime().Execute(executionTime)}");

            void executeSql(string script, string connectionString)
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

        /// <summary>
        /// Rebuilds the path part by part up to the first part that contains ".bak", keeping a
        /// leading \\ for share paths, and returns the folder that holds it. Example:
        /// \\srv\share\x.bak\extra checks \\srv\share\x.bak and gives \\srv\share.
        /// </summary>
        public static string _GetBakFileDirectoryPath(string bakFile)
        {
            string[] pathParts = bakFile.Split('\\');
            bool isNetworkPath = bakFile.StartsWith(@"\\");
            string finalPath = "";

            // Each part below adds its own leading backslash, so a share path starts with one here.
            if (isNetworkPath) {
                finalPath += @"\";
            }

            foreach(var part in pathParts)
            {
                // Empty parts come from the leading \\ of a share path or from doubled separators,
                // and they are skipped.
                if (part.Trim() == "") continue;
                // A drive part such as "E:" gets no leading backslash, so E:\dir\x.bak is rebuilt
                // unchanged.
                if (part.Contains(":"))
                    finalPath += $@"{part}";
                else
                    finalPath += $@"\{part}";
                if (part.Contains(".bak"))
                    break;
            }

            // Throws before any SQL runs if the rebuilt path is not an existing file.
            if (File.Exists(finalPath) == false)
            {
                throw new Exception($"File {finalPath} not found!");
            }
            return finalPath.Substring(0, finalPath.LastIndexOf('\\'));
        }
    }
}
