/*
 * Runs a DataFeedServer Server for tests, loaded from the data folder beside the test binaries and
 * protected by the fixed Key. Dispose stops it. FreePort hands out a loopback port that was free a
 * moment ago, for connections that must fail.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DataFeedServer;

namespace NimbleStream.Tests
{
    /// <summary>
    /// The stand-in data-feed server on a free port of 127.0.0.1, shared by the tests of a class.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string Key = "test-key";
        private readonly Server _server;

        public StandInServer()
        {
            // Port 0 lets the server take a free port; tests read the real one back through Port.
            _server = new Server(MarketData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")), Key, 0);
            _server.Start();
        }

        public int Port { get { return _server.Port; } }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped at once, so the port it was given is left with nothing
            // listening on it.
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }
}
