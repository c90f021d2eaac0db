using System;
using System.Threading.Tasks;

namespace BrimeRixGui.Utils
{
    public static class Sincrono
    {
        /// <summary>
        /// Waits for an asynchronous core call from any thread. The call runs on the thread pool,
        /// so its continuations never wait for the UI thread that is blocked here.
        /// </summary>
        public static T Aguardar<T>(Func<Task<T>> chamada) => Task.Run(chamada).GetAwaiter().GetResult();
    }
}
