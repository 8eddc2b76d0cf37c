/*
 * Connects an Excel add-in to a market-data stream client and turns the client's results into
 * worksheet values. Cell functions either queue a one-shot request under an upper-cased text key,
 * with the calling cell's ExcelReference waiting in _pendingHandles, or register an RtdLayer under
 * a subscription key in _dataSubscribers to receive pushed updates. Each result event rebuilds the
 * same key from the response. It then either takes the waiting cells out and writes a
 * header-plus-rows table through ExcelAsyncUtil.QueueAsMacro, or hands the item to each registered
 * RtdLayer. Queued requests wait until OnConnectComple has led to a successful
 * OnAuthenticateResult, which replays stored subscriptions and unanswered requests. The license,
 * registration and diagnostic windows run modally on thread-pool threads, and _locker guards the
 * four shared dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;
using Forms_Nimble;
using Helpers;
using syraVik.DataStream;
using nimbleStreamClient;

/// <summary>
/// Holds one live Client at a time: Connect replaces it and Disconnect detaches the old one. The
/// request and subscription dictionaries outlive any single client, so whatever was asked for
/// before a reconnection can be sent again once the new client authenticates.
/// </summary>
internal sealed class NimbleClient
{
    #region Variables.

    /// <summary>
    /// Guards _pendingHandles, _pendingActions, _dataSubscribers and _realtimeSubscriptions. The
    /// methods here copy what they need while holding it and call the client, Excel or an RtdLayer
    /// only after leaving it, so a slow callback never runs inside the lock.
    /// </summary>
    private readonly object _locker = new object();

    /// <summary>
    /// Maps a request key to the cells waiting for its one-shot result. After a result is taken the
    /// key stays with an empty list, and that empty list is what tells InsertPending that the next
    /// call must send the request again.
    /// </summary>
    private readonly Dictionary<string, List<ExcelReference>> _pendingHandles =
        new Dictionary<string, List<ExcelReference>>();

    /// <summary>
    /// Maps a request key to the delegate that sends it. The entry stays until a result for that
    /// key arrives, so OnAuthenticateResult can resend every request still unanswered after a
    /// connection or reconnection.
    /// </summary>
    private readonly Dictionary<string, Action> _pendingActions = new Dictionary<string, Action>();

    /// <summary>
    /// Maps a subscription key to the RtdLayer handlers that receive pushed updates. Keys start
    /// with SUBSCRIBEREALTIME, SUBSCRIBEREALTIMEGREEKS, SUBSCRIBESNAPSHOT, GETLASTEXCHANGESMESSAGE
    /// or GETLASTMARKETMESSAGE, followed by the upper-cased arguments.
    /// </summary>
    private readonly Dictionary<string, List<RtdLayer>> _dataSubscribers = new Dictionary<string, List<RtdLayer>>();

    /// <summary>
    /// Maps a subscription key to the exchange and the identifier or token, in their original
    /// casing, needed to subscribe again. Only the three Subscribe methods add entries, so exchange
    /// and market message requests are not replayed after a reconnection.
    /// </summary>
    private readonly Dictionary<string, KeyValuePair<string, string>>
        _realtimeSubscriptions = new Dictionary<string, KeyValuePair<string, string>>();

    /// <summary>
    /// Null until the first Connect job has run; each later Connect job swaps in a new instance
    /// after detaching this one.
    /// </summary>
    private Client _client;

    /// <summary>
    /// True only between a successful OnAuthenticateResult and the next Disconnect or failed
    /// connection; InsertPending sends a request at once only while it is true.
    /// </summary>
    private bool _authenticated;
    /// <summary>
    /// Set once application access has been granted; OnConnectComple reads it to choose between
    /// asking for access and authenticating with the API key.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Read once when the instance is created; OnApplicationAccessResult fills in the user fields
    /// and the API key that OnConnectComple later authenticates with.
    /// </summary>
    private readonly LicenseInfo _license = LicenseInfo.GetInfo();

    /// <summary>
    /// Non-null only while the license transfer dialog is open, so deactivation answers reach that
    /// dialog and are dropped at any other time.
    /// </summary>
    private ILicenseTransfer _licTransfer;

    /// <summary>
    /// The last diagnostic window opened; ShowDiagnosticMessage reuses it while it is still open
    /// instead of opening another.
    /// </summary>
    private IDiagnosticMessage _diagnosticDialog;

    /// <summary>
    /// The last registration request, kept so an answer saying the request is still in progress can
    /// resend it without asking the user again; any other answer clears it.
    /// </summary>
    private Action _registerAction;

    /// <summary>
    /// Set by the first Connect job and never cleared here, which is what stops later Connect calls
    /// from opening a second subscriptions window.
    /// </summary>
    private Subscriptions _subscriptionsForm;

    #endregion

    /// <summary>
    /// Starts two pool jobs. One shows the modal subscriptions window once per instance, because
    /// the field check skips it afterwards. The other swaps in a fresh client. Since the jobs run
    /// in parallel, _subscriptionsForm may still be null for a short time after Connect returns,
    /// and a subscription made then is not listed in the window.
    /// </summary>
    public void Connect()
    {
        ThreadPool.QueueUserWorkItem((state) =>
        {
            if ( _subscriptionsForm != null )
            {
                return;
            }

            // The window gets UnsubscribeInternal as its callback, so removals made there drop the
            // matching keys from both subscription dictionaries.
            _subscriptionsForm = new Subscriptions(UnsubscribeInternal);
            // ShowDialog blocks this pool thread until the window closes, giving the window its
            // own message loop away from Excel's thread.
            _subscriptionsForm.ShowDialog();
        });

        ThreadPool.QueueUserWorkItem(_ =>
        {
            // Detaching the old client first stops its late events from reaching this instance and
            // clears _authenticated, so requests made from now on queue until the new client
            // authenticates.
            Disconnect();

            // Every handler attached below has a matching removal in Disconnect; a handler added
            // here and not removed there would stay attached to a client that is no longer used.
            _client = new Client(false);
            _client.BeginConnect += OnBeginConnect;
            _client.ConnectFailed += OnConnectFailed;
            _client.Reconnecting += OnReconnecting;
            _client.ConnectComple += OnConnectComple;

            _client.AuthenticateResult += OnAuthenticateResult;
            _client.RequestErrorResult += OnRequestErrorResult;
            _client.RequestAcceptResult += OnRequestAcceptResult;
            _client.ExchangesResult += OnExchangesResult;
            _client.InstrumentTypesResult += OnInstrumentTypesResult;
            _client.ProductsResult += OnProductsResult;
            _client.ExpiryDatesResult += OnExpiryDatesResult;
            _client.StrikePricesResult += OnStrikePricesResult;
            _client.SnapshotResult += OnSnapshotResult;
            _client.ExchangeSnapshotResult += OnExchangeSnapshotResult;
            _client.HistoryOHLCResult += OnHistoryOHLCResult;
            _client.HistoryTickResult += OnHistoryTickResult;
            _client.InstrumentsResult += OnInstrumentsResult;
            _client.LastExchangeMessagesItemResult += OnLastExchangeMessagesItemResult;
            _client.LastMarketMessagesItemResult += OnLastMarketMessagesItemResult;
            _client.LastExchangeMessagesResult += OnLastExchangeMessagesResult;
            _client.LastMarketMessagesResult += OnLastMarketMessagesResult;
            _client.LastQuoteResult += OnLastQuoteResult;
            _client.LastQuoteArrayResult += OnLastQuoteArrayResult;
            _client.LastQuoteOptionChainResult += OnLastQuoteOptionChainResult;
            _client.RealtimeResult += OnRealtimeResult;
            _client.RealtimeSnapshotResult += OnRealtimeSnapshotResult;
            _client.RealtimeGreeksResult += OnRealtimeGreeksResult;
            _client.LastQuoteOptionGreeksResult += OnLastQuoteOptionGreeksResult;
            _client.LastQuoteArrayOptionGreeksResult += OnLastQuoteArrayOptionGreeksResult;
            _client.LastQuoteOptionGreeksChainResult += OnLastQuoteOptionGreeksChainResult;

            _client.RegisterApplicationResult += OnRegisterApplicationResult;
            _client.ApplicationAccessResult += OnApplicationAccessResult;
            _client.DeactivateApplicationResult += OnDeactivateApplicationResult;
            _client.ServerInfoResult += OnServerInfoResult;

            // Only starts the connection; progress returns through OnBeginConnect, OnConnectFailed
            // and OnConnectComple, and OnConnectComple goes on to the access request or to
            // authentication.
            _client.ConnectAsync(_license.EndPointHost, _license.EndPointPort);
        });
    }

    /// <summary>
    /// Removes every handler before disconnecting, then clears _authenticated. Queued requests,
    /// waiting cells and subscriptions are kept, so they are replayed after the next
    /// authentication. With no client yet, only the flag is cleared.
    /// </summary>
    public void Disconnect()
    {
        if ( _client != null )
        {
            _client.BeginConnect -= OnBeginConnect;
            _client.ConnectFailed -= OnConnectFailed;
            _client.Reconnecting -= OnReconnecting;
            _client.ConnectComple -= OnConnectComple;

            _client.AuthenticateResult -= OnAuthenticateResult;
            _client.RequestErrorResult -= OnRequestErrorResult;
            _client.RequestAcceptResult -= OnRequestAcceptResult;
            _client.ExchangesResult -= OnExchangesResult;
            _client.InstrumentTypesResult -= OnInstrumentTypesResult;
            _client.ProductsResult -= OnProductsResult;
            _client.ExpiryDatesResult -= OnExpiryDatesResult;
            _client.StrikePricesResult -= OnStrikePricesResult;
            _client.SnapshotResult -= OnSnapshotResult;
            _client.ExchangeSnapshotResult -= OnExchangeSnapshotResult;
            _client.HistoryOHLCResult -= OnHistoryOHLCResult;
            _client.HistoryTickResult -= OnHistoryTickResult;
            _client.InstrumentsResult -= OnInstrumentsResult;
            _client.LastExchangeMessagesItemResult -= OnLastExchangeMessagesItemResult;
            _client.LastMarketMessagesItemResult -= OnLastMarketMessagesItemResult;
            _client.LastExchangeMessagesResult -= OnLastExchangeMessagesResult;
            _client.LastMarketMessagesResult -= OnLastMarketMessagesResult;
            _client.LastQuoteResult -= OnLastQuoteResult;
            _client.LastQuoteArrayResult -= OnLastQuoteArrayResult;
            _client.LastQuoteOptionChainResult -= OnLastQuoteOptionChainResult;
            _client.RealtimeResult -= OnRealtimeResult;
            _client.RealtimeSnapshotResult -= OnRealtimeSnapshotResult;
            _client.RealtimeGreeksResult -= OnRealtimeGreeksResult;
            _client.LastQuoteOptionGreeksResult -= OnLastQuoteOptionGreeksResult;
            _client.LastQuoteArrayOptionGreeksResult -= OnLastQuoteArrayOptionGreeksResult;
            _client.LastQuoteOptionGreeksChainResult -= OnLastQuoteOptionGreeksChainResult;

            _client.RegisterApplicationResult -= OnRegisterApplicationResult;
            _client.ApplicationAccessResult -= OnApplicationAccessResult;
            _client.DeactivateApplicationResult -= OnDeactivateApplicationResult;
            _client.ServerInfoResult -= OnServerInfoResult;

            _client.Disconnect();
        }

        _authenticated = false;
    }

    /// <summary>
    /// The one-shot requests share one pattern: build an upper-cased key from the method name and
    /// arguments, wrap the client call in a delegate, and let InsertPending either send it or
    /// attach the cell to a request already in flight. The matching result handler must rebuild
    /// exactly the same key from the response.
    /// </summary>
    public void GetExchanges(ExcelReference asyncHandle)
    {
        // The key has no arguments, so every cell asking for exchanges shares one request and one
        // result.
        var key = "GetExchanges".ToUpper();

        Action reqAction = () => { _client.GetExchanges(); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetInstrumentTypes(string exchange, ExcelReference asyncHandle)
    {
        // Upper-casing makes "abc" and "ABC" one key, e.g. "GETINSTRUMENTTYPES-ABC"; the delegate
        // that gets sent is the one stored by the first call, with that call's casing.
        var key = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", "GetInstrumentTypes", exchange).ToUpper();

        Action reqAction = () => { _client.GetInstrumentTypes(exchange); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetProducts(string exchange, string instrumentType, ExcelReference asyncHandle)
    {
        // OnProductsResult rebuilds this three-part key from the request's exchange and instrument
        // type, in the same order.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetProducts",
            exchange,
            instrumentType).ToUpper();

        Action reqAction = () => { _client.GetProducts(exchange, instrumentType); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetExpiryDates(string exchange, string instrumentType, string product, ExcelReference asyncHandle)
    {
        // Starts with "GetProducts", the same way OnExpiryDatesResult rebuilds it; the extra
        // product part keeps it apart from a GetProducts key for the same exchange and instrument
        // type.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}",
            "GetProducts",
            exchange,
            instrumentType,
            product).ToUpper();

        Action reqAction = () => { _client.GetExpiryDates(exchange, instrumentType, product); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetStrikePrices(
        string exchange,
        string instrumentType,
        string product,
        string expiry,
        string optionType,
        ExcelReference asyncHandle)
    {
        // String.Format renders a null argument as empty, so a null optionType gives a key that
        // ends in "-"; the result handler must see the same empty value for the keys to meet.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}-{5}",
            "GetStrikePrices",
            exchange,
            instrumentType,
            product,
            expiry,
            optionType).ToUpper();

        Action reqAction = () => { _client.GetStrikePrices(exchange, instrumentType, product, expiry, optionType); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetSnapshot(
        string exchange,
        string instrument,
        PeriodicityType periodicity,
        int period,
        ExcelReference asyncHandle)
    {
        // The periodicity is formatted by its enum name, and OnSnapshotResult formats the
        // request's periodicity in the same position of its key.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}",
            "GetSnapshot",
            exchange,
            instrument,
            periodicity,
            period).ToUpper();

        // Only one instrument is sent, which is what lets OnSnapshotResult rebuild this key by
        // joining the request's instruments with spaces.
        Action reqAction = () => { _client.GetSnapshot(exchange, new List<string> { instrument }, periodicity, period); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetExchangeSnapshots(
        string exchange,
        string periodicity,
        int period,
        string instrumentType,
        ExcelReference asyncHandle)
    {
        // The part order is exchange, periodicity, period, instrument type;
        // OnExchangeSnapshotResult builds its key from the request in this same order.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}",
            "GetExchangeSnapshots",
            exchange,
            periodicity,
            period,
            instrumentType).ToUpper();

        Action reqAction = () => { _client.GetExchangeSnapshots(exchange, periodicity, period, instrumentType); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetInstruments(string exchange, ExcelReference asyncHandle)
    {
        // OnInstrumentsResult rebuilds this key from the request's exchange.
        var key = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", "GetInstruments", exchange).ToUpper();

        Action reqAction = () => { _client.GetInstruments(exchange); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetLastQuote(string exchange, string instrumentIdentifier, ExcelReference asyncHandle)
    {
        // OnLastQuoteResult matches this key and, after filling the cells, also hands the quote to
        // realtime subscribers of the same instrument.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuote",
            exchange,
            instrumentIdentifier).ToUpper();

        Action reqAction = () => { _client.GetLastQuote(exchange, instrumentIdentifier); };
        InsertPending(key, asyncHandle, reqAction);
    }
    
    public void GetLastQuoteArray(string exchange, List<string> instrumentIdentifiers, ExcelReference asyncHandle)
    {
        // Identifiers are joined with spaces in the order given, so ["A", "B"] on exchange "x"
        // gives "GETLASTQUOTEARRAY-X-A B". OnLastQuoteArrayResult rebuilds the key from the result
        // items, so the cells are found only if the result lists the same identifiers in the same
        // order. A null or empty list leaves the last part empty.
        var identifiersKey = string.Empty;
        if ( instrumentIdentifiers is not null && instrumentIdentifiers.Count > 0 )
        {
            identifiersKey = string.Join(" ", instrumentIdentifiers);
        }

        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuoteArray",
            exchange,
            identifiersKey).ToUpper();
        
        Action reqAction = delegate
        {
            // ToList copies the list when the delegate runs, not when it is queued, and a null
            // list is passed on as null.
            _client.GetLastQuoteArray(exchange, instrumentIdentifiers?.ToList());
        };
        
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetLastQuoteOptionChain(                
        string exchange, 
        string product, 
        string expiry,
        string optionType,
        string strikePrice,
        ExcelReference asyncHandle)
    {
        // The key is the RefState of a request object built from the upper-cased arguments;
        // OnLastQuoteOptionChainResult looks up the RefState carried in the result's Request, so
        // the cells are found only when the two agree.
        var refState = new DS_LastQuoteOptionChainRequest()
        {
            Exchange = exchange?.ToUpper(), 
            Product = product?.ToUpper(), 
            Expiry = expiry?.ToUpper(), 
            OptionType = optionType?.ToUpper(), 
            StrikePrice = strikePrice?.ToUpper()
        }.RefState;

        Action reqAction = delegate
        {
            // The server receives the arguments in the casing the caller gave, even though the key
            // was built from upper-cased copies.
            _client.GetLastQuoteOptionChain(exchange, product, expiry, optionType, strikePrice);
        };

        InsertPending(refState, asyncHandle, reqAction);
    }

    public void GetLastQuoteOptionGreeks(string exchange, string token, ExcelReference asyncHandle)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuoteOptionGreeks",
            exchange,
            token).ToUpper();

        Action reqAction = () => { _client.GetLastQuoteOptionGreeks(exchange, token); };
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetLastQuoteArrayOptionGreeks(string exchange, List<string> tokens, ExcelReference asyncHandle)
    {
        // Tokens are joined with spaces in the order given; OnLastQuoteArrayOptionGreeksResult
        // rebuilds the key from the tokens in the result, so order and count must match for the
        // cells to be found.
        var tokensKey = string.Empty;
        if ( tokens is not null && tokens.Count > 0 )
        {
            tokensKey = string.Join(" ", tokens);
        }
        
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuoteArrayOptionGreeks",
            exchange,
            tokensKey).ToUpper();

        Action reqAction = delegate
        {
            _client.GetLastQuoteArrayOptionGreeks(exchange, tokens?.ToList());
        };
        
        InsertPending(key, asyncHandle, reqAction);
    }

    public void GetLastQuoteOptionGreeksChain(
        string exchange, 
        string product, 
        string expiry,
        string optionType,
        string strikePrice, ExcelReference asyncHandle)
    {
        // Keyed by RefState like the quote chain, but OnLastQuoteOptionGreeksChainResult reads
        // RefState from the result itself rather than from a nested Request.
        var refState = new DS_OptionGreeksChainWithQuoteRequest
        {
            Exchange = exchange?.ToUpper(), 
            Product = product?.ToUpper(), 
            Expiry = expiry?.ToUpper(), 
            OptionType = optionType?.ToUpper(), 
            StrikePrice = strikePrice?.ToUpper()
        }.RefState;

        Action reqAction = delegate
        {
            _client.GetLastQuoteOptionGreeksChain(exchange, product, expiry, optionType, strikePrice);
        };

        InsertPending(refState, asyncHandle, reqAction);
    }
    
    /// <summary>
    /// An unrecognised periodicity leaves historyType at the enum's default value. The key uses the
    /// parsed value, so both results key the same way the history events rebuild it from the
    /// request.
    /// </summary>
    public void GetHistory(
        string exchange,
        string instrumentIdentifier,
        string periodicity,
        int period,
        int max,
        bool isShortIdentifier,
        ExcelReference asyncHandle)
    {
        HistoryType historyType;
        // Matching ignores case, so the periodicity text may be typed in any casing.
        Enum.TryParse(periodicity, true, out historyType);

        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}-{5}",
            "GetHistory",
            exchange,
            instrumentIdentifier,
            historyType,
            period,
            max).ToUpper();

        Action reqAction = () =>
        {
            _client.GetHistory(exchange, instrumentIdentifier, historyType, period, max, null, null, null, isShortIdentifier);
        };
        InsertPending(key, asyncHandle, reqAction);
    }

    /// <summary>
    /// Returns the text the cell shows until data arrives: "ERR" when the exchange or identifier is
    /// null or empty, with nothing registered or sent, otherwise "waiting...". A handler is added
    /// once per key, but every valid call still sends the quote request and the subscription.
    /// </summary>
    public string SubscribeRealtime(string exchange, string instrumentIdentifier, RtdLayer rtdHandler)
    {
        var value = "waiting...";
        if ( string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(instrumentIdentifier) )
        {
            value = "ERR";
        }
        else
        {
            var key = string.Format(
                CultureInfo.InvariantCulture,
                "{0}-{1}-{2}",
                "SubscribeRealtime",
                exchange,
                instrumentIdentifier).ToUpper();

            lock ( _locker )
            {
                if ( !_dataSubscribers.ContainsKey(key) )
                {
                    _dataSubscribers.Add(key, new List<RtdLayer>());
                }

                // FirstOrDefault returns null when the handler is not yet in the list, so a
                // repeated call with the same handler adds nothing.
                if ( _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler) == null )
                {
                    _dataSubscribers[key].Add(rtdHandler);
                }

                // The first call's casing is what gets stored, and OnAuthenticateResult
                // resubscribes with exactly those strings.
                if ( !_realtimeSubscriptions.ContainsKey(key) )
                {
                    _realtimeSubscriptions.Add(key, new KeyValuePair<string, string>(exchange, instrumentIdentifier));
                }
            }

            // Asks for a last quote with no cell attached so subscribers get a value at once:
            // OnLastQuoteResult passes it through UpdateFakeRealtime to OnRealtimeResult. Without
            // a handle the key's handle list stays empty, so each call sends this request again.
            GetLastQuote(exchange, instrumentIdentifier, null);
            // Sent directly rather than through InsertPending; after a reconnection
            // OnAuthenticateResult sends it again from _realtimeSubscriptions.
            _client.SubscribeRealtime(exchange, instrumentIdentifier);
            // The window may not exist yet, in which case this entry is simply not listed there.
            _subscriptionsForm?.AddRealtimeSubscription(exchange, instrumentIdentifier);
        }

        return value;
    }

    /// <summary>
    /// Same flow as SubscribeRealtime for a greeks token: the immediate value comes from
    /// OnLastQuoteOptionGreeksResult, which forwards it through OnRealtimeGreeksResult to the
    /// handlers registered here.
    /// </summary>
    public string SubscribeRealtimeGreeks(string exchange, string token, RtdLayer rtdHandler)
    {
        var value = "waiting...";
        if ( string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(token) )
        {
            value = "ERR";
        }
        else
        {
            var key = string.Format(
                CultureInfo.InvariantCulture,
                "{0}-{1}-{2}",
                "SubscribeRealtimeGreeks",
                exchange,
                token).ToUpper();

            lock ( _locker )
            {
                if ( !_dataSubscribers.ContainsKey(key) )
                {
                    _dataSubscribers.Add(key, new List<RtdLayer>());
                }

                if ( _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler) == null )
                {
                    _dataSubscribers[key].Add(rtdHandler);
                }

                if ( !_realtimeSubscriptions.ContainsKey(key) )
                {
                    _realtimeSubscriptions.Add(key, new KeyValuePair<string, string>(exchange, token));
                }
            }

            GetLastQuoteOptionGreeks(exchange, token, null);
            _client.SubscribeRealtimeGreeks(exchange, token);
            _subscriptionsForm?.AddRealtimeGreeksSubscription(exchange, token);
        }
        
        return value;
    }

    /// <summary>
    /// periodicityString must not be null, because it is upper-cased before any check.
    /// Enum.TryParse is case-sensitive here, so the upper-casing is what lets "minute" match
    /// PeriodicityType.MINUTE. intervalString must parse as an int or the call returns "ERR".
    /// </summary>
    public string SubscribeSnapshot(
        string exchange,
        string instrumentIdentifier,
        string periodicityString,
        string intervalString,
        RtdLayer rtdHandler)
    {
        periodicityString = periodicityString.ToUpper();
        var value = "waiting...";

        PeriodicityType periodicity;
        int interval;

        if ( string.IsNullOrEmpty(exchange)
             || string.IsNullOrEmpty(instrumentIdentifier)
             || !Enum.TryParse(periodicityString, out periodicity)
             || !int.TryParse(intervalString, out interval) )
        {
            value = "ERR";
        }
        else
        {
            // The key keeps the interval as typed, e.g. "SUBSCRIBESNAPSHOT-X-ABC-MINUTE-5";
            // OnAuthenticateResult later splits the last two parts back into a periodicity and an
            // int when resubscribing.
            var key = string.Format(
                CultureInfo.InvariantCulture,
                "{0}-{1}-{2}-{3}-{4}",
                "SubscribeSnapshot",
                exchange,
                instrumentIdentifier,
                periodicityString,
                intervalString).ToUpper();

            lock ( _locker )
            {
                if ( !_dataSubscribers.ContainsKey(key) )
                {
                    _dataSubscribers.Add(key, new List<RtdLayer>());
                }

                if ( _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler) == null )
                {
                    _dataSubscribers[key].Add(rtdHandler);
                }

                if ( !_realtimeSubscriptions.ContainsKey(key) )
                {
                    _realtimeSubscriptions.Add(key, new KeyValuePair<string, string>(exchange, instrumentIdentifier));
                }
            }

            // As in SubscribeRealtime, a snapshot with no cell attached gives subscribers a first
            // value: OnSnapshotResult turns its first data point into a realtime snapshot.
            GetSnapshot(exchange, instrumentIdentifier, periodicity, interval, null);
            _client.SubscribeSnapshot(exchange, instrumentIdentifier, periodicity, interval);
            _subscriptionsForm?.AddSnapshotSubscription(exchange, instrumentIdentifier, periodicity, interval);
        }

        return value;
    }
    
    /// <summary>
    /// Removes the handler from every key's list. Keys and any lists left empty stay in place,
    /// _realtimeSubscriptions is untouched and nothing is sent to the server.
    /// </summary>
    public void UnsubscribeRtd(RtdLayer rtdHandler)
    {
        lock ( _locker )
        {
            // Only the lists change inside this loop, never the dictionary itself; adding or
            // removing a key while enumerating Keys would make the enumeration throw.
            foreach ( var key in _dataSubscribers.Keys )
            {
                var rtd = _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler);
                if ( rtd != null )
                {
                    _dataSubscribers[key].Remove(rtd);
                }
            }
        }
    }

    /// <summary>
    /// Removes one handler. Only when the key's list becomes empty does it drop the resubscription
    /// entry and tell the server to stop; a key that was never registered sends nothing.
    /// </summary>
    public void UnsubscribeRealtime(string exchange, string instrumentIdentifier, RtdLayer rtdHandler)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "SubscribeRealtime",
            exchange,
            instrumentIdentifier).ToUpper();

        var unsubs = false;

        lock ( _locker )
        {
            // The emptied list stays in _dataSubscribers, so a push that still arrives for this
            // key reaches no handler and does not trigger another unsubscribe in OnRealtimeResult.
            if ( _dataSubscribers.ContainsKey(key) )
            {
                var rtd = _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler);
                if ( rtd != null )
                {
                    _dataSubscribers[key].Remove(rtd);
                }

                // No subscribers waiting for this instrument, so remove it.
                if ( _dataSubscribers[key].Count == 0 )
                {
                    unsubs = true;
                    if ( _realtimeSubscriptions.ContainsKey(key) )
                    {
                        _realtimeSubscriptions.Remove(key);
                    }
                }
            }
        }

        // The server and window are called only after the lock has been released.
        if ( unsubs )
        {
            // The trailing true turns the subscribe call into an unsubscribe, the same form
            // OnRealtimeResult uses when nobody listens.
            _client.SubscribeRealtime(exchange, instrumentIdentifier, true);
            _subscriptionsForm?.RemoveRealtimeSubscription(instrumentIdentifier);
        }
    }

    public void UnsubscribeRealtimeSnapshot(
        string exchange,
        string instrumentIdentifier,
        PeriodicityType periodicity,
        int interval,
        RtdLayer rtdHandler)
    {
        // Built from the enum and the int, so the periodicity formats by name and the interval as
        // a plain number, matching how OnRealtimeSnapshotResult formats its key.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}",
            "SubscribeSnapshot",
            exchange,
            instrumentIdentifier,
            periodicity,
            interval).ToUpper();

        var unsubs = false;

        lock ( _locker )
        {
            if ( _dataSubscribers.ContainsKey(key) )
            {
                var rtd = _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler);
                if ( rtd != null )
                {
                    _dataSubscribers[key].Remove(rtd);
                }

                // No subscribers waiting for this instrument, so remove it.
                if ( _dataSubscribers[key].Count == 0 )
                {
                    unsubs = true;
                    if ( _realtimeSubscriptions.ContainsKey(key) )
                    {
                        _realtimeSubscriptions.Remove(key);
                    }
                }
            }
        }

        if ( unsubs )
        {
            _client.SubscribeSnapshot(exchange, instrumentIdentifier, periodicity, interval, true);
        }
    }
    
    /// <summary>
    /// Same steps as UnsubscribeRealtime, using the greeks key and the token in place of an
    /// instrument identifier.
    /// </summary>
    public void UnsubscribeRealtimeGreeks(string exchange, string token, RtdLayer rtdHandler)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "SubscribeRealtimeGreeks",
            exchange,
            token).ToUpper();

        var unsubs = false;

        lock ( _locker )
        {
            if ( _dataSubscribers.ContainsKey(key) )
            {
                var rtd = _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler);
                if ( rtd != null )
                {
                    _dataSubscribers[key].Remove(rtd);
                }

                // No subscribers waiting for this instrument, so remove it.
                if ( _dataSubscribers[key].Count == 0 )
                {
                    unsubs = true;
                    if ( _realtimeSubscriptions.ContainsKey(key) )
                    {
                        _realtimeSubscriptions.Remove(key);
                    }
                }
            }
        }

        if ( unsubs )
        {
            _client.SubscribeRealtimeGreeks(exchange, token, true);
            _subscriptionsForm?.RemoveRealtimeGreeksSubscription(token);
        }
    }
    
    /// <summary>
    /// Registers the handler and asks the server for the latest exchange message on every valid
    /// call; replies reach the handlers through ShareExchangeMessage. Returns "ERR" for a null or
    /// empty exchange.
    /// </summary>
    public string GetLastExchangesMessage(string exchange, RtdLayer rtdHandler)
    {
        var value = "waiting...";

        if ( string.IsNullOrEmpty(exchange) )
        {
            value = "ERR";
        }
        else
        {
            var key = string.Format(
                CultureInfo.InvariantCulture,
                "{0}-{1}",
                "GetLastExchangesMessage",
                exchange).ToUpper();

            lock ( _locker )
            {
                if ( !_dataSubscribers.ContainsKey(key) )
                {
                    _dataSubscribers.Add(key, new List<RtdLayer>());
                }

                if ( _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler) == null )
                {
                    _dataSubscribers[key].Add(rtdHandler);
                }
            }

            _client.GetLastExchangesMessage(exchange);
        }

        return value;
    }

    /// <summary>
    /// Same as GetLastExchangesMessage, for market messages; replies reach the handlers through
    /// ShareMarketMessage.
    /// </summary>
    public string GetLastMarketMessage(string exchange, RtdLayer rtdHandler)
    {
        var value = "waiting...";

        if ( string.IsNullOrEmpty(exchange) )
        {
            value = "ERR";
        }
        else
        {
            var key = string.Format(
                CultureInfo.InvariantCulture,
                "{0}-{1}",
                "GetLastMarketMessage",
                exchange).ToUpper();

            lock ( _locker )
            {
                if ( !_dataSubscribers.ContainsKey(key) )
                {
                    _dataSubscribers.Add(key, new List<RtdLayer>());
                }

                if ( _dataSubscribers[key].FirstOrDefault(x => x == rtdHandler) == null )
                {
                    _dataSubscribers[key].Add(rtdHandler);
                }
            }

            _client.GetLastMarketMessage(exchange);
        }

        return value;
    }

    /// <summary>
    /// Returns "OK" at once and shows the About window on a pool thread so the calling cell does
    /// not wait; closing it with Abort opens the license transfer dialog with the stored email.
    /// </summary>
    public string GetAbout()
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            using ( var frmAbout = UiHelper.GetAboutForm(_license) )
            {
                if ( frmAbout.ShowDialog() == DialogResult.Abort )
                {
                    LicenseTransfer(_license.UserEmail);
                }
            }
        });

        return "OK";
    }

    public void GetServerInfo(ExcelReference asyncHandle)
    {
        // A fixed key, so all cells asking for server information share one request, matched by
        // OnServerInfoResult.
        var key = string.Format(CultureInfo.InvariantCulture, "{0}", "GetServerInfo").ToUpper();

        Action reqAction = () => { _client.GetServerInfo(); };
        InsertPending(key, asyncHandle, reqAction);
    }

    /// <summary>
    /// Replaces the text of the diagnostic window while it is open; when none exists or it is being
    /// disposed, a new one is opened on a pool thread.
    /// </summary>
    internal void ShowDiagnosticMessage(string value)
    {
        if ( _diagnosticDialog == null || _diagnosticDialog.IsDisposed || _diagnosticDialog.Disposing )
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Shown through a local: a second call may replace the field before this one shows.
                // Disposed once closed, so the next message opens a new window.
                using ( var dialog = UiHelper.GetDiagnosticMessageForm(value) )
                {
                    _diagnosticDialog = dialog;
                    dialog.ShowDialog();
                }
            });
        }
        else
        {
            _diagnosticDialog.SetMessage(value);
        }
    }

    /// <summary>
    /// Takes every cell waiting on the key and clears the list, returning null when none wait,
    /// which includes a request sent with no cell. The stored action is removed in both cases, so
    /// the request is no longer replayed after authentication.
    /// </summary>
    private List<ExcelReference> ExtractPending(string key)
    {
        List<ExcelReference> pending = null;
        lock ( _locker )
        {
            if ( _pendingHandles.ContainsKey(key) && ( _pendingHandles[key].Count > 0 ) )
            {
                // Copied because the list is cleared next and the cells are written after the lock
                // is released.
                pending = new List<ExcelReference>(_pendingHandles[key]);
                _pendingHandles[key].Clear();
            }

            if ( _pendingActions.ContainsKey(key) )
            {
                _pendingActions.Remove(key);
            }
        }

        return pending;
    }

    /// <summary>
    /// Records the cell and the sending delegate, and sends only when no request for the key is in
    /// flight. Example: two cells call GetExchanges before authentication; both join one list and
    /// the action waits. OnAuthenticateResult sends it once and the result fills both cells. Later,
    /// cell A calls again and, with the list empty, sends; cell B calling before that result
    /// arrives only joins.
    /// </summary>
    private void InsertPending(string key, ExcelReference asyncHandle, Action action)
    {
        var doAction = false;
        lock ( _locker )
        {
            if ( !_pendingHandles.ContainsKey(key) )
            {
                _pendingHandles.Add(key, new List<ExcelReference>());
            }

            // A null handle never fills the list, so a call without a cell always counts as the
            // first caller and sends again.
            if ( _pendingHandles[key].Count == 0 )
            {
                doAction = true;
            }

            // Only the first delegate is kept; later calls with the same key differ only in
            // casing, since the key holds every argument.
            if ( !_pendingActions.ContainsKey(key) )
            {
                _pendingActions.Add(key, action);
            }

            if ( asyncHandle != null )
            {
                _pendingHandles[key].Add(asyncHandle);
            }
        }

        // Sent outside the lock. Before authentication nothing is sent here; the delegate stays in
        // _pendingActions until OnAuthenticateResult replays it.
        if ( _authenticated && doAction )
        {
            action();
        }
    }

    /// <summary>
    /// Builds the same key as GetLastMarketMessage from the message's exchange, copies the handler
    /// list under the lock and updates each handler outside it.
    /// </summary>
    private void ShareMarketMessage(DS_LastMarketMessagesResultItem value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}",
            "GetLastMarketMessage",
            value.Exchange).ToUpper();

        List<RtdLayer> subscribers = null;
        lock ( _locker )
        {
            if ( _dataSubscribers.ContainsKey(key) )
            {
                subscribers = new List<RtdLayer>(_dataSubscribers[key]);
            }
        }

        if ( subscribers != null )
        {
            // We have some data...
            foreach ( var subscriber in subscribers )
            {
                subscriber.UpdateMarketMessageResult(value);
            }
        }
    }

    /// <summary>
    /// Each cell update is queued with ExcelAsyncUtil.QueueAsMacro, which runs it later on Excel's
    /// main thread where writing to cells is allowed. A table sent to a single cell is written to a
    /// range that starts there and is sized to the table; any other value, or a multi-cell
    /// reference, is written to the reference as it is.
    /// </summary>
    private void ShareData(IEnumerable<ExcelReference> pending, object value)
    {
        foreach ( var itm in pending )
        {
            ExcelAsyncUtil.QueueAsMacro(() =>
            {
                if ( value is object[,] values && itm.ColumnFirst == itm.ColumnLast && itm.RowFirst == itm.RowLast )
                {
                    // Example: a 2 by 21 table for the cell at row 4, column 2 gives rows 4 to 5
                    // and columns 2 to 22.
                    var rbot = itm.RowFirst + values.GetLength(0) - 1;
                    var cbot = itm.ColumnFirst + values.GetLength(1) - 1;
                    var range = new ExcelReference(itm.RowFirst, rbot, itm.ColumnFirst, cbot);

                    range.SetValue(value);
                }
                else
                {
                    itm.SetValue(value);
                }
            });
        }
    }

    /// <summary>
    /// Lays the strings out in one row, one per column, in the order given; an empty result gives a
    /// 1 by 0 array.
    /// </summary>
    private void ShareStringArrayResult(IEnumerable<ExcelReference> pending, IEnumerable<DS_StringType> result)
    {
        var values = new object[1, result.Count()];
        var i = 0;
        foreach ( var item in result )
        {
            values[0, i] = item.Value;
            i++;
        }

        ShareData(pending, values);
    }

    /// <summary>
    /// Same as ShareMarketMessage, keyed like GetLastExchangesMessage.
    /// </summary>
    private void ShareExchangeMessage(DS_LastExchangeMessagesResultItem value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}",
            "GetLastExchangesMessage",
            value.Exchange).ToUpper();

        List<RtdLayer> subscribers = null;
        lock ( _locker )
        {
            if ( _dataSubscribers.ContainsKey(key) )
            {
                subscribers = new List<RtdLayer>(_dataSubscribers[key]);
            }
        }

        if ( subscribers != null )
        {
            // We have some data...
            foreach ( var subscriber in subscribers )
            {
                subscriber.UpdateExchangesMessageResult(value);
            }
        }
    }

    /// <summary>
    /// Shows the registration form on a pool thread. OK stores a delegate sending the entered name,
    /// email and phone with the license identifiers and runs it once, so
    /// OnRegisterApplicationResult can run it again. Abort opens the license transfer dialog with
    /// no email; any other result does nothing.
    /// </summary>
    private void RegisterApplicaiton()
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            using ( var regForm = UiHelper.GetRegisterForm() )
            {
                var result = regForm.ShowDialog();
                if ( result == DialogResult.OK )
                {
                    // The delegate reads the form's text boxes each time it runs, trimming each
                    // value.
                    _registerAction = () =>
                    {
                        _client.RegisterApplicationEnhanced(
                            regForm.txtName.Text.Trim(),
                            regForm.txtEmail.Text.Trim(),
                            regForm.txtPhoneNumber.Text.Trim(),
                            _license.AppId,
                            _license.HardwareID,
                            _license.BrokerName,
                            _license.AppName);
                    };

                    _registerAction();
                }
                else if ( result == DialogResult.Abort )
                {
                    LicenseTransfer(null);
                }
            }
        });
    }

    /// <summary>
    /// Blocks the calling thread while the transfer dialog is open. The field points to the dialog
    /// only for that time, and the finally block disposes it even when ShowDialog throws.
    /// </summary>
    private void LicenseTransfer(string email = null)
    {
        var frmTransfer = UiHelper.GetLicenseTransferForm(_client, email, _license);

        try
        {
            _licTransfer = frmTransfer;
            _licTransfer.ShowDialog();
            _licTransfer = null;
        }
        finally
        {
            frmTransfer?.Dispose();
        }
    }

    /// <summary>
    /// Excel's status bar may only be set from its main thread, so the write is queued as a macro.
    /// Any exception from setting it is dropped, so a status update never fails the event that
    /// asked for it.
    /// </summary>
    private void UpdateStatusBar(string msg)
    {
        ExcelAsyncUtil.QueueAsMacro(() =>
        {
            dynamic excelApp = ExcelDnaUtil.Application;
            try
            {
                excelApp.StatusBar = "NimbleExcel: " + msg;
            }
            catch ( Exception )
            {
                // Ignore.
            }
        });
    }

    #region Client Events.

    /// <summary>
    /// Writes a 2 by 1 table, the label above the server id, to every cell waiting on the fixed
    /// GetServerInfo key.
    /// </summary>
    private void OnServerInfoResult(object sender, DS_ServerInfoResult value)
    {
        var key = string.Format(CultureInfo.InvariantCulture, "{0}", "GetServerInfo").ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            var values = new object[2, 1];
            values[0, 0] = "ServerID";
            values[1, 0] = value.ServerID;

            ShareData(pending, values);
        }
    }

    /// <summary>
    /// The answer goes only to a transfer dialog that is open right now.
    /// </summary>
    private void OnDeactivateApplicationResult(object sender, DS_DeactivateApplicationResult value)
    {
        _licTransfer?.ProcessAnswer(value.Message);
    }

    /// <summary>
    /// Chooses the next step of the license flow by the error text and the two flags. Full access
    /// stores the license details and reconnects; an in-progress answer asks again; a missing or
    /// inactive license opens registration; expiry and every other error show a message box.
    /// </summary>
    private void OnApplicationAccessResult(object sender, DS_ApplicationAccessResult value)
    {
        if ( string.IsNullOrWhiteSpace(value.ErrorMessage) && value.Activated && value.Enabled )
        {
            _license.UserName = value.UserName;
            _license.UserEmail = value.UserEmail;
            _license.Phone = value.PhoneNumber;
            _license.Enabled = value.Enabled;
            _license.Activated = value.Activated;
            _license.Premium = value.Premium;
            _license.LicenseExpiration = value.LicenseExpiration;
            _license.ApiKey = value.StreamAPIKey;
            _initialized = true;
            // Connect replaces the current client; because _initialized is now true, the new
            // connection's OnConnectComple authenticates with the API key instead of asking for
            // access again.
            Connect();
        }
        else if ( value.ErrorMessage == "Try request data in next moment. Request in progress." )
        {
            // Asks again at once through GetApplicationAccess, which takes no hardware id, unlike
            // the enhanced call OnConnectComple makes.
            _client.GetApplicationAccess(_license.AppId, _license.BrokerName, _license.AppName);
        }
        else if ( value.ErrorMessage == "License wasn't found."
                  || ( string.IsNullOrWhiteSpace(value.ErrorMessage) && !value.Activated && !value.Enabled ) )
        {
            RegisterApplicaiton();
        }
        else if ( value.ErrorMessage == "License was expired. Please contact administrator." )
        {
            // The message shows the hidden form of the app id from LicenseInfo.GetHiddenAppId
            // together with the email the server returned.
            var hiddenKey = LicenseInfo.GetHiddenAppId(_license.AppId);
            MessageBox.Show(
                value.ErrorMessage + "\r\nLicenceID: " + hiddenKey + ",\r\nEmail: " + value.UserEmail,
                "License Info",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }
        else
        {
            // Reached by any other answer, including one with no error text where exactly one of
            // Activated and Enabled is set, in which case the box shows empty text.
            MessageBox.Show(
                value.ErrorMessage,
                "License Info",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }
    }

    /// <summary>
    /// Delivers a push to each handler registered under its key, on a copy of the list. When the
    /// key is absent it drops the resubscription entry and tells the server to stop. This is also
    /// reached through UpdateFakeRealtime for every last quote, so a last quote for an instrument
    /// with no realtime key sends a realtime unsubscribe for it.
    /// </summary>
    private void OnRealtimeResult(object sender, DS_RealtimeResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "SubscribeRealtime",
            value.Exchange,
            value.InstrumentIdentifier).ToUpper();

        List<RtdLayer> subscribers = null;
        lock ( _locker )
        {
            // A key that is present with an empty list counts as listened to: nothing is delivered
            // and no unsubscribe is sent.
            if ( _dataSubscribers.ContainsKey(key) )
            {
                subscribers = new List<RtdLayer>(_dataSubscribers[key]);
            }
            else if ( _realtimeSubscriptions.ContainsKey(key) )
            {
                _realtimeSubscriptions.Remove(key);
            }
        }

        if ( subscribers != null )
        {
            // We have some data...
            foreach ( var subscriber in subscribers )
            {
                subscriber.UpdateRealtimeResult(value);
            }
        }
        else
        {
            // Unsubscribe from API since no one is actually listening to this result...
            _client.SubscribeRealtime(value.Exchange, value.InstrumentIdentifier, true);
        }
    }

    /// <summary>
    /// Same handling as OnRealtimeResult for snapshot pushes, keyed by periodicity and period; the
    /// key is passed along with each update to the handlers.
    /// </summary>
    private void OnRealtimeSnapshotResult(object sender, DS_RealtimeSnapshotResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}",
            "SubscribeSnapshot",
            value.Exchange,
            value.InstrumentIdentifier,
            value.Periodicity,
            value.Period).ToUpper();

        List<RtdLayer> subscribers = null;
        lock ( _locker )
        {
            if ( _dataSubscribers.ContainsKey(key) )
            {
                subscribers = new List<RtdLayer>(_dataSubscribers[key]);
            }
            else if ( _realtimeSubscriptions.ContainsKey(key) )
            {
                _realtimeSubscriptions.Remove(key);
            }
        }

        if ( subscribers != null )
        {
            // We have some data...
            foreach ( var subscriber in subscribers )
            {
                subscriber.UpdateRealtimeSnapshotResult(value, key);
            }
        }
        else
        {
            // Unsubscribe from API since no one is actually listening to this result...
            _client.SubscribeSnapshot(
                value.Exchange,
                value.InstrumentIdentifier,
                value.Periodicity,
                value.Period,
                true);
        }
    }

    /// <summary>
    /// Same handling as OnRealtimeResult for greeks pushes, keyed by exchange and token; it also
    /// receives the converted results from OnLastQuoteOptionGreeksResult.
    /// </summary>
    private void OnRealtimeGreeksResult(object sender, DS_RealtimeGreeksResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "SubscribeRealtimeGreeks",
            value.Exchange,
            value.Token).ToUpper();
    
        List<RtdLayer> subscribers = null;
        lock ( _locker )
        {
            if ( _dataSubscribers.ContainsKey(key) )
            {
                subscribers = new List<RtdLayer>(_dataSubscribers[key]);
            }
            else if ( _realtimeSubscriptions.ContainsKey(key) )
            {
                _realtimeSubscriptions.Remove(key);
            }
        }
    
        if ( subscribers != null )
        {
            // We have some data...
            foreach ( var subscriber in subscribers )
            {
                subscriber.UpdateRealtimeGreeksResult(value);
            }
        }
        else
        {
            // Unsubscribe from API since no one is actually listening to this result...
            _client.SubscribeRealtimeGreeks(value.Exchange, value.Token, true);
        }
    }

    /// <summary>
    /// While the server says the request is still in progress, the stored registration is resent,
    /// or the form is shown again if none is stored. Any other answer clears the stored request and
    /// shows the server's message.
    /// </summary>
    private void OnRegisterApplicationResult(object sender, DS_RegisterApplicationResult value)
    {
        if ( value.Message == "Try request data in next moment. Request in progress." )
        {
            if ( _registerAction != null )
            {
                _registerAction();
            }
            else
            {
                RegisterApplicaiton();
            }
        }
        else
        {
            _registerAction = null;
            MessageBox.Show(
                value.Message,
                "Nimble-Excel",
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }
    }
    
    /// <summary>
    /// Copies a last quote into a realtime result so it reaches realtime handlers the same way a
    /// push does, whether or not any are registered.
    /// </summary>
    private void UpdateFakeRealtime(object sender, DS_LastQuoteResult value)
    { 
        var fakeRealtime = new DS_RealtimeResult
        {
            AverageTradedPrice = value.AverageTradedPrice,
            BuyPrice = value.BuyPrice,
            BuyQty = value.BuyQty,
            Close = value.Close,
            Exchange = value.Exchange,
            High = value.High,
            InstrumentIdentifier = value.InstrumentIdentifier,
            LastTradePrice = value.LastTradePrice,
            LastTradeQty = value.LastTradeQty,
            LastTradeTime = value.LastTradeTime,
            Low = value.Low,
            Open = value.Open,
            OpenInterest = value.OpenInterest,
            PreOpen = value.PreOpen,
            QuotationLot = value.QuotationLot,
            SellPrice = value.SellPrice,
            SellQty = value.SellQty,
            ServerTime = value.ServerTime,
            TotalQtyTraded = value.TotalQtyTraded,
            Value = value.Value,
            PriceChange = value.PriceChange,
            PriceChangePercentage = value.PriceChangePercentage,
            OpenInterestChange = value.OpenInterestChange
        };
        
        OnRealtimeResult(sender, fakeRealtime);
    }

    /// <summary>
    /// Fills waiting cells with a header row and one value row, then always forwards the quote to
    /// the realtime path.
    /// </summary>
    private void OnLastQuoteResult(object sender, DS_LastQuoteResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuote",
            value.Exchange,
            value.InstrumentIdentifier).ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            // Columns follow the same order as ProcessLastQuoteArrayResult, so single and array
            // quote tables have the same layout.
            var values = new object[2, 21];
            values[0, 0] = "Exchange";
            values[0, 1] = "Instrument Identifier";
            values[0, 2] = "Last Trade Time";
            values[0, 3] = "Last Trade Price";
            values[0, 4] = "Last Trade Qty";
            values[0, 5] = "Average TradedPrice";
            values[0, 6] = "Buy Price";
            values[0, 7] = "Buy Qty";
            values[0, 8] = "Sell Price";
            values[0, 9] = "Sell Qty";
            values[0, 10] = "Open";
            values[0, 11] = "High";
            values[0, 12] = "Low";
            values[0, 13] = "Close";
            values[0, 14] = "Open Interest";
            values[0, 15] = "Quotation Lot";
            values[0, 16] = "Total Qty Traded";
            values[0, 17] = "Value";
            values[0, 18] = "Price Change";
            values[0, 19] = "Price Change Percentage";
            values[0, 20] = "Open Interest Change";
            values[1, 0] = value.Exchange;
            values[1, 1] = value.InstrumentIdentifier;
            values[1, 2] = value.LastTradeTime;
            values[1, 3] = value.LastTradePrice;
            values[1, 4] = value.LastTradeQty;
            values[1, 5] = value.AverageTradedPrice;
            values[1, 6] = value.BuyPrice;
            values[1, 7] = value.BuyQty;
            values[1, 8] = value.SellPrice;
            values[1, 9] = value.SellQty;
            values[1, 10] = value.Open;
            values[1, 11] = value.High;
            values[1, 12] = value.Low;
            values[1, 13] = value.Close;
            values[1, 14] = value.OpenInterest;
            values[1, 15] = value.QuotationLot;
            values[1, 16] = value.TotalQtyTraded;
            values[1, 17] = value.Value;
            values[1, 18] = value.PriceChange;
            values[1, 19] = value.PriceChangePercentage;
            values[1, 20] = value.OpenInterestChange;

            ShareData(pending, values);
        }

        UpdateFakeRealtime(sender, value);
    }

    /// <summary>
    /// An empty or null result returns before any key is built, so cells waiting on it stay
    /// registered and its action stays queued. The exchange part of the key comes from the first
    /// item.
    /// </summary>
    private void OnLastQuoteArrayResult(object sender, DS_LastQuoteArrayResult value)
    {
        if ( value.Result == null || !value.Result.Any() )
        {
            return;
        }
        
        var identifiersKey = string.Join(
            " ",
            value.Result.Select(x => x.InstrumentIdentifier));
        
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuoteArray",
            value.Result.First().Exchange,
            identifiersKey).ToUpper();
        
        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }
        
        ProcessLastQuoteArrayResult(pending, value.Result);
    }
    
    /// <summary>
    /// Found through the RefState of the result's Request; an empty result leaves the waiting cells
    /// and the queued action in place.
    /// </summary>
    private void OnLastQuoteOptionChainResult(object sender, DS_LastQuoteOptionChainResult value)
    {
        if ( value.Result == null || !value.Result.Any() )
        {
            return;
        }
            
        var refState = value.Request.RefState;
        var pending = ExtractPending(refState);
        if ( pending == null )
        {
            return;
        }
        
        ProcessLastQuoteArrayResult(pending, value.Result);
    }

    /// <summary>
    /// Writes a header row and then one row per quote in result order; for example, three quotes
    /// give a 4 by 21 table.
    /// </summary>
    private void ProcessLastQuoteArrayResult(
        IEnumerable<ExcelReference> pending, 
        IEnumerable<DS_LastQuoteResult> value)
    {
        var points = value.ToList();
        var values = new object[points.Count + 1, 21];
        values[0, 0] = "Exchange";
        values[0, 1] = "Instrument Identifier";
        values[0, 2] = "Last Trade Time";
        values[0, 3] = "Last Trade Price";
        values[0, 4] = "Last Trade Qty";
        values[0, 5] = "Average TradedPrice";
        values[0, 6] = "Buy Price";
        values[0, 7] = "Buy Qty";
        values[0, 8] = "Sell Price";
        values[0, 9] = "Sell Qty";
        values[0, 10] = "Open";
        values[0, 11] = "High";
        values[0, 12] = "Low";
        values[0, 13] = "Close";
        values[0, 14] = "Open Interest";
        values[0, 15] = "Quotation Lot";
        values[0, 16] = "Total Qty Traded";
        values[0, 17] = "Value";
        values[0, 18] = "Price Change";
        values[0, 19] = "Price Change Percentage";
        values[0, 20] = "Open Interest Change";
        var i = 1;
        foreach ( var point in points )
        {
            values[i, 0] = point.Exchange;
            values[i, 1] = point.InstrumentIdentifier;
            values[i, 2] = point.LastTradeTime;
            values[i, 3] = point.LastTradePrice;
            values[i, 4] = point.LastTradeQty;
            values[i, 5] = point.AverageTradedPrice;
            values[i, 6] = point.BuyPrice;
            values[i, 7] = point.BuyQty;
            values[i, 8] = point.SellPrice;
            values[i, 9] = point.SellQty;
            values[i, 10] = point.Open;
            values[i, 11] = point.High;
            values[i, 12] = point.Low;
            values[i, 13] = point.Close;
            values[i, 14] = point.OpenInterest;
            values[i, 15] = point.QuotationLot;
            values[i, 16] = point.TotalQtyTraded;
            values[i, 17] = point.Value;
            values[i, 18] = point.PriceChange;
            values[i, 19] = point.PriceChangePercentage;
            values[i, 20] = point.OpenInterestChange;
            i++;
        }

        ShareData(pending, values);
    }
    
    /// <summary>
    /// Fills waiting cells with a 2 by 19 table, then always forwards the values as a realtime
    /// greeks update, which also serves as the first value for SubscribeRealtimeGreeks.
    /// </summary>
    private void OnLastQuoteOptionGreeksResult(object sender, DS_LastQuoteOptionGreeksResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuoteOptionGreeks",
            value.Exchange,
            value.Token).ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            var values = new object[2, 19];
            values[0, 0] = "Exchange";
            values[0, 1] = "Token";
            values[0, 2] = "Timestamp";
            values[0, 3] = "IV";
            values[0, 4] = "Delta";
            values[0, 5] = "Theta";
            values[0, 6] = "Vega";
            values[0, 7] = "Gamma";
            values[0, 8] = "IVVwap";
            values[0, 9] = "Vanna";
            values[0, 10] = "Charm";
            values[0, 11] = "Speed";
            values[0, 12] = "Zomma";
            values[0, 13] = "Color";
            values[0, 14] = "Volga";
            values[0, 15] = "Veta";
            values[0, 16] = "ThetaGammaRatio";
            values[0, 17] = "ThetaVegaRatio";
            values[0, 18] = "DTR";
            values[1, 0] = value.Exchange;
            values[1, 1] = value.Token;
            values[1, 2] = value.Timestamp;
            values[1, 3] = value.IV;
            values[1, 4] = value.Delta;
            values[1, 5] = value.Theta;
            values[1, 6] = value.Vega;
            values[1, 7] = value.Gamma;
            values[1, 8] = value.IVVwap;
            values[1, 9] = value.Vanna;
            values[1, 10] = value.Charm;
            values[1, 11] = value.Speed;
            values[1, 12] = value.Zomma;
            values[1, 13] = value.Color;
            values[1, 14] = value.Volga;
            values[1, 15] = value.Veta;
            values[1, 16] = value.ThetaGammaRatio;
            values[1, 17] = value.ThetaVegaRatio;
            values[1, 18] = value.DTR;
            ShareData(pending, values);
        }
        
        var fakeRealtime = new DS_RealtimeGreeksResult
        {
            Exchange = value.Exchange,
            Timestamp = value.Timestamp,
            Token = value.Token,
            Charm = value.Charm,
            Color = value.Color,
            DTR = value.DTR,
            Delta = value.Delta,
            Gamma = value.Gamma,
            IV = value.IV,
            IVVwap = value.IVVwap,
            Speed = value.Speed,
            Theta = value.Theta,
            ThetaGammaRatio = value.ThetaGammaRatio,
            ThetaVegaRatio = value.ThetaVegaRatio,
            Vanna = value.Vanna,
            Vega = value.Vega,
            Veta = value.Veta,
            Volga = value.Volga,
            Zomma = value.Zomma
        };
        
        OnRealtimeGreeksResult(sender, fakeRealtime);
    }
    
    /// <summary>
    /// Rebuilds the key from the exchange of the first item and the tokens in result order; an
    /// empty result returns and leaves the waiting cells in place.
    /// </summary>
    private void OnLastQuoteArrayOptionGreeksResult(object sender, DS_LastQuoteArrayOptionGreeksResult value)
    {
        if ( value.Result == null || !value.Result.Any() )
        {
            return;
        }
        
        var tokensKey = string.Join(
            " ",
            value.Result.Select(x => x.Token));
        
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetLastQuoteArrayOptionGreeks",
            value.Result.First().Exchange,
            tokensKey).ToUpper();
        
        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }
        
        ProcessLastQuoteOptionGreeksArrayResult(pending, value.Result);
    }
    
    /// <summary>
    /// Found through the RefState on the result itself; an empty result leaves the waiting cells
    /// and the queued action in place.
    /// </summary>
    private void OnLastQuoteOptionGreeksChainResult(object sender, DS_LastQuoteOptionGreeksChainResult value)
    {
        if ( value.Result == null || !value.Result.Any() )
        {
            return;
        }
        
        var refState = value.RefState;
        var pending = ExtractPending(refState);
        if ( pending == null )
        {
            return;
        }
        
        ProcessLastQuoteOptionGreeksChainWithQuoteResult(pending, value.Result);
    }
    
    /// <summary>
    /// One header row and then one row per item with the same 19 columns as a single greeks result;
    /// for example, five tokens give a 6 by 19 table.
    /// </summary>
    private void ProcessLastQuoteOptionGreeksArrayResult(
        IEnumerable<ExcelReference> pending, 
        IEnumerable<DS_LastQuoteOptionGreeksResult> value)
    {
        var points = value.ToList();
        var values = new object[points.Count + 1, 19];
        values[0, 0] = "Exchange";
        values[0, 1] = "Token";
        values[0, 2] = "Timestamp";
        values[0, 3] = "IV";
        values[0, 4] = "Delta";
        values[0, 5] = "Theta";
        values[0, 6] = "Vega";
        values[0, 7] = "Gamma";
        values[0, 8] = "IVVwap";
        values[0, 9] = "Vanna";
        values[0, 10] = "Charm";
        values[0, 11] = "Speed";
        values[0, 12] = "Zomma";
        values[0, 13] = "Color";
        values[0, 14] = "Volga";
        values[0, 15] = "Veta";
        values[0, 16] = "ThetaGammaRatio";
        values[0, 17] = "ThetaVegaRatio";
        values[0, 18] = "DTR";
        var i = 1;
        foreach ( var point in points )
        {
            values[i, 0] = point.Exchange;
            values[i, 1] = point.Token;
            values[i, 2] = point.Timestamp;
            values[i, 3] = point.IV;
            values[i, 4] = point.Delta;
            values[i, 5] = point.Theta;
            values[i, 6] = point.Vega;
            values[i, 7] = point.Gamma;
            values[i, 8] = point.IVVwap;
            values[i, 9] = point.Vanna;
            values[i, 10] = point.Charm;
            values[i, 11] = point.Speed;
            values[i, 12] = point.Zomma;
            values[i, 13] = point.Color;
            values[i, 14] = point.Volga;
            values[i, 15] = point.Veta;
            values[i, 16] = point.ThetaGammaRatio;
            values[i, 17] = point.ThetaVegaRatio;
            values[i, 18] = point.DTR;
            i++;
        }

        ShareData(pending, values);
    }

    /// <summary>
    /// 37 columns: the first 19 hold identity, time and greeks, and columns 19 to 36 hold the quote
    /// fields in the order used by the last-quote tables.
    /// </summary>
    private void ProcessLastQuoteOptionGreeksChainWithQuoteResult(
        IEnumerable<ExcelReference> pending, 
        IEnumerable<DS_OptionGreeksChainWithQuoteResult> value)
    {
        var points = value.ToList();
        var values = new object[points.Count + 1, 37];
        values[0, 0] = "Exchange";
        values[0, 1] = "InstrumentIdentifier";
        values[0, 2] = "LastTradeTime";
        values[0, 3] = "IV";
        values[0, 4] = "Delta";
        values[0, 5] = "Theta";
        values[0, 6] = "Vega";
        values[0, 7] = "Gamma";
        values[0, 8] = "IVVwap";
        values[0, 9] = "Vanna";
        values[0, 10] = "Charm";
        values[0, 11] = "Speed";
        values[0, 12] = "Zomma";
        values[0, 13] = "Color";
        values[0, 14] = "Volga";
        values[0, 15] = "Veta";
        values[0, 16] = "ThetaGammaRatio";
        values[0, 17] = "ThetaVegaRatio";
        values[0, 18] = "DTR";
        values[0, 19] = "Last Trade Price";
        values[0, 20] = "Last Trade Qty";
        values[0, 21] = "Average TradedPrice";
        values[0, 22] = "Buy Price";
        values[0, 23] = "Buy Qty";
        values[0, 24] = "Sell Price";
        values[0, 25] = "Sell Qty";
        values[0, 26] = "Open";
        values[0, 27] = "High";
        values[0, 28] = "Low";
        values[0, 29] = "Close";
        values[0, 30] = "Open Interest";
        values[0, 31] = "Quotation Lot";
        values[0, 32] = "Total Qty Traded";
        values[0, 33] = "Value";
        values[0, 34] = "Price Change";
        values[0, 35] = "Price Change Percentage";
        values[0, 36] = "Open Interest Change";
        
        var i = 1;
        foreach ( var point in points )
        {
            values[i, 0] = point.Exchange;
            values[i, 1] = point.InstrumentIdentifier;
            values[i, 2] = point.LastTradeTime;
            values[i, 3] = point.IV;
            values[i, 4] = point.Delta;
            values[i, 5] = point.Theta;
            values[i, 6] = point.Vega;
            values[i, 7] = point.Gamma;
            values[i, 8] = point.IVVwap;
            values[i, 9] = point.Vanna;
            values[i, 10] = point.Charm;
            values[i, 11] = point.Speed;
            values[i, 12] = point.Zomma;
            values[i, 13] = point.Color;
            values[i, 14] = point.Volga;
            values[i, 15] = point.Veta;
            values[i, 16] = point.ThetaGammaRatio;
            values[i, 17] = point.ThetaVegaRatio;
            values[i, 18] = point.DTR;
            values[i, 19] = point.LastTradePrice;
            values[i, 20] = point.LastTradeQty;
            values[i, 21] = point.AverageTradedPrice;
            values[i, 22] = point.BuyPrice;
            values[i, 23] = point.BuyQty;
            values[i, 24] = point.SellPrice;
            values[i, 25] = point.SellQty;
            values[i, 26] = point.Open;
            values[i, 27] = point.High;
            values[i, 28] = point.Low;
            values[i, 29] = point.Close;
            values[i, 30] = point.OpenInterest;
            values[i, 31] = point.QuotationLot;
            values[i, 32] = point.TotalQtyTraded;
            values[i, 33] = point.Value;
            values[i, 34] = point.PriceChange;
            values[i, 35] = point.PriceChangePercentage;
            values[i, 36] = point.OpenInterestChange;
            
            i++;
        }

        ShareData(pending, values);
    }

    /// <summary>
    /// Only the first item is passed on; an empty result sends nothing.
    /// </summary>
    private void OnLastMarketMessagesResult(object sender, DS_LastMarketMessagesResult value)
    {
        if ( value.Result.Count > 0 )
        {
            ShareMarketMessage(value.Result[0]);
        }
    }

    private void OnLastExchangeMessagesResult(object sender, DS_LastExchangeMessagesResult value)
    {
        if ( value.Result.Count > 0 )
        {
            ShareExchangeMessage(value.Result[0]);
        }
    }

    /// <summary>
    /// Each pushed item goes straight to the handlers registered for its exchange.
    /// </summary>
    private void OnLastMarketMessagesItemResult(object sender, DS_LastMarketMessagesResultItem value) { ShareMarketMessage(value); }

    private void OnLastExchangeMessagesItemResult(object sender, DS_LastExchangeMessagesResultItem value) { ShareExchangeMessage(value); }

    /// <summary>
    /// Keyed by the request's exchange; writes a header row and one row per instrument across 12
    /// columns.
    /// </summary>
    private void OnInstrumentsResult(object sender, DS_InstrumentsResult value)
    {
        var key = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", "GetInstruments", value.Request.Exchange).ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            var values = new object[value.Result.Count + 1, 12];
            values[0, 0] = "Identifier";
            values[0, 1] = "Product";
            values[0, 2] = "Name";
            values[0, 3] = "Expiry";
            values[0, 4] = "Product Month";
            values[0, 5] = "Option Type";
            values[0, 6] = "Strike Price";
            values[0, 7] = "Price Quotation Unit";
            values[0, 8] = "IndexName";
            values[0, 9] = "TokenNumber";
            values[0, 10] = "LowPriceRange";
            values[0, 11] = "HighPriceRange";
            var i = 1;
            foreach ( var point in value.Result )
            {
                values[i, 0] = point.Identifier;
                values[i, 1] = point.Product;
                values[i, 2] = point.Name;
                values[i, 3] = point.Expiry;
                values[i, 4] = point.ProductMonth;
                values[i, 5] = point.OptionType;
                values[i, 6] = point.StrikePrice;
                values[i, 7] = point.PriceQuotationUnit;
                values[i, 8] = point.IndexName;
                values[i, 9] = point.TokenNumber;
                values[i, 10] = point.LowPriceRange;
                values[i, 11] = point.HighPriceRange;
                i++;
            }

            ShareData(pending, values);
        }
    }

    /// <summary>
    /// The key is rebuilt from the request in GetHistory's order: exchange, identifier,
    /// periodicity, period and max. Waiting cells get a header row and one row per tick across 9
    /// columns.
    /// </summary>
    private void OnHistoryTickResult(object sender, DS_HistoryTickResult value, string userComment)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}-{5}",
            "GetHistory",
            value.Request.Exchange,
            value.Request.InstrumentIdentifier,
            value.Request.Periodicity,
            value.Request.Period,
            value.Request.Max).ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            var values = new object[value.Result.Count + 1, 9];
            values[0, 0] = "Last Trade Time";
            values[0, 1] = "Last Trade Price";
            values[0, 2] = "Traded Qty";
            values[0, 3] = "Buy Price";
            values[0, 4] = "Buy Qty";
            values[0, 5] = "Sell Price";
            values[0, 6] = "Sell Qty";
            values[0, 7] = "Open Interest";
            values[0, 8] = "Quotation Lot";
            var i = 1;
            foreach ( var point in value.Result )
            {
                values[i, 0] = point.LastTradeTime;
                values[i, 1] = point.LastTradePrice;
                values[i, 2] = point.TradedQty;
                values[i, 3] = point.BuyPrice;
                values[i, 4] = point.BuyQty;
                values[i, 5] = point.SellPrice;
                values[i, 6] = point.SellQty;
                values[i, 7] = point.OpenInterest;
                values[i, 8] = point.QuotationLot;
                i++;
            }

            ShareData(pending, values);
        }
    }

    /// <summary>
    /// Same key as tick history; waiting cells get a header row and one row per bar across 8
    /// columns.
    /// </summary>
    private void OnHistoryOHLCResult(object sender, DS_HistoryOHLCResult value, string userComment)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}-{5}",
            "GetHistory",
            value.Request.Exchange,
            value.Request.InstrumentIdentifier,
            value.Request.Periodicity,
            value.Request.Period,
            value.Request.Max).ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            var values = new object[value.Result.Count + 1, 8];
            values[0, 0] = "Last Trade Time";
            values[0, 1] = "Open";
            values[0, 2] = "High";
            values[0, 3] = "Low";
            values[0, 4] = "Close";
            values[0, 5] = "Traded Qty";
            values[0, 6] = "Open Interest";
            values[0, 7] = "Quotation Lot";
            var i = 1;
            foreach ( var point in value.Result )
            {
                values[i, 0] = point.LastTradeTime;
                values[i, 1] = point.Open;
                values[i, 2] = point.High;
                values[i, 3] = point.Low;
                values[i, 4] = point.Close;
                values[i, 5] = point.TradedQty;
                values[i, 6] = point.OpenInterest;
                values[i, 7] = point.QuotationLot;
                i++;
            }

            ShareData(pending, values);
        }
    }

    /// <summary>
    /// Cells waiting on GetSnapshot get every data point as a table. Only the first data point is
    /// passed on as a realtime snapshot to the subscribers. Results with no request attached are
    /// ignored because Period and Periodicity are taken from the request.
    /// </summary>
    private void OnSnapshotResult(object sender, DS_SnapshotResult value)
    {
        // With no data nothing is written or forwarded, and the waiting cells stay registered.
        if ( value.Result.Count < 1 )
        {
            // No data...
            return;
        }

        if ( value.Request == null )
        {
            // Snapshot requests are only supported for now.
            return;
        }

        // The key GetSnapshot built for its single instrument.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}",
            "GetSnapshot",
            value.Request.Exchange,
            string.Join(" ", value.Request.Instruments.Select(x => x.Value)),
            value.Request.Periodicity,
            value.Request.Period).ToUpper();

        var pending = ExtractPending(key);
        if ( pending != null )
        {
            var values = new object[value.Result.Count + 1, 9];
            values[0, 0] = "Exchange";
            values[0, 1] = "Instrument Identifier";
            values[0, 2] = "Last Trade Time";
            values[0, 3] = "Traded Qty";
            values[0, 4] = "Open";
            values[0, 5] = "High";
            values[0, 6] = "Low";
            values[0, 7] = "Close";
            values[0, 8] = "Open Interest";
            var i = 1;
            foreach ( var point in value.Result )
            {
                values[i, 0] = point.Exchange;
                values[i, 1] = point.InstrumentIdentifier;
                values[i, 2] = point.LastTradeTime;
                values[i, 3] = point.TradedQty;
                values[i, 4] = point.Open;
                values[i, 5] = point.High;
                values[i, 6] = point.Low;
                values[i, 7] = point.Close;
                values[i, 8] = point.OpenInterest;
                i++;
            }

            ShareData(pending, values);
        }

        // Only the first data point becomes the realtime snapshot, whether or not any cells were
        // waiting.
        var dataPoint = value.Result.First();
        var fakeRealtime = new DS_RealtimeSnapshotResult
        {
            Close = dataPoint.Close,
            Exchange = dataPoint.Exchange,
            High = dataPoint.High,
            InstrumentIdentifier = dataPoint.InstrumentIdentifier,
            LastTradeTime = dataPoint.LastTradeTime,
            Low = dataPoint.Low,
            Open = dataPoint.Open,
            OpenInterest = dataPoint.OpenInterest,
            Period = value.Request.Period,
            Periodicity = value.Request.Periodicity,
            TradedQty = dataPoint.TradedQty
        };

        OnRealtimeSnapshotResult(sender, fakeRealtime);
    }

    /// <summary>
    /// Keyed from the request in the order GetExchangeSnapshots used. An empty result or no waiting
    /// cells ends here, and only the data points of the first result item are written.
    /// </summary>
    private void OnExchangeSnapshotResult(object sender, DS_ExchangeSnapshotResult value)
    {
        if ( !value.Result.Any() )
        {
            // No data...
            return;
        }
        
        var request = value.Request;
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}",
            "GetExchangeSnapshots",
            request.Exchange,
            request.Periodicity,
            request.Period,
            request.InstrumentType).ToUpper();

        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }

        var dataPoint = value.Result.First();
        var values = new object[dataPoint.Result.Count() + 1, 18];
        values[0, 0] = "Exchange";
        values[0, 1] = "Instrument Identifier";
        values[0, 2] = "Last Trade Time";
        values[0, 3] = "Traded Qty";
        values[0, 4] = "Open";
        values[0, 5] = "High";
        values[0, 6] = "Low";
        values[0, 7] = "Close";
        values[0, 8] = "Open Interest";
        values[0, 9] = "Backadjusted Instrument Identifier";
        var i = 1;
        foreach ( var point in dataPoint.Result )
        {
            values[i, 0] = point.Exchange;
            values[i, 1] = point.InstrumentIdentifier;
            values[i, 2] = point.LastTradeTime;
            values[i, 3] = point.TradedQty;
            values[i, 4] = point.Open;
            values[i, 5] = point.High;
            values[i, 6] = point.Low;
            values[i, 7] = point.Close;
            values[i, 8] = point.OpenInterest;
            values[i, 9] = point.BackadjustedInstrumentIdentifier;
            i++;
        }

        ShareData(pending, values);
    }

    /// <summary>
    /// Each list result below is written as one row of strings through ShareStringArrayResult.
    /// </summary>
    private void OnExchangesResult(object sender, DS_ExchangesResult value)
    {
        var key = "GetExchanges".ToUpper();

        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }

        ShareStringArrayResult(pending, value.Result);
    }

    private void OnInstrumentTypesResult(object sender, DS_InstrumentTypesResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}",
            "GetInstrumentTypes",
            value.Request.Exchange).ToUpper();

        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }

        ShareStringArrayResult(pending, value.Result);
    }

    private void OnProductsResult(object sender, DS_ProductsResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}",
            "GetProducts",
            value.Request.Exchange,
            value.Request.InstrumentType).ToUpper();

        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }

        ShareStringArrayResult(pending, value.Result);
    }

    private void OnExpiryDatesResult(object sender, DS_ExpiryDatesResult value)
    {
        // Uses "GetProducts" with four parts, matching the key GetExpiryDates builds.
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}",
            "GetProducts",
            value.Request.Exchange,
            value.Request.InstrumentType,
            value.Request.Product).ToUpper();

        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }

        ShareStringArrayResult(pending, value.Result);
    }

    private void OnStrikePricesResult(object sender, DS_StrikePricesResult value)
    {
        var key = string.Format(
            CultureInfo.InvariantCulture,
            "{0}-{1}-{2}-{3}-{4}-{5}",
            "GetStrikePrices",
            value.Request.Exchange,
            value.Request.InstrumentType,
            value.Request.Product,
            value.Request.Expiry,
            value.Request.OptionType).ToUpper();

        var pending = ExtractPending(key);
        if ( pending == null )
        {
            return;
        }

        ShareStringArrayResult(pending, value.Result);
    }

    private void OnRequestAcceptResult(object sender, DS_RequestAcceptResult value)
    {
    }

    /// <summary>
    /// Every error text is shown on Excel's status bar; only the key-in-use message also opens a
    /// box. Cells waiting on a failed request are not taken out here.
    /// </summary>
    private void OnRequestErrorResult(object sender, DS_RequestError value)
    {
        if ( value.Message == "Access Denied. Key already in use by other session." )
        {
            MessageBox.Show(
                value.Message,
                "Nimble-Excel Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        UpdateStatusBar(value.Message);
    }

    private void OnAuthenticateResult(object sender, DS_AuthenticateResult value)
    {
        // Stored before the replay below, so requests made from other threads while it runs are
        // sent directly by InsertPending.
        _authenticated = value.Complete;
        if ( !value.Complete )
        {
            MessageBox.Show(
                "Authentication failed with message: " + value.Message,
                "Nimble-Excel",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }

        if ( _authenticated )
        {
            List<Action> pendingActions = null;
            List<KeyValuePair<string, KeyValuePair<string, string>>> realtimeSubs = null;
            lock ( _locker )
            {
                // Both collections are copied under the lock and replayed after it is released.
                if ( _realtimeSubscriptions.Count > 0 )
                {
                    realtimeSubs = new List<KeyValuePair<string, KeyValuePair<string, string>>>(_realtimeSubscriptions);
                }

                if ( _pendingActions.Count > 0 )
                {
                    pendingActions = new List<Action>(_pendingActions.Values);
                }
            }

            if ( realtimeSubs != null )
            {
                // Re-subscribe realtime requests...
                foreach ( var sub in realtimeSubs )
                {
                    // Each entry is replayed through the Subscribe method that added it; the key
                    // tells which, and a snapshot key ends with its periodicity and interval.
                    if ( sub.Key.StartsWith("SUBSCRIBESNAPSHOT-") )
                    {
                        // Example: "SUBSCRIBESNAPSHOT-X-ABC-MINUTE-5" splits so that the last two
                        // parts are "MINUTE" and "5". Reading from the end keeps this right even
                        // when the exchange or identifier contains a hyphen.
                        var parts = sub.Key.Split('-');
                        _client.SubscribeSnapshot(
                            sub.Value.Key,
                            sub.Value.Value,
                            (PeriodicityType)Enum.Parse(typeof(PeriodicityType), parts[parts.Length - 2]),
                            int.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture));
                    }
                    else if ( sub.Key.StartsWith("SUBSCRIBEREALTIMEGREEKS-") )
                    {
                        _client.SubscribeRealtimeGreeks(sub.Value.Key, sub.Value.Value);
                    }
                    else
                    {
                        // Any key without the snapshot or greeks prefix was added by
                        // SubscribeRealtime and is replayed as a plain subscription.
                        _client.SubscribeRealtime(sub.Value.Key, sub.Value.Value, false);
                    }
                }
            }

            if ( pendingActions != null )
            {
                // Flush pending requests...
                foreach ( var reqAction in pendingActions )
                {
                    // Every unanswered request is sent once per key. The delegates stay stored
                    // until their results arrive, so a further authentication sends them again.
                    reqAction();
                }
            }
            
            ShowDiagnosticMessage("Connected!"); 
        }
    }
    
    /// <summary>
    /// Called from the subscriptions window with entries "exchange.identifier.type"; a Snapshot
    /// entry adds ".periodicity.interval". Splitting on dots means no part may contain a dot.
    /// Unlike UnsubscribeRealtime, it drops the key with all its handlers at once.
    /// </summary>
    private void UnsubscribeInternal(List<string> instruments)
    {
        foreach ( var ins in instruments )
        {
            var parts = ins.Split('.');
            var exchange = parts[0];
            var instrumentIdentifier = parts[1];
            var subsType = parts[2];
            string periodicityString;
            var key = string.Empty;

            switch ( subsType )
            {
                case "Realtime":
                case "Greeks":
                    var greeks = subsType == "Greeks";
                    key = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}-{1}-{2}",
                        greeks ? "SubscribeRealtimeGreeks" : "SubscribeRealtime",
                        exchange,
                        instrumentIdentifier).ToUpper();

                    var unsubs = false;
                    lock ( _locker )
                    {
                        if ( _dataSubscribers.ContainsKey(key) )
                        {
                            unsubs = true;
                        }

                        _dataSubscribers.Remove(key);

                        if ( _realtimeSubscriptions.ContainsKey(key) )
                        {
                            _realtimeSubscriptions.Remove(key);
                        }
                    }

                    // When nothing was registered under the key, nothing is sent and the window is
                    // left as it is; continue moves on to the next entry.
                    if ( !unsubs )
                    {
                        continue;
                    }

                    if ( greeks )
                    {
                        _client.SubscribeRealtimeGreeks(exchange, instrumentIdentifier, true);
                        _subscriptionsForm?.RemoveRealtimeGreeksSubscription(instrumentIdentifier);
                        break;
                    }

                    _client.SubscribeRealtime(exchange, instrumentIdentifier, true);
                    _subscriptionsForm?.RemoveRealtimeSubscription(instrumentIdentifier);
                    break;
                case "Snapshot":
                    periodicityString = parts[3];
                    var intervalString = parts[4];

                    key = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}-{1}-{2}-{3}-{4}",
                        "SubscribeSnapshot",
                        exchange,
                        instrumentIdentifier,
                        periodicityString,
                        intervalString).ToUpper();

                    var snapshotUnsubs = false;
                    lock ( _locker )
                    {
                        if ( _dataSubscribers.ContainsKey(key) )
                        {
                            snapshotUnsubs = true;
                        }

                        _dataSubscribers.Remove(key);

                        if ( _realtimeSubscriptions.ContainsKey(key) )
                        {
                            _realtimeSubscriptions.Remove(key);
                        }
                    }

                    if ( snapshotUnsubs )
                    {
                        // Any periodicity other than the three names below stays MINUTE; int.Parse
                        // throws when the interval is not a number.
                        PeriodicityType periodicity = PeriodicityType.MINUTE;
                        var interval = int.Parse(intervalString);
                        switch ( periodicityString )
                        {
                            case "MINUTE":
                                periodicity = PeriodicityType.MINUTE;
                                break;
                            case "HOUR":
                                periodicity = PeriodicityType.HOUR;
                                break;
                            case "DAY":
                                periodicity = PeriodicityType.DAY;
                                break;
                        }

                        _client.SubscribeSnapshot(exchange, instrumentIdentifier, periodicity, interval, true);
                        _subscriptionsForm?.RemoveSnapshotSubscription(instrumentIdentifier, periodicity, interval);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Before access has been granted, asks for application access; OnApplicationAccessResult then
    /// reconnects. After that, authenticates with the stored API key, and does nothing if the key
    /// is empty.
    /// </summary>
    private void OnConnectComple(object sender, EventArgs e)
    {
        if ( _initialized )
        {
            if ( !string.IsNullOrEmpty(_license.ApiKey) )
            {
                _client.Authenticate(_license.ApiKey);
            }
        }
        else
        {
            _client.GetApplicationAccessEnhanced(
                _license.AppId,
                _license.HardwareID,
                _license.BrokerName,
                _license.AppName);
        }
    }

    private void OnReconnecting(object sender, EventArgs e) { }

    /// <summary>
    /// A failed connection clears the flag, so InsertPending queues requests instead of sending
    /// them.
    /// </summary>
    private void OnConnectFailed(object sender, EventArgs e) { _authenticated = false; }

    /// <summary>
    /// Opens the diagnostic window, or updates it if open, to show that a connection attempt has
    /// started.
    /// </summary>
    private void OnBeginConnect(object sender, EventArgs e) { ShowDiagnosticMessage("Connecting ..."); }

    #endregion
}
