/*
 * Prints a timestamped console line on a new thread and returns the thread; unless they Join it,
 * callers don't wait, and lines may interleave.
 */
using System;
using System.Threading;
using ElleLia;

namespace ElleLia
{
    public class Logger 
    {
        public static Thread debug(string mensagem)
        {
            Thread thread = new Thread(() => Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {mensagem}"));
            thread.Start();
            return thread;
        }
    }
}
