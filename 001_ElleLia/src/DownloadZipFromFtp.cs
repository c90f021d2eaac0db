/*
 * Fetches a zip named after a database code over FTP into a local temporary file, extracts its
 * first entry as a .bak file on the backup share, deletes the zip, and restores the backup into a
 * database named "<code>_UAT".
 */
using System.Net;
using System.IO;
using System.IO.Compression;

using ElleLia;
namespace ElleLia 
{
    public class DownloadZipFromFtp 
    {
        public void Execute(string databaseCode)
        {
            string cloneDatabaseName = databaseCode + "_UAT";
            string ftpFile = $"ftp://10.0.0.201/vol1/backup/NIGHTLY/devel/{databaseCode}";
            string tempZipFile = $@"E:\TEMP\{cloneDatabaseName}.zip";
            string bakName = $"{cloneDatabaseName}.bak";
            string bakFile = $@"\\10.0.0.201\sql_backup\{bakName}";
            
            string host = "10.0.0.201";
            string port = "1533";
            
            string developUser = "developer";
            string developPassword = "<password>";
            
            string archiveUrl = $"{ftpFile}.zip";

            using (WebClient client = new WebClient())
            {
                client.DownloadFile(archiveUrl, tempZipFile);
            }

            using (ZipArchive archive = ZipFile.OpenRead(tempZipFile))
            {
                // Only the first archive entry is used, and passing true overwrites an existing
                // .bak with the same name.
                archive.Entries[0].ExtractToFile(bakFile, true);
            }
            File.Delete(tempZipFile);

            DoRestore.Execute(host, port, cloneDatabaseName, developUser, developPassword, bakFile);            
        }
    }
}
