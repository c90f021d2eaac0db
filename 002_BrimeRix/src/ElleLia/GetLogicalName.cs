/*
 * Looks up the logical name of a database's data file or log file, either from a backup file or
 * from a database attached to the server. Both lookups connect to master and return one matching
 * name, or null when nothing matches. A database or backup with several data files yields only one
 * of their names.
 */
using System.Data.SqlClient;

namespace ElleLia
{
    
    /// <summary>
    /// Chooses which file's logical name to look up: DATA for a data file, LOG for the transaction
    /// log.
    /// </summary>
    public enum LogicalNameType
    {
        DATA, LOG
    }
    public class GetLogicalName
    {

        public static string GetFromBakFile(string bakFilePath, LogicalNameType logicalNameType, string host, string port, string user, string password)
        {
            // This object serves only the version check, which opens its own connection to master
            // before the main query runs.
            var dbData = new DBConnectionData()
            {
                Host = host,
                Port = port,
                User = user,
                Password = password,
                Database = "master"
            };
            
            var connectionString = GetConnectionString.Execute(
                host,
                port,
                user,
                password,
                "master"
            );

            // The table has to match the columns RESTORE FILELISTONLY returns; version 2016 and
            // later add SnapshotUrl.
            var snapshotUrlColumn = SqlServerVersion.AboveOrEqual2016(dbData) ? ",[SnapshotUrl]varchar(128)" : "";
            // RESTORE FILELISTONLY reports data files as D and log files as L.
            var type = logicalNameType == LogicalNameType.DATA ? "D" : "L";
            
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // INSERT ... EXEC captures the FILELISTONLY result set in a table variable so it
                // can be filtered by Type. Type's plain varchar holds one character, which is
                // enough for D or L. The path reaches RESTORE through sp_executesql as a parameter
                // instead of being spliced into the text.
                var command = new SqlCommand($@"
                    DECLARE @Table TABLE (
                    LogicalName varchar(128),
                    [PhysicalName] varchar(128), 
                    [Type] varchar, 
                    [FileGroupName] varchar(128), 
                    [Size] varchar(128),
                    [MaxSize] varchar(128), 
                    [FileId]varchar(128), 
                    [CreateLSN]varchar(128), 
                    [DropLSN]varchar(128), 
                    [UniqueId]varchar(128), 
                    [ReadOnlyLSN]varchar(128), 
                    [ReadWriteLSN]varchar(128),
                    [BackupSizeInBytes]varchar(128), 
                    [SourceBlockSize]varchar(128), 
                    [FileGroupId]varchar(128), 
                    [LogGroupGUID]varchar(128), 
                    [DifferentialBaseLSN]varchar(128), 
                    [DifferentialBaseGUID]varchar(128), 
                    [IsReadOnly]varchar(128), 
                    [IsPresent]varchar(128), 
                    [TDEThumbprint]varchar(128) {snapshotUrlColumn}
                )

                insert into @Table
                exec sp_executesql N'restore filelistonly from disk = @path', N'@path nvarchar(4000)', @path = @bakFilePath

                select LogicalName from @Table where Type = @type", connection);
                command.Parameters.AddWithValue("@bakFilePath", bakFilePath);
                command.Parameters.AddWithValue("@type", type);
                // ExecuteScalar returns null when there are no rows and DBNull for a null cell,
                // and the as cast turns both into null.
                return command.ExecuteScalar() as string;
            }

            
            
        }
        
        
        public static string GetFromDatabase(string database, LogicalNameType logicalNameType, string host, string port, string user, string password)
        {
            // Reads the current file list from sys.master_files, so the database must be attached
            // to the server, and an unknown name gives null.
            var connectionString = GetConnectionString.Execute(
                host,
                port,
                user,
                password,
                "master"
            );

            // sys.master_files uses type_desc ROWS for data files and LOG for log files.
            var type = logicalNameType == LogicalNameType.DATA ? "ROWS" : "LOG";
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                var command = new SqlCommand(@"
                    SELECT f.name as LogicalName
                    from sys.master_files f
                    inner join sys.databases d on d.database_id = f.database_id
                    where d.name = @database and f.type_desc = @type
                    ", connection);
                command.Parameters.AddWithValue("@database", database);
                command.Parameters.AddWithValue("@type", type);
                return command.ExecuteScalar() as string;
            }
        }
        
    }
}
