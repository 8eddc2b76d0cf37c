// Stand-in data-feed server: the listener, the sessions and the answer to each request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using syraVik.DataStream;

namespace DataFeedServer
{
    public class Server
    {
        internal const int PushInterval = 500;
        private readonly List<Session> _sessions = new List<Session>();
        private readonly TcpListener _listener;
        private Timer _timer;

        public Server(MarketData data, string key, int port)
        {
            Data = data;
            Key = key;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        internal MarketData Data { get; }
        internal string Key { get; }
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            _timer = new Timer(_ => { foreach (var session in Sessions()) session.Push(); }, null, PushInterval, PushInterval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _listener.Stop();
            foreach (var session in Sessions())
                session.Close();
        }

        internal void Remove(Session session)
        {
            lock (_sessions)
                _sessions.Remove(session);
        }

        private List<Session> Sessions()
        {
            lock (_sessions)
                return _sessions.ToList();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var session = new Session(this, _listener.AcceptTcpClient());
                    lock (_sessions)
                        _sessions.Add(session);
                    new Thread(session.Run) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// One connection: its sign-in, what it used and its live subscriptions.
    /// </summary>
    internal class Session
    {
        private static readonly string[] Functions = { "GetExchanges", "GetInstrumentTypes", "GetProducts", "GetExpiryDates", "GetStrikePrices", "GetServerInfo",
            "GetLimitation", "GetLastExchangesMessage", "GetLastMarketMessage", "GetInstruments", "GetInstrumentsOnSearch", "GetLastQuote", "GetLastQuoteShort",
            "GetLastQuoteShortWithClose", "GetLastQuoteArray", "GetLastQuoteArrayShort", "GetLastQuoteArrayShortWithClose", "GetLastQuoteOptionGreeks",
            "GetLastQuoteArrayOptionGreeks", "GetLastQuoteOptionChain", "GetLastQuoteOptionGreeksChain", "GetGainersLosers", "GetSnapshot", "GetExchangeSnapshots",
            "GetHistory", "GetHistoryGreeks", "SubscribeRealtime", "SubscribeSnapshot", "SubscribeRealtimeGreeks", "SubscribeRealtimeOptionChain",
            "SubscribeRealtimeOptionChainGreeks", "SubscribeRealtimeGainersLosers" };

        private readonly Server _server;
        private readonly TcpClient _tcp;
        private readonly NetworkStream _stream;
        private readonly string _name;
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        private readonly HashSet<Instrument> _used = new HashSet<Instrument>();
        private bool _authenticated;

        private class Subscription
        {
            public DS_SubscribeRequest Request;
            public List<Instrument> Instruments;
            public int Step;
        }

        public Session(Server server, TcpClient tcp)
        {
            _server = server;
            _tcp = tcp;
            _stream = tcp.GetStream();
            _name = tcp.Client.RemoteEndPoint.ToString();
        }

        private MarketData Data { get { return _server.Data; } }

        public void Run()
        {
            var reader = new BinaryReader(_stream);
            try
            {
                while (true)
                {
                    var packet = reader.ReadBytes(reader.ReadInt32());
                    if (packet.Length > 0)
                        Handle(packet);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            Close();
        }

        public void Close()
        {
            _server.Remove(this);
            lock (_subscriptions)
                _subscriptions.Clear();
            _tcp.Close();
        }

        private void Send(QueryBase answer)
        {
            var packet = answer.GetBytes();
            lock (_stream)
            {
                try
                {
                    _stream.Write(BitConverter.GetBytes(packet.Length), 0, 4);
                    _stream.Write(packet, 0, packet.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                }
            }
        }

        private void Refuse(byte msgId, string message)
        {
            Send(new DS_RequestError { PaketID = msgId, Message = message });
        }

        private void Handle(byte[] packet)
        {
            var id = packet[0];
            switch (id)
            {
                case 68: Log(new DS_ApplicationAccessRequest(packet)); Send(new DS_ApplicationAccessResult { ErrorMessage = "License wasn't found." }); return;
                case 79: Log(new DS_ApplicationAccessEnhancedRequest(packet)); Send(new DS_ApplicationAccessResult { ErrorMessage = "License wasn't found." }); return;
                case 64: Log(new DS_RegisterApplicationRequest(packet)); Send(new DS_RegisterApplicationResult { Message = "Registration refused: no licence can be issued for this application." }); return;
                case 78: Log(new DS_RegisterApplicationEnhancedRequest(packet)); Send(new DS_RegisterApplicationResult { Message = "Registration refused: no licence can be issued for this application." }); return;
                case 66: Log(new DS_DeactivateApplicationRequest(packet)); Send(new DS_DeactivateApplicationResult { Message = "Deactivation refused: no licence was found for this email." }); return;
                case 2: Authenticate(new DS_AuthenticateRequest(packet)); return;
            }
            if (!_authenticated)
            {
                Console.WriteLine("{0} refused MsgID {1}: not authenticated", _name, id);
                Refuse(id, "Access Denied. Please authenticate first.");
                return;
            }
            try
            {
                switch (id)
                {
                    case 6: Lookup(Log(new DS_LookupRequest(packet))); break;
                    case 13: Instruments(Log(new DS_InstrumentsRequest(packet))); break;
                    case 22: Quotes(Log(new DS_LastQuoteRequest(packet))); break;
                    case 30: OptionChain(Log(new DS_LastQuoteOptionChainRequest(packet))); break;
                    case 32: GreeksChain(Log(new DS_OptionGreeksChainWithQuoteRequest(packet))); break;
                    case 109: GainersLosers(Log(new DS_LastGainersLosersRequest(packet))); break;
                    case 42: Snapshot(Log(new DS_SnapshotRequest(packet))); break;
                    case 89: ExchangeSnapshot(Log(new DS_ExchangeSnapshotRequest(packet))); break;
                    case 16: History(Log(new DS_HistoryRequest(packet))); break;
                    case 115: HistoryGreeks(Log(new DS_HistoryGreeksRequest(packet))); break;
                    case 35: Subscribe(Log(new DS_SubscribeRequest(packet))); break;
                    default: Refuse(id, "Unknown request."); break;
                }
            }
            catch (RefusedException ex)
            {
                Console.WriteLine("{0} refused MsgID {1}: {2}", _name, id, ex.Message);
                Refuse(id, ex.Message);
            }
        }

        private T Log<T>(T request) where T : QueryBase
        {
            Console.WriteLine("{0} {1}: {2}", _name, request.GetType().Name.Substring(3), request.GetCsvLines()[1]);
            return request;
        }

        private void Authenticate(DS_AuthenticateRequest request)
        {
            _authenticated = request.Key == _server.Key;
            Console.WriteLine("{0} Authenticate: {1}", _name, _authenticated ? "complete" : "wrong key");
            Send(new DS_AuthenticateResult { Complete = _authenticated, Message = _authenticated ? "Authentication complete." : "Invalid access key." });
        }

        #region Requests
        private void Lookup(DS_LookupRequest r)
        {
            if (r.Function == "GetExchanges")
            {
                Send(new DS_ExchangesResult { Request = r, Result = Names(Data.Instruments.Select(i => i.Exchange)) });
                return;
            }
            if (r.Function == "GetServerInfo")
            {
                Send(new DS_ServerInfoResult { ServerID = "DataFeedServer@" + Environment.MachineName + ":" + _server.Port });
                return;
            }
            if (r.Function == "GetLimitation")
            {
                Send(Limitation());
                return;
            }

            var onExchange = Exchange(r.Exchange).Where(i => MarketData.Pass(r.InstrumentType, i.InstrumentType) && MarketData.Pass(r.Product, i.Product)
                && MarketData.Pass(r.Expiry, i.Expiry) && MarketData.Pass(r.OptionType, i.OptionType)).ToList();
            switch (r.Function)
            {
                case "GetInstrumentTypes": Send(new DS_InstrumentTypesResult { Request = r, Result = Names(onExchange.Select(i => i.InstrumentType)) }); break;
                case "GetProducts": Send(new DS_ProductsResult { Request = r, Result = Names(onExchange.Select(i => i.Product)) }); break;
                case "GetExpiryDates": Send(new DS_ExpiryDatesResult { Request = r, Result = Names(onExchange.Select(i => i.Expiry)) }); break;
                case "GetStrikePrices": Send(new DS_StrikePricesResult { Request = r, Result = Names(onExchange.Where(i => i.StrikePrice > 0).OrderBy(i => i.StrikePrice).Select(i => i.StrikePrice.ToString(CultureInfo.InvariantCulture))) }); break;
                case "GetLastExchangesMessage":
                    Send(new DS_LastExchangeMessagesResult { Result = Messages(r.Exchange, "Exchange").Select(m => new DS_LastExchangeMessagesResultItem { Exchange = m.Exchange, Message = m.Text }).ToList() });
                    break;
                case "GetLastMarketMessage":
                    Send(new DS_LastMarketMessagesResult { Result = Messages(r.Exchange, "Market").Select(m => new DS_LastMarketMessagesResultItem { Exchange = m.Exchange, MarketType = m.Text }).ToList() });
                    break;
                default: throw new RefusedException("Unknown function '" + r.Function + "'.");
            }
        }

        private void Instruments(DS_InstrumentsRequest r)
        {
            var found = Exchange(r.Exchange).Where(i => MarketData.Pass(r.InstrumentType, i.InstrumentType) && MarketData.Pass(r.Product, i.Product) && MarketData.Pass(r.Expiry, i.Expiry)
                && MarketData.Pass(r.OptionType, i.OptionType) && (string.IsNullOrWhiteSpace(r.StrikePrice) || i.StrikePrice.ToString(CultureInfo.InvariantCulture) == r.StrikePrice.Trim())
                && (!r.OnlyActive || i.Ticks.Count > 0)
                && (r.Search == null || new[] { i.Identifier, i.ShortIdentifier, i.Name, i.Product }.Any(x => x.IndexOf(r.Search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)));
            var items = found.Select(i => new DS_InstrumentsResultItem
            {
                Identifier = i.Identifier, Product = i.Product, Name = i.Name, Expiry = i.Expiry, ProductMonth = i.Expiry.Length > 2 ? i.Expiry.Substring(2) : i.Expiry,
                OptionType = i.OptionType, StrikePrice = i.StrikePrice, PriceQuotationUnit = i.PriceQuotationUnit, IndexName = i.IndexName, TokenNumber = i.Token,
                LowPriceRange = i.LowPriceRange, HighPriceRange = i.HighPriceRange
            }).ToList();
            Send(r.Search == null ? new DS_InstrumentsResult { Request = r, Result = items } : new DS_InstrumentsOnSearchResult { Request = r, Result = items });
        }

        private void Quotes(DS_LastQuoteRequest r)
        {
            var names = r.Instruments.Select(x => x.Value).ToList();
            if (r.Function.Contains("Greeks"))
            {
                var options = names.Select(t => Data.FindToken(r.Exchange, t)).Where(i => i != null).ToList();
                if (options.Count == 0)
                    throw new RefusedException("No greeks for token(s) '" + string.Join(",", names) + "' on " + r.Exchange + ".");
                Use(options);
                if (r.Function == "GetLastQuoteOptionGreeks")
                    Send(Data.Greeks<DS_LastQuoteOptionGreeksResult>(options[0], -1));
                else
                    Send(new DS_LastQuoteArrayOptionGreeksResult { Result = options.Select(i => Data.Greeks<DS_LastQuoteOptionGreeksResult>(i, -1)).ToList() });
                return;
            }

            var quotes = names.Select(n => Data.Find(r.Exchange, n, r.IsShortIdentifier)).Where(i => i != null).ToList();
            if (quotes.Count == 0)
                throw new RefusedException("Instrument(s) '" + string.Join(",", names) + "' not found on " + r.Exchange + ".");
            Use(quotes);
            var full = quotes.Select(i => Data.Quote<DS_LastQuoteResult>(i, -1, r.IsShortIdentifier)).ToList();
            var shortQuotes = full.Select(q => new DS_LastQuoteShortWithCloseResult { Exchange = q.Exchange, InstrumentIdentifier = q.InstrumentIdentifier, LastTradeTime = q.LastTradeTime, LastTradePrice = q.LastTradePrice, BuyPrice = q.BuyPrice, SellPrice = q.SellPrice, Close = q.Close }).ToList();
            switch (r.Function)
            {
                case "GetLastQuote": Send(full[0]); break;
                case "GetLastQuoteShort": Send(new DS_LastQuoteShortResult { Exchange = full[0].Exchange, InstrumentIdentifier = full[0].InstrumentIdentifier, LastTradeTime = full[0].LastTradeTime, LastTradePrice = full[0].LastTradePrice, BuyPrice = full[0].BuyPrice, SellPrice = full[0].SellPrice }); break;
                case "GetLastQuoteShortWithClose": Send(shortQuotes[0]); break;
                case "GetLastQuoteArray": Send(new DS_LastQuoteArrayResult { Result = full }); break;
                case "GetLastQuoteArrayShort": Send(new DS_LastQuoteArrayShortResult { Result = shortQuotes.Select(q => new DS_LastQuoteShortResult { Exchange = q.Exchange, InstrumentIdentifier = q.InstrumentIdentifier, LastTradeTime = q.LastTradeTime, LastTradePrice = q.LastTradePrice, BuyPrice = q.BuyPrice, SellPrice = q.SellPrice }).ToList() }); break;
                case "GetLastQuoteArrayShortWithClose": Send(new DS_LastQuoteArrayShortWithCloseResult { Result = shortQuotes }); break;
                default: throw new RefusedException("Unknown function '" + r.Function + "'.");
            }
        }

        private void OptionChain(DS_LastQuoteOptionChainRequest r)
        {
            var options = Chain(r.Exchange, r.Product, r.Expiry, r.OptionType, r.StrikePrice);
            Send(new DS_LastQuoteOptionChainResult { Request = r, Result = options.Select(i => Data.Quote<DS_LastQuoteResult>(i, -1, false)).ToList() });
        }

        private void GreeksChain(DS_OptionGreeksChainWithQuoteRequest r)
        {
            var options = Chain(r.Exchange, r.Product, r.Expiry, r.OptionType, r.StrikePrice);
            Send(new DS_LastQuoteOptionGreeksChainResult { RequestRef = new DS_StringType(r.RefState), Result = options.Select(i => Data.ChainRow(i, -1)).ToList() });
        }

        private void GainersLosers(DS_LastGainersLosersRequest r)
        {
            Send(new DS_LastGainersLosersResult { Request = r, Result = TopMovers(r.Exchange, r.Count, -1) });
        }

        private void Snapshot(DS_SnapshotRequest r)
        {
            var type = MarketData.ToHistoryType(r.Periodicity);
            var items = r.Instruments.Select(x => Data.Find(r.Exchange, x.Value, r.IsShortIdentifiers)).Where(i => i != null).ToList();
            if (items.Count == 0)
                throw new RefusedException("Instrument(s) not found on " + r.Exchange + ".");
            Use(items);
            var candles = items.Select(i => Candle(i, MarketData.Candles(i, i.Ticks, type, r.Period).Last(), r.IsShortIdentifiers)).ToList();
            Send(new DS_SnapshotResult { RequestRef = new DS_StringType(r.RefState), Request = r, Result = candles });
        }

        /// <summary>
        /// Candles of every instrument of the types asked for ("EXC,FUTIDX,"; blank for all), one
        /// group a period, newest first. Without From the window starts on the last recorded day.
        /// </summary>
        private void ExchangeSnapshot(DS_ExchangeSnapshotRequest r)
        {
            if (!Enum.IsDefined(typeof(PeriodicityType), r.Periodicity))
                throw new RefusedException("Unknown periodicity; use MINUTE, HOUR or DAY.");
            var types = (r.InstrumentType ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            var instruments = Exchange(r.Exchange).Where(i => i.Ticks.Count > 0 && (types.Count == 0 || types.Any(t => MarketData.Same(t, i.InstrumentType)))).ToList();
            var from = r.From == DateTime.MinValue ? instruments.SelectMany(i => i.Ticks).Select(t => t.Time.Date).DefaultIfEmpty().Max() : r.From;
            var to = r.To == DateTime.MinValue ? DateTime.MaxValue : r.To;
            var candles = instruments.SelectMany(i => MarketData.Candles(i, i.Ticks.Where(t => t.Time >= from && t.Time <= to), MarketData.ToHistoryType(r.Periodicity), r.Period).Select(c => Candle(i, c, false)));
            var groups = candles.GroupBy(c => c.LastTradeTime).OrderByDescending(g => g.Key).Select(g => new DS_ExchangeSnapshotItem { Result = g.ToList() }).ToList();
            Send(new DS_ExchangeSnapshotResult { Request = r, Result = groups });
        }

        private void History(DS_HistoryRequest r)
        {
            var instrument = Instrument(r.Exchange, r.InstrumentIdentifier, r.IsShortIdentifier);
            var ticks = instrument.Ticks.Where(t => (r.From == null || t.Time >= r.From) && (r.To == null || t.Time <= r.To)).ToList();
            if (r.Periodicity == HistoryType.Tick)
            {
                var items = ticks.Select(t => new DS_HistoryTickResultItem { LastTradeTime = t.Time, LastTradePrice = t.Price, QuotationLot = instrument.QuotationLot, TradedQty = t.Qty, OpenInterest = t.OpenInterest, BuyPrice = t.BuyPrice, BuyQty = t.BuyQty, SellPrice = t.SellPrice, SellQty = t.SellQty });
                Send(new DS_HistoryTickResult { Request = r, Result = Last(items, r.Max) });
                return;
            }
            Send(new DS_HistoryOHLCResult { Request = r, Result = Last(MarketData.Candles(instrument, ticks, r.Periodicity, r.Period), r.Max) });
        }

        private void HistoryGreeks(DS_HistoryGreeksRequest r)
        {
            var instrument = Instrument(r.Exchange, r.InstrumentIdentifier, r.IsShortIdentifier);
            if (instrument.Greeks.Count == 0)
                throw new RefusedException("No greeks are recorded for '" + r.InstrumentIdentifier + "'.");
            var rows = instrument.Greeks.Where(g => (r.From == null || g.Timestamp >= r.From) && (r.To == null || g.Timestamp <= r.To));
            Send(new DS_HistoryGreeksResult { Request = r, Result = Last(rows, r.Max) });
        }

        private DS_LimitationResult Limitation()
        {
            var limits = Data.Limits;
            var history = new DS_HistoryLimitation();
            foreach (var property in typeof(DS_HistoryLimitation).GetProperties().Where(p => p.CanWrite && limits.ContainsKey(p.Name)))
                property.SetValue(history, Convert.ChangeType(limits[property.Name], property.PropertyType, CultureInfo.InvariantCulture));
            List<Instrument> used;
            lock (_used)
                used = _used.ToList();
            return new DS_LimitationResult
            {
                AllowedExchanges = Data.Instruments.GroupBy(i => i.Exchange).Select(g => new DS_AllowedExchange
                {
                    ExchangeName = g.Key, AllowedInstruments = g.Count(), UsedInstrumentsInThisSession = used.Where(i => i.Exchange == g.Key).Select(i => new DS_StringType(i.Identifier)).ToList()
                }).ToList(),
                AllowedFunctions = Functions.Select(f => new DS_AllowedFunction { FunctionName = f, IsEnabled = true }).ToList(),
                GeneralParams = new DS_GeneralParams
                {
                    AllowedBandwidthPerHour = int.Parse(limits["AllowedBandwidthPerHour"]), AllowedBandwidthPerMonth = int.Parse(limits["AllowedBandwidthPerMonth"]),
                    AllowedCallsPerHour = int.Parse(limits["AllowedCallsPerHour"]), AllowedCallsPerMonth = int.Parse(limits["AllowedCallsPerMonth"]),
                    ExpirationDate = Factory.ParseDateSpec(limits["ExpirationDate"]), Enabled = Factory.ParseDateSpec(limits["ExpirationDate"]) > DateTime.Now
                },
                HistoryLimitation = history
            };
        }
        #endregion

        #region Subscriptions
        private void Subscribe(DS_SubscribeRequest r)
        {
            var key = r.RefState;
            if (r.Unsubscribe)
            {
                lock (_subscriptions)
                    _subscriptions.Remove(key);
                Send(new DS_RequestAcceptResult { PaketID = r.MsgID });
                return;
            }
            List<Instrument> instruments;
            switch (r.Function)
            {
                case "SubscribeRealtime":
                case "SubscribeSnapshot": instruments = new List<Instrument> { Instrument(r.Exchange, r.InstrumentIdentifier, false) }; break;
                case "SubscribeRealtimeGreeks": instruments = new List<Instrument> { Data.FindToken(r.Exchange, r.InstrumentIdentifier) ?? throw new RefusedException("No greeks for token '" + r.InstrumentIdentifier + "' on " + r.Exchange + ".") }; break;
                case "SubscribeRealtimeOptionChain":
                case "SubscribeRealtimeOptionChainGreeks": instruments = Strikes(Chain(r.Exchange, r.InstrumentIdentifier, r.Expiry, r.OptionType, null), r.StrikePrice, r.Depth); break;
                case "SubscribeRealtimeGainersLosers": instruments = Exchange(r.Exchange).Where(i => i.Ticks.Count > 0).ToList(); break;
                default: throw new RefusedException("Unknown function '" + r.Function + "'.");
            }
            Use(instruments);
            lock (_subscriptions)
                _subscriptions[key] = new Subscription { Request = r, Instruments = instruments };
        }

        /// <summary>
        /// One push a live subscription, each a step further through the last recorded day.
        /// </summary>
        public void Push()
        {
            List<Subscription> subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.Values.ToList();
            foreach (var s in subscriptions)
            {
                var r = s.Request;
                var step = s.Step++;
                switch (r.Function)
                {
                    case "SubscribeRealtime": Send(Data.Quote<DS_RealtimeResult>(s.Instruments[0], step, false)); break;
                    case "SubscribeSnapshot": Send(LiveCandle(s.Instruments[0], r, step)); break;
                    case "SubscribeRealtimeGreeks": Send(Data.Greeks<DS_RealtimeGreeksResult>(s.Instruments[0], step)); break;
                    case "SubscribeRealtimeOptionChain":
                        var request = new DS_LastQuoteOptionChainRequest { Exchange = r.Exchange, Product = r.InstrumentIdentifier, Expiry = r.Expiry, OptionType = r.OptionType, StrikePrice = r.StrikePrice.ToString(CultureInfo.InvariantCulture) };
                        Send(new DS_RealtimeOptionChainResult { Request = request, Result = s.Instruments.Select(i => Data.Quote<DS_LastQuoteResult>(i, step, false)).ToList() });
                        break;
                    case "SubscribeRealtimeOptionChainGreeks": Send(new DS_RealtimeOptionChainGreeksResult { RequestRef = new DS_StringType(r.RefState), Result = s.Instruments.Select(i => Data.ChainRow(i, step)).ToList() }); break;
                    case "SubscribeRealtimeGainersLosers": Send(new DS_RealtimeGainersLosersResult { Request = new DS_LastGainersLosersRequest { Exchange = r.Exchange, Count = r.Depth }, Result = TopMovers(r.Exchange, r.Depth, step) }); break;
                }
            }
        }

        private DS_RealtimeSnapshotResult LiveCandle(Instrument instrument, DS_SubscribeRequest r, int step)
        {
            var day = instrument.LastDay;
            var tick = day[step % day.Count];
            var type = MarketData.ToHistoryType(r.Periodicity);
            var bucket = MarketData.Bucket(tick.Time, type, Math.Max(r.Period, 1));
            var candle = MarketData.Candles(instrument, day.Where(t => t.Time <= tick.Time && MarketData.Bucket(t.Time, type, Math.Max(r.Period, 1)) == bucket), type, r.Period)[0];
            return new DS_RealtimeSnapshotResult
            {
                Exchange = instrument.Exchange, InstrumentIdentifier = instrument.Identifier, LastTradeTime = candle.LastTradeTime, TradedQty = candle.TradedQty, Open = candle.Open,
                High = candle.High, Low = candle.Low, Close = candle.Close, OpenInterest = candle.OpenInterest, Periodicity = r.Periodicity, Period = r.Period
            };
        }
        #endregion

        #region Helpers
        private IEnumerable<Instrument> Exchange(string exchange)
        {
            var found = Data.OnExchange(exchange).ToList();
            if (found.Count == 0)
                throw new RefusedException("Unknown exchange '" + exchange + "'.");
            return found;
        }

        private Instrument Instrument(string exchange, string identifier, bool isShort)
        {
            var instrument = Data.Find(exchange, identifier, isShort) ?? throw new RefusedException("Instrument '" + identifier + "' not found on " + exchange + ".");
            Use(new[] { instrument });
            return instrument;
        }

        private List<Instrument> Chain(string exchange, string product, string expiry, string optionType, string strikePrice)
        {
            var options = Data.Options(exchange, product, expiry, optionType).Where(i => string.IsNullOrWhiteSpace(strikePrice) || i.StrikePrice.ToString(CultureInfo.InvariantCulture) == strikePrice.Trim()).ToList();
            if (options.Count == 0)
                throw new RefusedException("No options of '" + product + "' match on " + exchange + ".");
            Use(options);
            return options;
        }

        /// <summary>
        /// The options whose strike is among depth strikes each side of the one nearest strike.
        /// </summary>
        private static List<Instrument> Strikes(List<Instrument> options, double strike, int depth)
        {
            var strikes = options.Select(i => i.StrikePrice).Distinct().OrderBy(x => x).ToList();
            var nearest = strikes.IndexOf(strikes.OrderBy(x => Math.Abs(x - strike)).First());
            var kept = strikes.Skip(Math.Max(0, nearest - depth)).Take(2 * depth + 1).ToList();
            return options.Where(i => kept.Contains(i.StrikePrice)).ToList();
        }

        private List<DS_LastQuoteResult> TopMovers(string exchange, int count, int step)
        {
            var quotes = Exchange(exchange).Where(i => i.Ticks.Count > 0).Select(i => Data.Quote<DS_LastQuoteResult>(i, step, false)).OrderByDescending(q => q.PriceChangePercentage).ToList();
            return quotes.Where(q => q.PriceChangePercentage > 0).Take(count).Concat(quotes.Where(q => q.PriceChangePercentage < 0).Reverse().Take(count)).ToList();
        }

        private IEnumerable<(string Exchange, string Kind, DateTime Time, string Text)> Messages(string exchange, string kind)
        {
            Exchange(exchange);
            return Data.Messages.Where(m => MarketData.Same(m.Exchange, exchange) && m.Kind == kind).OrderByDescending(m => m.Time);
        }

        private static DS_SnapshotResultItem Candle(Instrument instrument, DS_HistoryOHLCResultItem c, bool isShort)
        {
            return new DS_SnapshotResultItem
            {
                Exchange = instrument.Exchange, InstrumentIdentifier = instrument.Id(isShort), LastTradeTime = c.LastTradeTime, TradedQty = c.TradedQty, Open = c.Open, High = c.High,
                Low = c.Low, Close = c.Close, OpenInterest = c.OpenInterest, BackadjustedInstrumentIdentifier = instrument.Id(!isShort)
            };
        }

        private static List<DS_StringType> Names(IEnumerable<string> values)
        {
            return values.Where(v => !string.IsNullOrEmpty(v)).Distinct().Select(v => new DS_StringType(v)).ToList();
        }

        /// <summary>The last max records, or all of them for max 0 or less.</summary>
        private static List<T> Last<T>(IEnumerable<T> items, int max)
        {
            var list = items.ToList();
            return max > 0 ? list.Skip(Math.Max(0, list.Count - max)).ToList() : list;
        }

        private void Use(IEnumerable<Instrument> instruments)
        {
            lock (_used)
                _used.UnionWith(instruments);
        }
        #endregion
    }

    internal class RefusedException : Exception
    {
        public RefusedException(string message) : base(message) { }
    }
}
