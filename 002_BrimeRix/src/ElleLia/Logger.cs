/*
 * Appends timestamped lines to a log file that changes each day. Each call writes on a new thread
 * under one shared lock, so writes from this process do not interleave, and returns that thread so
 * a caller can Join it. The order between calls is not guaranteed.
 */
using System;
using System.IO;
using System.Threading;

namespace ElleLia {

    public class Logger
    {

        private static readonly object arquivoLock = new object();

        public static Thread debug(string mensagem)
        {
            var pathArquivo = @"c:\temp\EldeRio-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            var texto = $"{DateTime.Now} {mensagem}\n";

            var thread = new Thread(() =>
            {
                lock (arquivoLock)
                {
                    File.AppendAllText(pathArquivo, texto);
                }
            });

            thread.Start();

            return thread;
            
        }


    }
}
