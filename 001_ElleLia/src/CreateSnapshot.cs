/*
 * Makes a copy of a database under a new name, "<source>_snap_" plus six random characters, and
 * returns that name. It reads the source's logical file names and escapes every name that goes
 * into SQL text. Inside a timed block it ends other user sessions on the source and on master,
 * then picks a method by server version: a database snapshot on major version 13 or later,
 * otherwise an attach of files on the share. The elapsed time is logged when requested.
 */
using System.Data.SqlClient;

namespace ElleLia 
{
    public class CreateSnapshot 
    {
        public string Execute(DBConnectionData dbData, bool measureExecutionTime = true)
        {
            string originalDBName = dbData.Database;
            // Example: source "Sales" gives a name such as "Sales_snap_k3x9a0", and the same name
            // is used for the file paths below.
            string newDBName = originalDBName + "_snap_"+new GenerateRandomString().Execute(6);

            string logicalNameData = GetLogicalName.GetFromDatabase(originalDBName, LogicalNameType.DATA, dbData.Host, dbData.Port, dbData.User, dbData.Password);
            string logicalNameLog = GetLogicalName.GetFromDatabase(originalDBName, LogicalNameType.LOG, dbData.Host, dbData.Port, dbData.User, dbData.Password);
            
            string newDBPath = $@"\\10.0.0.201\mssql_databases\{newDBName}.mdf";
            string newDBPath2 = $@"\\10.0.0.201\mssql_databases\{newDBName}_2.mdf";
            string newLogPath = $@"\\10.0.0.201\mssql_databases\{newDBName}.ldf";

            // Names that go inside [ ] have ] doubled, and values that go inside N'' have '
            // doubled, so a name containing either character cannot end the quoted text early.
            string originalDBIdentifier = originalDBName.Replace("]", "]]");
            string newDBIdentifier = newDBName.Replace("]", "]]");
            string newDBPathLiteral = newDBPath.Replace("'", "''");
            string newDBPath2Literal = newDBPath2.Replace("'", "''");
            string newLogPathLiteral = newLogPath.Replace("'", "''");
            string logicalNameDataLiteral = logicalNameData.Replace("'", "''");

            // The timed span includes the session kills, so the logged duration covers more than
            // the CREATE statement alone.
            var executionTime = new MeasureExecutionTime().Execute(()=> {
                KillAllDBSessions.Execute(dbData.Host, dbData.Port, originalDBName, dbData.User, dbData.Password);
                
                KillAllDBSessions.Execute(dbData.Host, dbData.Port, "master", dbData.User, dbData.Password);

                string connString = GetConnectionString.Execute(dbData.Host, dbData.Port, dbData.User, dbData.Password);

                // Runs on a connection to master, because the connection string is built without a
                // database and so defaults to it. A snapshot names the source's data file and has
                // no log file; it is made only where the attach step below does not run.
                if (SqlServerVersion.AboveOrEqual2016(dbData))
                {
                    executeSql(connString, $@"
                    CREATE DATABASE [{newDBIdentifier}] ON
                    ( NAME = N'{logicalNameDataLiteral}', FILENAME = N'{newDBPathLiteral}' )
                    AS SNAPSHOT OF [{originalDBIdentifier}];
                    ");
                }
                

                // This is the attach path for servers before major version 13; the two data files
                // and one log file must already exist at the share paths built above.
                if (SqlServerVersion.AboveOrEqual2016(dbData) == false)
                {
                    executeSql(connString, $"CREATE DATABASE [{newDBIdentifier}] ON ( FILENAME = N'{newDBPathLiteral}' ) , ( FILENAME = N'{newDBPath2Literal}' ) , ( FILENAME = N'{newLogPathLiteral}' ) FOR ATTACH");   
                }
            });
            
            if (measureExecutionTime)
            {
                Logger.debug($"Creation of snapshot {newDBName} took {new GetHumanReadableTime().Execute(executionTime)}!");
            }

            return newDBName;

            // Opens a fresh connection for each script; CommandTimeout 0 lets the statement run
            // with no client-side time limit.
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
