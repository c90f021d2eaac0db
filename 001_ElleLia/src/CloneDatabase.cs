/*
 * Copies one database into another: it backs up the source to a file on a network share, named
 * after the source plus a 20-character random suffix, then restores that file under the
 * destination name.
 */
namespace ElleLia 
{
    public class CloneDatabase
    {
        public void Execute(string host, string port, string user, string password, string source_database, string destination_database)
        {
            string bakFile = $@"\\10.0.0.201\sql_backup\{source_database}_{new GenerateRandomString().Execute(20)}.bak";

            DoBackup.Execute(host, port, source_database, user, password, bakFile);
            DoRestore.Execute(host, port, destination_database, user, password, bakFile);
        }
    }
}
