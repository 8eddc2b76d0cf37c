// Stand-in for the data-feed server, which is also the licence server. It listens on 127.0.0.1,
// signs sessions in with the one key it was started with, answers every request the client sends
// from the recorded data in data/, pushes live subscriptions by replaying the recording on a timer,
// and, as licence server, always refuses.
using System;
using System.IO;
using System.Threading;

namespace DataFeedServer
{
    internal static class Program
    {
        /// <summary>
        /// DataFeedServer.exe [port] [key]; the defaults are 4525 and "demo-key".
        /// </summary>
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 4525;
            var key = args.Length > 1 ? args[1] : "demo-key";
            var data = MarketData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            var server = new Server(data, key, port);
            server.Start();
            Console.WriteLine("DataFeedServer listening on 127.0.0.1:{0}, access key '{1}'", server.Port, key);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
