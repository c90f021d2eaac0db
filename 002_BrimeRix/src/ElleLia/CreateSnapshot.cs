/*
 * Creates a database snapshot named after the database plus "_snapshot", with its sparse file in a
 * fixed temp folder. It first reads the database's data-file logical name from the server, because
 * the snapshot's ON clause must name that file. It then runs CREATE DATABASE ... AS SNAPSHOT OF
 * over a master connection and returns the snapshot name.
 */
using System.Data.SqlClient;

namespace ElleLia
{
    public class CreateSnapshot
    {

        public string Execute(DBConnectionData dbData, bool measureExecutionTime = true)
        {
            var logicalName = GetLogicalName.GetFromDatabase(dbData.Database, LogicalNameType.DATA, dbData.Host, dbData.Port, dbData.User, dbData.Password);

            var connectionString = GetConnectionString.Execute(
                dbData.Host,
                dbData.Port,
                dbData.User,
                dbData.Password,
                "master"
            );

            var snapshotName = dbData.Database + "_snapshot";

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Names go into the SQL text rather than parameters. Identifiers inside brackets
                // have ] doubled, and values inside quoted literals have ' doubled.
                void runCommand() => new SqlCommand($@"
                    create database [{snapshotName.Replace("]", "]]")}]
                    on
                    (
                    name = '{logicalName?.Replace("'", "''")}',
                    filename = 'c:\temp\{snapshotName.Replace("'", "''")}.ss'
                    )
                    as snapshot of [{dbData.Database?.Replace("]", "]]")}]", connection).ExecuteNonQuery();

                // Only the snapshot command is timed, not the logical-name lookup or the
                // connection open.
                if (measureExecutionTime)
                {
                    var tempo = new MeasureExecutionTime().Execute(runCommand);
                    Logger.debug("Tempo para criar snapshot: $" + new GetHumanReadableTime().Execute(tempo));
                }
                else
                {
                    runCommand();
                }

            }

            return snapshotName;
        }
    }

}
