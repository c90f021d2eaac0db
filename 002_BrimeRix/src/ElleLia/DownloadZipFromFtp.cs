/*
 * Sends an FTP download request for a zip named by the database code. It opens the response, its
 * stream and a reader, and disposes all three when Execute returns.
 */
using System.IO;
using System.Net;

namespace ElleLia
{
    public class DownloadZipFromFtp
    {
        public void Execute(string databaseCode)
        {
            var request = (FtpWebRequest)WebRequest.Create("ftp://download.example/databases/" + databaseCode + ".zip");
            request.Method = WebRequestMethods.Ftp.DownloadFile;

            using var response = (FtpWebResponse)request.GetResponse();
            using var responseStream = response.GetResponseStream();

            using var reader = new StreamReader(responseStream);
        }
    }
}
