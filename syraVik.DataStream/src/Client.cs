/*
 * Keeps one TCP connection to a host and port, writes each request object as a length-prefixed
 * block, and runs one background receive thread per connection that reads length-prefixed packets,
 * picks a decoder by the packet's first byte and raises the matching event. Requests return at
 * once and their answers arrive later as events on the receive thread. _tcp and _stream are shared
 * by the senders, the receive thread and Disconnect and are only swapped under _sendLock, while
 * _closed tells a dying receive thread whether the break was asked for. ConnectAsync must run
 * before any request can reach the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using syraVik.DataStream;

namespace nimbleStreamClient
{
    /// <summary>
    /// Streaming client of the data-feed server. Every packet travels as one block (an Int32 length
    /// and the packet); a receive thread decodes each incoming packet by its MsgID and raises the
    /// matching event on that thread. Requests sent while not connected are dropped.
    /// </summary>
    [ComVisible(false)]
    public class Client
    {
        /// <summary>
        /// Milliseconds between reconnect attempts in ReceiveLoop: after a break there is one
        /// attempt about every second until one succeeds or Disconnect is called.
        /// </summary>
        private const int ReconnectDelay = 1000;

        private readonly bool _autoReconnect;
        /// <summary>
        /// Guards _tcp and _stream as well as writes: two senders cannot interleave their length
        /// and packet bytes, and Open, Disconnect and ReceiveLoop can swap the connection without a
        /// Send writing to a stream that is being replaced.
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// Keyed by the MsgID of each result type, matched against the first byte of each incoming
        /// packet. It is filled only in the constructor and afterwards only read by the receive
        /// thread, which is why it takes no lock.
        /// </summary>
        private readonly Dictionary<byte, Action<byte[]>> _handlers = new Dictionary<byte, Action<byte[]>>();
        private TcpClient _tcp;
        private NetworkStream _stream;
        /// <summary>
        /// Host and port are kept from ConnectAsync so that Open can reconnect to the same endpoint
        /// after a break.
        /// </summary>
        private string _host;
        private int _port;
        /// <summary>
        /// Written by Disconnect and ConnectAsync on the caller's thread and read by the receive
        /// and reconnect thread, hence volatile; true means a break was asked for and must raise
        /// nothing.
        /// </summary>
        private volatile bool _closed;

        /// <summary>
        /// With autoReconnect a broken connection raises Reconnecting and is opened again to the same
        /// host and port until it succeeds or Disconnect is called; without it the break raises
        /// ConnectFailed.
        /// </summary>
        public Client(bool autoReconnect)
        {
            _autoReconnect = autoReconnect;

            // Each Map pairs a result decoder with the event it raises. The table is keyed by
            // MsgID, so if two result types reported the same MsgID, only the later Map line would
            // take effect.
            Map(p => new DS_AuthenticateResult(p), v => AuthenticateResult?.Invoke(this, v));
            Map(p => new DS_RequestError(p), v => RequestErrorResult?.Invoke(this, v));
            Map(p => new DS_RequestAcceptResult(p), v => RequestAcceptResult?.Invoke(this, v));
            Map(p => new DS_ServerInfoResult(p), v => ServerInfoResult?.Invoke(this, v));
            Map(p => new DS_LimitationResult(p), v => LimitationResult?.Invoke(this, v));
            Map(p => new DS_ExchangesResult(p), v => ExchangesResult?.Invoke(this, v));
            Map(p => new DS_InstrumentTypesResult(p), v => InstrumentTypesResult?.Invoke(this, v));
            Map(p => new DS_ProductsResult(p), v => ProductsResult?.Invoke(this, v));
            Map(p => new DS_ExpiryDatesResult(p), v => ExpiryDatesResult?.Invoke(this, v));
            Map(p => new DS_StrikePricesResult(p), v => StrikePricesResult?.Invoke(this, v));
            Map(p => new DS_InstrumentsResult(p), v => InstrumentsResult?.Invoke(this, v));
            Map(p => new DS_InstrumentsOnSearchResult(p), v => InstrumentsOnSearchResult?.Invoke(this, v));
            Map(p => new DS_SnapshotResult(p), v => SnapshotResult?.Invoke(this, v));
            Map(p => new DS_ExchangeSnapshotResult(p), v => ExchangeSnapshotResult?.Invoke(this, v));
            // The three history events pass the request's user tag as a third argument, null when
            // the decoded result carries no Request, so a caller with several history requests
            // open can match each answer to one of them.
            Map(p => new DS_HistoryOHLCResult(p), v => HistoryOHLCResult?.Invoke(this, v, v.Request?.UserTag));
            Map(p => new DS_HistoryTickResult(p), v => HistoryTickResult?.Invoke(this, v, v.Request?.UserTag));
            Map(p => new DS_HistoryGreeksResult(p), v => HistoryGreeksResult?.Invoke(this, v, v.Request?.UserTag));
            Map(p => new DS_LastExchangeMessagesResult(p), v => LastExchangeMessagesResult?.Invoke(this, v));
            Map(p => new DS_LastMarketMessagesResult(p), v => LastMarketMessagesResult?.Invoke(this, v));
            Map(p => new DS_LastExchangeMessagesResultItem(p), v => LastExchangeMessagesItemResult?.Invoke(this, v));
            Map(p => new DS_LastMarketMessagesResultItem(p), v => LastMarketMessagesItemResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteResult(p), v => LastQuoteResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteShortResult(p), v => LastQuoteShortResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteShortWithCloseResult(p), v => LastQuoteShortWithCloseResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteArrayResult(p), v => LastQuoteArrayResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteArrayShortResult(p), v => LastQuoteArrayShortResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteArrayShortWithCloseResult(p), v => LastQuoteArrayShortWithCloseResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteOptionChainResult(p), v => LastQuoteOptionChainResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteOptionGreeksResult(p), v => LastQuoteOptionGreeksResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteArrayOptionGreeksResult(p), v => LastQuoteArrayOptionGreeksResult?.Invoke(this, v));
            Map(p => new DS_LastQuoteOptionGreeksChainResult(p), v => LastQuoteOptionGreeksChainResult?.Invoke(this, v));
            Map(p => new DS_LastGainersLosersResult(p), v => LastGainersLosersResult?.Invoke(this, v));
            Map(p => new DS_RealtimeResult(p), v => RealtimeResult?.Invoke(this, v));
            Map(p => new DS_RealtimeSnapshotResult(p), v => RealtimeSnapshotResult?.Invoke(this, v));
            Map(p => new DS_RealtimeGreeksResult(p), v => RealtimeGreeksResult?.Invoke(this, v));
            Map(p => new DS_RealtimeOptionChainResult(p), v => RealtimeOptionChainResult?.Invoke(this, v));
            Map(p => new DS_RealtimeOptionChainGreeksResult(p), v => RealtimeOptionChainGreeksResult?.Invoke(this, v));
            Map(p => new DS_RealtimeGainersLosersResult(p), v => RealtimeGainersLosersResult?.Invoke(this, v));
            Map(p => new DS_RegisterApplicationResult(p), v => RegisterApplicationResult?.Invoke(this, v));
            Map(p => new DS_ApplicationAccessResult(p), v => ApplicationAccessResult?.Invoke(this, v));
            Map(p => new DS_DeactivateApplicationResult(p), v => DeactivateApplicationResult?.Invoke(this, v));
        }

        #region Events
        public event EventHandler<EventArgs> BeginConnect;
        public event EventHandler<EventArgs> ConnectFailed;
        public event EventHandler<EventArgs> Reconnecting;
        /// <summary>
        /// ConnectComple comes after the first connection and again after each successful
        /// reconnect; BeginConnect is raised on the caller's thread, the others on a pool thread or
        /// a receive thread.
        /// </summary>
        public event EventHandler<EventArgs> ConnectComple;

        /// <summary>
        /// Result events run synchronously on the receive thread, so the next packet is not read
        /// until every handler of the current one has returned.
        /// </summary>
        public delegate void AuthenticateResultHandler(object sender, DS_AuthenticateResult value);
        public delegate void RequestErrorResultHandler(object sender, DS_RequestError value);
        public delegate void RequestAcceptResultHandler(object sender, DS_RequestAcceptResult value);
        public delegate void ServerInfoResultHandler(object sender, DS_ServerInfoResult value);
        public delegate void LimitationResultHandler(object sender, DS_LimitationResult value);
        public delegate void ExchangesResultHandler(object sender, DS_ExchangesResult value);
        public delegate void InstrumentTypesResultHandler(object sender, DS_InstrumentTypesResult value);
        public delegate void ProductsResultHandler(object sender, DS_ProductsResult value);
        public delegate void ExpiryDatesResultHandler(object sender, DS_ExpiryDatesResult value);
        public delegate void StrikePricesResultHandler(object sender, DS_StrikePricesResult value);
        public delegate void InstrumentsResultHandler(object sender, DS_InstrumentsResult value);
        public delegate void InstrumentsOnSearchResultHandler(object sender, DS_InstrumentsOnSearchResult value);
        public delegate void SnapshotResultHandler(object sender, DS_SnapshotResult value);
        public delegate void ExchangeSnapshotResultHandler(object sender, DS_ExchangeSnapshotResult value);
        public delegate void HistoryOHLCResultHandler(object sender, DS_HistoryOHLCResult value, string userTag);
        public delegate void HistoryTickResultHandler(object sender, DS_HistoryTickResult value, string userTag);
        public delegate void HistoryGreeksResultHandler(object sender, DS_HistoryGreeksResult value, string userTag);
        public delegate void LastExchangeMessagesResultHandler(object sender, DS_LastExchangeMessagesResult value);
        public delegate void LastMarketMessagesResultHandler(object sender, DS_LastMarketMessagesResult value);
        public delegate void LastExchangeMessagesItemResultHandler(object sender, DS_LastExchangeMessagesResultItem value);
        public delegate void LastMarketMessagesItemResultHandler(object sender, DS_LastMarketMessagesResultItem value);
        public delegate void LastQuoteResultHandler(object sender, DS_LastQuoteResult value);
        public delegate void LastQuoteShortResultHandler(object sender, DS_LastQuoteShortResult value);
        public delegate void LastQuoteShortWithCloseResultHandler(object sender, DS_LastQuoteShortWithCloseResult value);
        public delegate void LastQuoteArrayResultHandler(object sender, DS_LastQuoteArrayResult value);
        public delegate void LastQuoteArrayShortResultHandler(object sender, DS_LastQuoteArrayShortResult value);
        public delegate void LastQuoteArrayShortWithCloseResultHandler(object sender, DS_LastQuoteArrayShortWithCloseResult value);
        public delegate void LastQuoteOptionChainResultHandler(object sender, DS_LastQuoteOptionChainResult value);
        public delegate void LastQuoteOptionGreeksResultHandler(object sender, DS_LastQuoteOptionGreeksResult value);
        public delegate void LastQuoteArrayOptionGreeksResultHandler(object sender, DS_LastQuoteArrayOptionGreeksResult value);
        public delegate void LastQuoteOptionGreeksChainResultHandler(object sender, DS_LastQuoteOptionGreeksChainResult value);
        public delegate void LastGainersLosersResultHandler(object sender, DS_LastGainersLosersResult value);
        public delegate void RealtimeResultHandler(object sender, DS_RealtimeResult value);
        public delegate void RealtimeSnapshotResultHandler(object sender, DS_RealtimeSnapshotResult value);
        public delegate void RealtimeGreeksResultHandler(object sender, DS_RealtimeGreeksResult value);
        public delegate void RealtimeOptionChainResultHandler(object sender, DS_RealtimeOptionChainResult value);
        public delegate void RealtimeOptionChainGreeksResultHandler(object sender, DS_RealtimeOptionChainGreeksResult value);
        public delegate void RealtimeGainersLosersResultHandler(object sender, DS_RealtimeGainersLosersResult value);
        public delegate void RegisterApplicationResultHandler(object sender, DS_RegisterApplicationResult value);
        public delegate void ApplicationAccessResultHandler(object sender, DS_ApplicationAccessResult value);
        public delegate void DeactivateApplicationResultHandler(object sender, DS_DeactivateApplicationResult value);

        public event AuthenticateResultHandler AuthenticateResult;
        public event RequestErrorResultHandler RequestErrorResult;
        public event RequestAcceptResultHandler RequestAcceptResult;
        public event ServerInfoResultHandler ServerInfoResult;
        public event LimitationResultHandler LimitationResult;
        public event ExchangesResultHandler ExchangesResult;
        public event InstrumentTypesResultHandler InstrumentTypesResult;
        public event ProductsResultHandler ProductsResult;
        public event ExpiryDatesResultHandler ExpiryDatesResult;
        public event StrikePricesResultHandler StrikePricesResult;
        public event InstrumentsResultHandler InstrumentsResult;
        public event InstrumentsOnSearchResultHandler InstrumentsOnSearchResult;
        public event SnapshotResultHandler SnapshotResult;
        public event ExchangeSnapshotResultHandler ExchangeSnapshotResult;
        public event HistoryOHLCResultHandler HistoryOHLCResult;
        public event HistoryTickResultHandler HistoryTickResult;
        public event HistoryGreeksResultHandler HistoryGreeksResult;
        public event LastExchangeMessagesResultHandler LastExchangeMessagesResult;
        public event LastMarketMessagesResultHandler LastMarketMessagesResult;
        public event LastExchangeMessagesItemResultHandler LastExchangeMessagesItemResult;
        public event LastMarketMessagesItemResultHandler LastMarketMessagesItemResult;
        public event LastQuoteResultHandler LastQuoteResult;
        public event LastQuoteShortResultHandler LastQuoteShortResult;
        public event LastQuoteShortWithCloseResultHandler LastQuoteShortWithCloseResult;
        public event LastQuoteArrayResultHandler LastQuoteArrayResult;
        public event LastQuoteArrayShortResultHandler LastQuoteArrayShortResult;
        public event LastQuoteArrayShortWithCloseResultHandler LastQuoteArrayShortWithCloseResult;
        public event LastQuoteOptionChainResultHandler LastQuoteOptionChainResult;
        public event LastQuoteOptionGreeksResultHandler LastQuoteOptionGreeksResult;
        public event LastQuoteArrayOptionGreeksResultHandler LastQuoteArrayOptionGreeksResult;
        public event LastQuoteOptionGreeksChainResultHandler LastQuoteOptionGreeksChainResult;
        public event LastGainersLosersResultHandler LastGainersLosersResult;
        public event RealtimeResultHandler RealtimeResult;
        public event RealtimeSnapshotResultHandler RealtimeSnapshotResult;
        public event RealtimeGreeksResultHandler RealtimeGreeksResult;
        public event RealtimeOptionChainResultHandler RealtimeOptionChainResult;
        public event RealtimeOptionChainGreeksResultHandler RealtimeOptionChainGreeksResult;
        public event RealtimeGainersLosersResultHandler RealtimeGainersLosersResult;
        public event RegisterApplicationResultHandler RegisterApplicationResult;
        public event ApplicationAccessResultHandler ApplicationAccessResult;
        public event DeactivateApplicationResultHandler DeactivateApplicationResult;
        #endregion

        #region Connection
        /// <summary>
        /// Raises BeginConnect, then connects off the caller's thread and raises ConnectComple, or
        /// ConnectFailed when nothing answers.
        /// </summary>
        public void ConnectAsync(string host, int port)
        {
            // Host and port are stored before the pool work starts, because Open reads them from
            // the fields.
            _host = host;
            _port = port;
            // Clearing the flag undoes an earlier Disconnect; without it Open would close the
            // fresh socket at once and report failure.
            _closed = false;
            BeginConnect?.Invoke(this, EventArgs.Empty);
            // Open blocks while connecting, so it runs on a thread-pool thread and this call
            // returns at once; ConnectComple or ConnectFailed is raised on that pool thread.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (Open())
                    ConnectComple?.Invoke(this, EventArgs.Empty);
                else
                    ConnectFailed?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Disconnect()
        {
            // The flag is set before the socket closes so that the receive thread, woken by the
            // closed socket's exception, treats the break as intended and neither raises
            // ConnectFailed nor reconnects.
            _closed = true;
            lock (_sendLock)
            {
                // Closing under the lock means a concurrent Send has either finished its write or
                // will find _stream null and drop its request.
                _tcp?.Close();
                _tcp = null;
                _stream = null;
            }
        }

        private bool Open()
        {
            var tcp = new TcpClient();
            try
            {
                // Blocks until connected; a refused or unresolvable host throws SocketException,
                // and a null host or a port outside 0 to 65535 throws an ArgumentException
                // subtype, both caught and turned into false.
                tcp.Connect(_host, _port);
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                tcp.Close();
                return false;
            }
            lock (_sendLock)
            {
                // A Disconnect made while Connect was blocking is caught here: the new socket is
                // closed instead of being installed after the client was told to close.
                if (_closed)
                {
                    tcp.Close();
                    return false;
                }
                _tcp = tcp;
                _stream = tcp.GetStream();
            }
            // The thread gets its own TcpClient so it can later tell whether it is still the
            // current connection; it is a background thread, so it does not keep the process
            // alive.
            new Thread(() => ReceiveLoop(tcp)) { IsBackground = true, Name = "nimbleStreamClient receive" }.Start();
            return true;
        }

        private void ReceiveLoop(TcpClient tcp)
        {
            // BinaryReader reads numbers little-endian, matching the length prefix Send writes on
            // a little-endian machine: bytes 05 00 00 00 followed by five bytes give a five-byte
            // packet.
            var reader = new BinaryReader(tcp.GetStream());
            try
            {
                while (true)
                {
                    // A zero length gives an empty packet, which is skipped, as is any packet
                    // whose first byte has no handler. If the stream ends partway through a
                    // packet, ReadBytes returns the shorter array and the next ReadInt32 ends the
                    // loop.
                    var packet = reader.ReadBytes(reader.ReadInt32());
                    Action<byte[]> handler;
                    if (packet.Length > 0 && _handlers.TryGetValue(packet[0], out handler))
                        Raise(handler, packet);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is EndOfStreamException)
            {
            }

            // Only the loop whose socket is still the current one clears the shared fields; if
            // Disconnect already cleared them or a newer connection was installed, this thread
            // leaves, because that path has already dealt with the connection.
            lock (_sendLock)
            {
                if (_tcp != tcp)
                    return;
                _tcp = null;
                _stream = null;
            }
            tcp.Close();
            if (_closed)
                return;
            // Without autoReconnect a break raises the same ConnectFailed event as a failed first
            // connection.
            if (!_autoReconnect)
            {
                ConnectFailed?.Invoke(this, EventArgs.Empty);
                return;
            }
            // The reconnect loop runs on this ending receive thread: each successful Open starts a
            // new receive thread, and this one raises ConnectComple and ends. _closed is checked
            // before each attempt, and Open checks it again under the lock.
            Reconnecting?.Invoke(this, EventArgs.Empty);
            while (!_closed && !Open())
                Thread.Sleep(ReconnectDelay);
            if (!_closed)
                ConnectComple?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A handler that throws is reported to the trace and does not stop the receive loop.
        /// </summary>
        private static void Raise(Action<byte[]> handler, byte[] packet)
        {
            // The handler includes decoding, so a malformed packet that makes a result constructor
            // throw is traced here too, and the loop reads the next packet.
            try
            {
                handler(packet);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private void Map<T>(Func<byte[], T> read, Action<T> raise) where T : QueryBase, new()
        {
            // new T() is built only to read its MsgID, which is why T needs a parameterless
            // constructor. The decoder receives the whole packet, MsgID byte included.
            _handlers[new T().MsgID] = packet => raise(read(packet));
        }

        private void Send(QueryBase query)
        {
            // Serialising happens outside the lock, so a large request does not hold up other
            // senders or a connection swap.
            var packet = query.GetBytes();
            lock (_sendLock)
            {
                if (_stream == null)
                    return;
                try
                {
                    // Both writes sit under one lock, so the length and its packet stay together.
                    // BitConverter uses the machine's byte order: on a little-endian machine a
                    // 300-byte packet is prefixed with 2C 01 00 00.
                    _stream.Write(BitConverter.GetBytes(packet.Length), 0, 4);
                    _stream.Write(packet, 0, packet.Length);
                }
                catch (IOException)
                {
                    // The receive loop sees the broken connection and reports it.
                }
            }
        }
        #endregion

        #region Session and lookups
        public void Authenticate(string key)
        {
            Send(new DS_AuthenticateRequest { Key = key });
        }

        public void GetServerInfo()
        {
            // Each lookup names itself through nameof, so the method's name is the function text
            // the server receives, and renaming a lookup method changes the request.
            Send(new DS_LookupRequest { Function = nameof(GetServerInfo) });
        }

        /// <summary>
        /// The flag is obsolete: the answer is always the DS_LimitationResult object.
        /// </summary>
        public void GetLimitation(bool xml)
        {
            Send(new DS_LookupRequest { Function = nameof(GetLimitation) });
        }

        public void GetExchanges()
        {
            Send(new DS_LookupRequest { Function = nameof(GetExchanges) });
        }

        public void GetInstrumentTypes(string exchange, string requestId = null)
        {
            // The optional requestId travels as the request's UserTag; null leaves it unset.
            Send(new DS_LookupRequest { Function = nameof(GetInstrumentTypes), Exchange = exchange, UserTag = requestId });
        }

        public void GetProducts(string exchange, string instrumentType, string requestId = null)
        {
            Send(new DS_LookupRequest { Function = nameof(GetProducts), Exchange = exchange, InstrumentType = instrumentType, UserTag = requestId });
        }

        public void GetExpiryDates(string exchange, string instrumentType, string product, string requestId = null)
        {
            Send(new DS_LookupRequest { Function = nameof(GetExpiryDates), Exchange = exchange, InstrumentType = instrumentType, Product = product, UserTag = requestId });
        }

        public void GetStrikePrices(string exchange, string instrumentType, string product, string expiry, string optionType)
        {
            // Unlike the neighbouring lookups, this one takes no requestId, so its request carries
            // no UserTag.
            Send(new DS_LookupRequest { Function = nameof(GetStrikePrices), Exchange = exchange, InstrumentType = instrumentType, Product = product, Expiry = expiry, OptionType = optionType });
        }

        public void GetLastExchangesMessage(string exchange, string requestId = null)
        {
            Send(new DS_LookupRequest { Function = nameof(GetLastExchangesMessage), Exchange = exchange, UserTag = requestId });
        }

        public void GetLastMarketMessage(string exchange, string requestId = null)
        {
            Send(new DS_LookupRequest { Function = nameof(GetLastMarketMessage), Exchange = exchange, UserTag = requestId });
        }

        public void GetInstruments(string exchange, string instrumentType = null, string product = null, string expiry = null,
            string optionType = null, string strikePrice = null, bool onlyActive = true, string requestId = null)
        {
            // Search is left unset here; the two instrument methods share DS_InstrumentsRequest
            // and differ in the fields they set.
            Send(new DS_InstrumentsRequest { Exchange = exchange, InstrumentType = instrumentType, Product = product, Expiry = expiry, OptionType = optionType, StrikePrice = strikePrice, OnlyActive = onlyActive, UserTag = requestId });
        }

        public void GetInstrumentsOnSearch(string exchange, string search, string instrumentType = null, string product = null,
            string expiry = null, string optionType = null, string strikePrice = null, bool onlyActive = true, string requestId = null)
        {
            // A null search is sent as an empty string, so this request always carries a search
            // text, unlike GetInstruments.
            Send(new DS_InstrumentsRequest { Exchange = exchange, Search = search ?? string.Empty, InstrumentType = instrumentType, Product = product, Expiry = expiry, OptionType = optionType, StrikePrice = strikePrice, OnlyActive = onlyActive, UserTag = requestId });
        }
        #endregion

        #region Quotes, chains and greeks
        public void GetLastQuote(string exchange, string instrumentIdentifier, bool isShortIdentifier = false)
        {
            // The single-identifier methods wrap the identifier in a one-element array and share
            // SendQuotes with the array methods; the function name from nameof is all that
            // distinguishes them on the wire.
            SendQuotes(nameof(GetLastQuote), exchange, new[] { instrumentIdentifier }, isShortIdentifier);
        }

        public void GetLastQuoteShort(string exchange, string instrumentIdentifier, bool isShortIdentifier = false)
        {
            SendQuotes(nameof(GetLastQuoteShort), exchange, new[] { instrumentIdentifier }, isShortIdentifier);
        }

        public void GetLastQuoteShortWithClose(string exchange, string instrumentIdentifier, bool isShortIdentifier = false)
        {
            SendQuotes(nameof(GetLastQuoteShortWithClose), exchange, new[] { instrumentIdentifier }, isShortIdentifier);
        }

        public void GetLastQuoteArray(string exchange, List<string> instrumentIdentifiers, bool isShortIdentifiers = false)
        {
            SendQuotes(nameof(GetLastQuoteArray), exchange, instrumentIdentifiers, isShortIdentifiers);
        }

        public void GetLastQuoteArrayShort(string exchange, List<string> instrumentIdentifiers, bool isShortIdentifiers = false)
        {
            SendQuotes(nameof(GetLastQuoteArrayShort), exchange, instrumentIdentifiers, isShortIdentifiers);
        }

        public void GetLastQuoteArrayShortWithClose(string exchange, List<string> instrumentIdentifiers, bool isShortIdentifiers = false)
        {
            SendQuotes(nameof(GetLastQuoteArrayShortWithClose), exchange, instrumentIdentifiers, isShortIdentifiers);
        }

        public void GetLastQuoteOptionGreeks(string exchange, string token)
        {
            // Greeks requests pass tokens and fix the short-identifier flag to false.
            SendQuotes(nameof(GetLastQuoteOptionGreeks), exchange, new[] { token }, false);
        }

        public void GetLastQuoteArrayOptionGreeks(string exchange, List<string> tokens)
        {
            SendQuotes(nameof(GetLastQuoteArrayOptionGreeks), exchange, tokens, false);
        }

        public void GetLastQuoteOptionChain(string exchange, string product, string expiry, string optionType, string strikePrice)
        {
            // The option-chain quote requests take the strike price as text, while the
            // option-chain subscriptions take a double.
            Send(new DS_LastQuoteOptionChainRequest { Exchange = exchange, Product = product, Expiry = expiry, OptionType = optionType, StrikePrice = strikePrice });
        }

        public void GetLastQuoteOptionGreeksChain(string exchange, string product, string expiry, string optionType, string strikePrice)
        {
            Send(new DS_OptionGreeksChainWithQuoteRequest { Exchange = exchange, Product = product, Expiry = expiry, OptionType = optionType, StrikePrice = strikePrice });
        }

        /// <summary>
        /// Top count gainers and count losers of the exchange. The gainers request carries no
        /// identifier format, so the flag is not sent.
        /// </summary>
        public void GetGainersLosers(string exchange, int count, bool isShortIdentifiers = false)
        {
            Send(new DS_LastGainersLosersRequest { Exchange = exchange, Count = count });
        }

        public void GetSnapshot(string exchange, List<string> instrumentIdentifiers, PeriodicityType periodicity, int period, bool isShortIdentifiers = false)
        {
            // A null list is sent as an empty one, and each identifier is wrapped in
            // DS_StringType.
            Send(new DS_SnapshotRequest { Exchange = exchange, Periodicity = periodicity, Period = period, IsShortIdentifiers = isShortIdentifiers, Instruments = (instrumentIdentifiers ?? new List<string>()).Select(x => new DS_StringType(x)).ToList() });
        }

        /// <summary>
        /// The periodicity is a PeriodicityType name in any case ("Minute", "HOUR"); another text
        /// is sent as no periodicity, which the server refuses.
        /// </summary>
        public void GetExchangeSnapshots(string exchange, string periodicity, int period, string instrumentType, DateTime? from = null, DateTime? to = null, string userTag = null)
        {
            PeriodicityType type;
            // Enum.TryParse also accepts numeric text, so "2" gives the member with value 2, or
            // the bare value 2 if no member has it.
            Enum.TryParse(periodicity, true, out type);
            // A missing from or to is sent as DateTime.MinValue rather than as null, unlike
            // GetHistory, which passes the nullable dates on. Limitations goes out as an empty
            // list.
            Send(new DS_ExchangeSnapshotRequest { Exchange = exchange, Periodicity = type, Period = period, InstrumentType = instrumentType, From = from ?? DateTime.MinValue, To = to ?? DateTime.MinValue, UserTag = userTag, Limitations = new List<string>() });
        }

        public void GetHistory(string exchange, string instrumentIdentifier, HistoryType periodicity, int period, int max, DateTime? from, DateTime? to, string requestId, bool isShortIdentifier)
        {
            // From and To are passed on as nullable, so a null date goes to the request unchanged.
            Send(new DS_HistoryRequest { Exchange = exchange, InstrumentIdentifier = instrumentIdentifier, Periodicity = periodicity, Period = period, Max = max, From = from, To = to, UserTag = requestId, IsShortIdentifier = isShortIdentifier });
        }

        public void GetHistoryGreeks(string exchange, string instrumentIdentifier, int max, DateTime? from, DateTime? to, string requestId, bool isShortIdentifier)
        {
            Send(new DS_HistoryGreeksRequest { Exchange = exchange, InstrumentIdentifier = instrumentIdentifier, Max = max, From = from, To = to, UserTag = requestId, IsShortIdentifier = isShortIdentifier });
        }

        private void SendQuotes(string function, string exchange, IEnumerable<string> instruments, bool isShortIdentifier)
        {
            // A null instrument list is sent as an empty one.
            Send(new DS_LastQuoteRequest { Function = function, Exchange = exchange, IsShortIdentifier = isShortIdentifier, Instruments = (instruments ?? new string[0]).Select(x => new DS_StringType(x)).ToList() });
        }
        #endregion

        #region Subscriptions
        public void SubscribeRealtime(string exchange, string instrumentIdentifier, bool unsubscribe = false)
        {
            // Unsubscribing sends the same request as subscribing, with Unsubscribe set, so the
            // other arguments should repeat those of the original subscription.
            Send(new DS_SubscribeRequest { Function = nameof(SubscribeRealtime), Exchange = exchange, InstrumentIdentifier = instrumentIdentifier, Unsubscribe = unsubscribe });
        }

        public void SubscribeSnapshot(string exchange, string instrumentIdentifier, PeriodicityType periodicity, int period, bool unsubscribe = false)
        {
            Send(new DS_SubscribeRequest { Function = nameof(SubscribeSnapshot), Exchange = exchange, InstrumentIdentifier = instrumentIdentifier, Periodicity = periodicity, Period = period, Unsubscribe = unsubscribe });
        }

        public void SubscribeRealtimeGreeks(string exchange, string token, bool unsubscribe = false)
        {
            Send(new DS_SubscribeRequest { Function = nameof(SubscribeRealtimeGreeks), Exchange = exchange, InstrumentIdentifier = token, Unsubscribe = unsubscribe });
        }

        public void SubscribeRealtimeOptionChain(string exchange, string product, string expiry, string optionType, double strikePrice, int depth, bool unsubscribe = false)
        {
            // The product goes in the InstrumentIdentifier field, and depth and strike price go in
            // their own fields.
            Send(new DS_SubscribeRequest { Function = nameof(SubscribeRealtimeOptionChain), Exchange = exchange, InstrumentIdentifier = product, Expiry = expiry, OptionType = optionType, StrikePrice = strikePrice, Depth = depth, Unsubscribe = unsubscribe });
        }

        public void SubscribeRealtimeOptionChainGreeks(string exchange, string product, string expiry, string optionType, double strikePrice, int depth, bool unsubscribe = false)
        {
            Send(new DS_SubscribeRequest { Function = nameof(SubscribeRealtimeOptionChainGreeks), Exchange = exchange, InstrumentIdentifier = product, Expiry = expiry, OptionType = optionType, StrikePrice = strikePrice, Depth = depth, Unsubscribe = unsubscribe });
        }

        public void SubscribeRealtimeGainersLosers(string exchange, int count, bool unsubscribe = false)
        {
            // The gainers and losers count goes in the Depth field, and the request carries no
            // instrument.
            Send(new DS_SubscribeRequest { Function = nameof(SubscribeRealtimeGainersLosers), Exchange = exchange, Depth = count, Unsubscribe = unsubscribe });
        }
        #endregion

        #region Licence
        public void GetApplicationAccess(string appId, string brokerName, string appName)
        {
            Send(new DS_ApplicationAccessRequest { AppID = appId, BrokerName = brokerName, AppName = appName });
        }

        public void GetApplicationAccessEnhanced(string appId, string hardwareId, string brokerName, string appName)
        {
            // Same request as GetApplicationAccess, plus the hardware identifier.
            Send(new DS_ApplicationAccessEnhancedRequest { AppID = appId, HardwareID = hardwareId, BrokerName = brokerName, AppName = appName });
        }

        public void RegisterApplicationEnhanced(string userName, string userEmail, string phoneNumber, string appId, string hardwareId, string brokerName, string appName)
        {
            // The enhanced registration sends the user's name, email and phone along with the
            // application and hardware identifiers.
            Send(new DS_RegisterApplicationEnhancedRequest { UserName = userName, UserEmail = userEmail, PhoneNumber = phoneNumber, AppID = appId, HardwareID = hardwareId, BrokerName = brokerName, AppName = appName });
        }

        public void DeactivateApplication(string userEmail, string appName)
        {
            // Deactivation is keyed only by the user's email and the application name.
            Send(new DS_DeactivateApplicationRequest { UserEmail = userEmail, AppName = appName });
        }
        #endregion
    }
}
