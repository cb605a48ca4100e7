// Stand-in for the TalteLio web API host: starts WebApiServer on the prefix given
// (default http://127.0.0.1:5080/) and serves until the process is stopped.
using System;
using System.Threading;

namespace TalteLio.WebApi
{
    static class Program
    {
        static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var server = new WebApiServer();
            server.Start(prefix);
            Console.WriteLine("TalteLio web API stand-in listening on " + prefix);
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            stopped.WaitOne();
            server.Stop();
        }
    }
}
