using System.IO;
using System.Net;

namespace ElleLia
{
    public class DownloadZipFromFtp
    {
        public void Execute(string databaseCode)
        {
            // The code appends ".zip" to the database code to form the file name.
            var request = (FtpWebRequest)WebRequest.Create("ftp://download.example/databases/" + databaseCode + ".zip");
            request.Method = WebRequestMethods.Ftp.DownloadFile;

            var response = (FtpWebResponse)request.GetResponse();
            var responseStream = response.GetResponseStream();

            var reader = new StreamReader(responseStream);
        }
    }
}
