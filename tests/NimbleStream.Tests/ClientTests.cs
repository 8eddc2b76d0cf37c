using System;
using System.Collections.Concurrent;
using System.Threading;
using nimbleStreamClient;
using syraVik.DataStream;
using Xunit;

namespace NimbleStream.Tests
{
    public class ClientTests : IClassFixture<StandInServer>
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly StandInServer _server;

        public ClientTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds a client whose result events all add to the queue. The connected marker must be
        /// the first item, so later Next calls see only the answers to the test's own requests.
        /// </summary>
        private Client Connect(BlockingCollection<object> events)
        {
            var client = new Client(false);
            client.ConnectComple += (s, e) => events.Add("connected");
            client.ConnectFailed += (s, e) => events.Add("failed");
            client.AuthenticateResult += (s, v) => events.Add(v);
            client.RequestErrorResult += (s, v) => events.Add(v);
            client.RequestAcceptResult += (s, v) => events.Add(v);
            client.RealtimeResult += (s, v) => events.Add(v);
            client.ConnectAsync("127.0.0.1", _server.Port);
            Assert.Equal("connected", Next(events));
            return client;
        }

        private static object Next(BlockingCollection<object> events)
        {
            object value;
            // A missing event fails here once Wait runs out, instead of hanging the run.
            Assert.True(events.TryTake(out value, Wait), "no event came");
            return value;
        }

        [Fact]
        public void ConnectingWhereNothingListensRaisesConnectFailed()
        {
            var events = new BlockingCollection<object>();
            var client = new Client(false);
            client.BeginConnect += (s, e) => events.Add("begin");
            client.ConnectComple += (s, e) => events.Add("connected");
            client.ConnectFailed += (s, e) => events.Add("failed");

            // StandInServer.FreePort gives a port where this test expects no listener, so the
            // begin event is followed by failure rather than by a connection.
            client.ConnectAsync("127.0.0.1", StandInServer.FreePort());

            Assert.Equal("begin", Next(events));
            Assert.Equal("failed", Next(events));
        }

        [Fact]
        public void WrongKeyIsNotAuthenticated()
        {
            var events = new BlockingCollection<object>();
            var client = Connect(events);

            client.Authenticate("wrong");

            var result = Assert.IsType<DS_AuthenticateResult>(Next(events));
            Assert.False(result.Complete);
            Assert.Equal("Invalid access key.", result.Message);
            client.Disconnect();
        }

        [Fact]
        public void RequestBeforeAuthenticateIsRefused()
        {
            var events = new BlockingCollection<object>();
            var client = Connect(events);

            client.GetLastQuote("NFO", "NIFTY-I");

            var error = Assert.IsType<DS_RequestError>(Next(events));
            // The error names the refused packet by its message id, and a fresh request object
            // supplies the expected id.
            Assert.Equal(new DS_LastQuoteRequest().MsgID, error.PaketID);
            Assert.Contains("authenticate", error.Message);
            client.Disconnect();
        }

        [Fact]
        public void RealtimePushesStopAfterTheUnsubscribe()
        {
            var events = new BlockingCollection<object>();
            var client = Connect(events);
            client.Authenticate(StandInServer.Key);
            Assert.True(((DS_AuthenticateResult)Next(events)).Complete);

            client.SubscribeRealtime("NFO", "NIFTY-I");
            var first = Assert.IsType<DS_RealtimeResult>(Next(events));
            var second = Assert.IsType<DS_RealtimeResult>(Next(events));
            // The third argument makes this an unsubscribe. Pushes already sent may still arrive
            // before its accept answer, so the loop drains them and allows only realtime results.
            client.SubscribeRealtime("NFO", "NIFTY-I", true);
            object item;
            while (!((item = Next(events)) is DS_RequestAcceptResult))
                Assert.IsType<DS_RealtimeResult>(item);
            // Any push that arrives during this pause, after the accept, is left in the queue and
            // fails the Empty check below.
            Thread.Sleep(1500);

            Assert.Equal(("NFO", "NIFTY-I"), (first.Exchange, first.InstrumentIdentifier));
            Assert.True(second.LastTradeTime > first.LastTradeTime);
            Assert.Empty(events);
            client.Disconnect();
        }
    }
}
