/*
 * Builds a catalog of callable data-stream client functions and runs a chosen one against a
 * Client. GetFunctions fills the list once per instance through InitFunctions, which calls one Fun
 * builder per entry; each builder returns an ApiFunction with a Name, display text and an ordered
 * list of Parameter descriptors whose defaults are plain text. A caller picks an entry, gives each
 * Parameter a Current value of its declared Type, and passes the ApiFunction and that list to the
 * static ApplyFunction. ApplyFunction matches the Name against the FUN_ constants and reads the
 * values strictly by index and cast, so a builder's list order and its dispatch case must stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using syraVik.DataStream;
using nimbleStreamClient;

namespace NimbleStreamWinFormExample.FuncObjects
{
    //список вызываемых функций
    class ApiObject
    {

        /// <summary>
        /// Each FUN_ constant is used twice: as the Name a builder stores and as a case label in
        /// ApplyFunction. The two are linked only through this string. Because the switch compares
        /// constant strings ordinally and case-sensitively, a Name of "connectasync" would match no
        /// case. Two constants with the same text could not both be case labels, since the compiler
        /// rejects duplicate cases.
        /// </summary>
        public const string FUN_CONNECTASYNC = "ConnectAsync";
        public const string FUN_DISCONNECT = "Disconnect";
        public const string FUN_AUTHENTICATE = "Authenticate";
        public const string FUN_GETEXCHANGES = "GetExchanges";
        public const string FUN_GETHISTORY = "GetHistory";
        public const string FUN_GETINSTRUMENTS= "GetInstruments";
        public const string FUN_GETLASTEXCHANGESMESSAGE= "GetLastExchangesMessage";
        public const string FUN_GETLASTMARKETMESSAGE= "GetLastMarketMessage";
        public const string FUN_GETLASTQUOTE= "GetLastQuote";
        public const string FUN_GETLASTQUOTESHORT= "GetLastQuoteShort";
        public const string FUN_GETLASTQUOTESHORTWITHCLOSE= "GetLastQuoteShortWithClose";
        public const string FUN_GETLASTQUOTEARRAY= "GetLastQuoteArray";
        public const string FUN_GETLASTQUOTEARRAYSHORT= "GetLastQuoteArrayShort";
        public const string FUN_GETLASTQUOTEARRAYSHORTWITHCLOSE= "GetLastQuoteArrayShortWithClose";
        public const string FUN_GETLIMITATION= "GetLimitation";
        public const string FUN_SUBSCRIBEREALTIME= "SubscribeRealtime";
        public const string FUN_SUBSCRIBESNAPSHOT= "SubscribeSnapshot";
        public const string FUN_GETSERVERINFO= "GetServerInfo";
        public const string FUN_GETLASTQUOTEOPTIONCHAIN= "GetLastQuoteOptionChain";
        public const string FUN_GETLASTQUOTEOPTIONGREEKS = "GetLastQuoteOptionGreeks";
        public const string FUN_GETSNAPSHOT = "GetSnapshot";
        public const string FUN_GETINSTRUMENTSONSEARCH = "GetInstrumentsOnSearch";
        public const string FUN_GETINSTRUMENTTYPES = "GetInstrumentTypes";
        public const string FUN_GETPRODUCTS = "GetProducts";
        public const string FUN_GETEXPIRYDATES = "GetExpiryDates";
        public const string FUN_GETOPTIONTYPES= "GetOptionTypes";
        public const string FUN_GETSTRIKEPRICES= "GetStrikePrices";
        public const string FUN_GETMARKETMESSAGES = "GetMarketMessages";
        public const string FUN_GETEXCHANGEMESSAGES = "GetExchangeMessages";
        /// <summary>
        /// The text here is only the catalog key. The FUN_GETEXCHANGESNAPSHOT case maps it to the
        /// client method GetExchangeSnapshots, so the key and the client method name need not
        /// match.
        /// </summary>
        public const string FUN_GETEXCHANGESNAPSHOT = "GetExchangeSnapshot";
        public const string FUN_GETEXCHANGESNAPSHOTAFTERMARKET = "GetExchangeSnapshotAfterMarket";
        public const string FUN_GETLASTQUOTEARRAYOPTIONGREEKS = "GetLastQuoteArrayOptionGreeks";
        public const string FUN_GETLASTQUOTEOPTIONGREEKSCHAIN = "GetLastQuoteOptionGreeksChain";
        public const string FUN_SUBSCRIBEREALTIMEGREEKS = "SubscribeRealtimeGreeks";
        /// <summary>
        /// This key is dispatched to SubscribeRealtimeOptionChain on the client, and
        /// FUN_SUBSCRIBEOPTIONCHAINGREEKS below goes to SubscribeRealtimeOptionChainGreeks. The
        /// mapping exists only inside the switch.
        /// </summary>
        public const string FUN_SUBSCRIBEOPTIONCHAIN = "SubscribeOptionChain";
        public const string FUN_SUBSCRIBEOPTIONCHAINGREEKS = "SubscribeOptionChainGreeks";
        /// <summary>
        /// Dispatched to SubscribeRealtimeGainersLosers, while FUN_GETTOPGAINERSLOSERS goes to
        /// GetGainersLosers. Renaming a constant's text changes the shown Name but not which client
        /// method runs, as long as builder and case still share the constant.
        /// </summary>
        public const string FUN_SUBSCRIBETOPGAINERSLOSERS = "SubscribeTopGainersLosers";
        public const string FUN_GETTOPGAINERSLOSERS = "GetTopGainersLosers";
        public const string FUN_GETHISTORYGREEKS = "GetHistoryGreeks";

        //список методов
        private List<ApiFunction> _functions;
        /// <summary>
        /// Builds the list on the first call and returns that same instance afterward. Callers that
        /// change the returned list change it for every later caller too.
        /// </summary>
        public List<ApiFunction> GetFunctions()
        {
            // The null check is the only guard. _functions is an instance field, so each ApiObject
            // builds its own list with its own ApiFunction and Parameter objects, and a second
            // GetFunctions call on the same instance skips InitFunctions entirely.
            if (_functions == null)
                InitFunctions();

            // The cached reference is returned as is. The date defaults built by FunGetHistory and
            // FunGetHistoryGreeks therefore keep the clock time of this first build for as long as
            // the instance lives, e.g. a list built at 09:00 still offers 09:00 as "to" at 17:00.
            return _functions;
        }

        /// <summary>
        /// Runs the chosen function on the client by matching fun.Name against the FUN_ constants.
        /// Each entry of parameters is read by position, so its index must match the order of the
        /// Parameter list built by the Fun method of the same name. Each Current must already hold
        /// a value of the declared Type, because the casts here unbox and do not convert. A boxed
        /// string where an Int32 is expected throws InvalidCastException instead of being parsed.
        /// </summary>
        public static void ApplyFunction(Client client, ApiFunction fun, List<Parameter> parameters)
        {
            // A name with no matching case falls through and does nothing, with no error. Adding a
            // new function therefore takes both a builder in InitFunctions and a case here.
            switch (fun.Name)
            {
                // No case checks parameters.Count before indexing. A list shorter than its
                // builder's throws ArgumentOutOfRangeException before the client is called, e.g.
                // ConnectAsync given only the host entry fails at parameters[1]. Entries beyond
                // the highest index a case reads are ignored.
                case FUN_CONNECTASYNC:
                    // Port is unboxed as Int32, so the Parameter entry must be typed Int32 and
                    // converted before this call. A value of another numeric type such as long
                    // fails the cast.
                    client.ConnectAsync((String)parameters[0].Current, (Int32)parameters[1].Current);
                    break;
                // This case never touches parameters, so the list may be empty here. Only fun.Name
                // is read before the client call.
                case FUN_DISCONNECT:
                    client.Disconnect();
                    break;
                // Index 0 is cast to string. A null Current passes through as null, because
                // casting a null reference to string does not throw. The builder's empty default
                // reaches the client as "" unless the user types a key.
                case FUN_AUTHENTICATE:
                    client.Authenticate((string)parameters[0].Current);
                    break;
                // Like Disconnect, this reads nothing from parameters. The builder for it declares
                // none.
                case FUN_GETEXCHANGES:
                    client.GetExchanges();
                    break;
                // Index 2 must hold a HistoryType, and indices 3 and 4 must hold Int32 values for
                // period and max. A null in any of those three throws NullReferenceException,
                // because unboxing null to a non-nullable value type fails, whereas the DateTime?
                // casts at 5 and 6 accept it.
                case FUN_GETHISTORY:
                    // The last argument is always false here and cannot be changed from the form.
                    // The two DateTime? casts accept null, so a blank from or to reaches the
                    // client as null instead of throwing.
                    client.GetHistory((String)parameters[0].Current, (String)parameters[1].Current, 
                        (HistoryType)parameters[2].Current, (Int32)parameters[3].Current, (Int32)parameters[4].Current, (DateTime?)parameters[5].Current, (DateTime?)parameters[6].Current, (string)parameters[7].Current, false);
                    break;
                // The builder declares exactly one entry, which matches the single read at index
                // 0.
                case FUN_GETINSTRUMENTS:
                    // Only the exchange comes from the form. The remaining filters are always
                    // passed as null, the flag as true and the request id as an empty string.
                    client.GetInstruments((String)parameters[0].Current, null, null, null, null, null, true, "");
                    break;
                case FUN_GETLASTEXCHANGESMESSAGE:
                    // The request id is always an empty string, so results from this call cannot
                    // be told apart by id.
                    client.GetLastExchangesMessage((String)parameters[0].Current, "");
                    break;
                case FUN_GETLASTMARKETMESSAGE:
                    // Same as above: the request id is fixed to an empty string.
                    client.GetLastMarketMessage((String)parameters[0].Current, "");
                    break;
                // Index 2 is unboxed as Boolean. The builder's text default "false" must already
                // be the bool false. A boxed string "false" throws InvalidCastException, and a
                // null Current throws NullReferenceException.
                case FUN_GETLASTQUOTE:
                    client.GetLastQuote((String)parameters[0].Current, (String)parameters[1].Current, (Boolean)parameters[2].Current);
                    break;
                // Same three-slot layout and casts as GetLastQuote; only the client method
                // differs.
                case FUN_GETLASTQUOTESHORT:
                    client.GetLastQuoteShort((String)parameters[0].Current, (String)parameters[1].Current, (Boolean)parameters[2].Current);
                    break;
                // Again the GetLastQuote layout: exchange, identifier, then the Boolean
                // short-format flag at index 2.
                case FUN_GETLASTQUOTESHORTWITHCLOSE:
                    client.GetLastQuoteShortWithClose((String)parameters[0].Current, (String)parameters[1].Current, (Boolean)parameters[2].Current);
                    break;
                // More Split cases: "NIFTY-I," gives ["NIFTY-I", ""] with an empty last entry, and
                // "A,,B" gives three entries with an empty middle one. Empty entries are passed to
                // the client as they are.
                case FUN_GETLASTQUOTEARRAY:
                    // The comma-separated text becomes a list, e.g. "NIFTY-I,NIFTY-II" gives
                    // ["NIFTY-I", "NIFTY-II"]. Split does not trim, so "NIFTY-I, NIFTY-II" keeps a
                    // leading space on the second entry. An empty string gives a one-element list
                    // holding "", and a null Current throws NullReferenceException.
                    client.GetLastQuoteArray((String)parameters[0].Current, ((String)parameters[1].Current).Split(',').ToList(), (Boolean)parameters[2].Current);
                    break;
                case FUN_GETLASTQUOTEARRAYSHORT:
                    // Split the same way as for GetLastQuoteArray: no trimming, and empty input
                    // gives one empty entry.
                    client.GetLastQuoteArrayShort((String)parameters[0].Current, ((String)parameters[1].Current).Split(',').ToList(), (Boolean)parameters[2].Current);
                    break;
                case FUN_GETLASTQUOTEARRAYSHORTWITHCLOSE:
                    // Split the same way as for GetLastQuoteArray: no trimming, and empty input
                    // gives one empty entry.
                    client.GetLastQuoteArrayShortWithClose((String)parameters[0].Current, ((String)parameters[1].Current).Split(',').ToList(), (Boolean)parameters[2].Current);
                    break;
                // The single Boolean at index 0 must be true or false already. The builder's
                // default "True" is text and has to be converted before this unboxing cast.
                case FUN_GETLIMITATION:
                    client.GetLimitation((Boolean)parameters[0].Current);
                    break;
                // Subscribing and unsubscribing use the same three slots. Only the Boolean at
                // index 2, named unsubscribe in the builder, differs between the two requests, so
                // exchange and identifier must match the earlier subscription to address it.
                case FUN_SUBSCRIBEREALTIME:
                    client.SubscribeRealtime((String)parameters[0].Current, (String)parameters[1].Current, (Boolean)parameters[2].Current);
                    break;
                // Index 3 is the period, unboxed as Int32, and index 4 is the unsubscribe flag,
                // unboxed as Boolean. A null in either throws before the client is called.
                case FUN_SUBSCRIBESNAPSHOT:
                    // Periodicity is unboxed as PeriodicityType, so the form value must already be
                    // that enum. The text "MINUTE" alone fails the cast.
                    client.SubscribeSnapshot((String)parameters[0].Current, (String)parameters[1].Current, 
                        (PeriodicityType)parameters[2].Current, (Int32)parameters[3].Current, (Boolean)parameters[4].Current);
                    break;
                // No parameters are read; the builder for this function declares none.
                case FUN_GETSERVERINFO:
                    client.GetServerInfo();
                    break;
                case FUN_GETLASTQUOTEOPTIONCHAIN:
                    // Only exchange and product come from the form. The other three arguments are
                    // always null.
                    client.GetLastQuoteOptionChain((String)parameters[0].Current, (String)parameters[1].Current, null, null, null);
                    break;
                // The token is read as a string, so the builder's "52534" reaches the client as
                // text and is never parsed to a number here.
                case FUN_GETLASTQUOTEOPTIONGREEKS:
                    client.GetLastQuoteOptionGreeks((String)parameters[0].Current, (String)parameters[1].Current);
                    break;
                case FUN_GETSNAPSHOT:
                    // Identifiers are split on commas just as for the quote arrays. Index 2 must
                    // hold a PeriodicityType and index 3 an Int32.
                    client.GetSnapshot((String)parameters[0].Current, ((String)parameters[1].Current).Split(',').ToList(), (PeriodicityType)parameters[2].Current, (Int32)parameters[3].Current, (Boolean)parameters[4].Current);
                    break;
                case FUN_GETINSTRUMENTSONSEARCH:
                    // Only exchange and search text come from the form. The filters are always
                    // null, the flag true and the request id empty.
                    client.GetInstrumentsOnSearch((String)parameters[0].Current, (String)parameters[1].Current, null, null, null, null, null, true, "");
                    break;
                // Index 1 is passed as the second argument. The builder names it requestId and
                // defaults it to "", so an untouched form sends an empty string.
                case FUN_GETINSTRUMENTTYPES:
                    client.GetInstrumentTypes((String)parameters[0].Current, (String)parameters[1].Current);
                    break;
                // Index 1 is the instrument type. Its builder default is a single space, so left
                // untouched the client receives " ", not an empty string.
                case FUN_GETPRODUCTS:
                    // The third argument is always an empty string.
                    client.GetProducts((String)parameters[0].Current, (String)parameters[1].Current, "");
                    break;
                case FUN_GETEXPIRYDATES:
                    client.GetExpiryDates((String)parameters[0].Current, (String)parameters[1].Current, (string)parameters[2].Current, (string)parameters[2].Current);
                    break;
                case FUN_GETSTRIKEPRICES:
                    // All five values are passed as strings. The builder's defaults for the
                    // optional ones are a single space, not an empty string, so a default left
                    // untouched reaches the client as " ".
                    client.GetStrikePrices((String)parameters[0].Current, (String)parameters[1].Current, (string)parameters[2].Current, (string)parameters[3].Current, (string)parameters[4].Current);
                    break;
                // Unlike GetSnapshot, periodicity here is read as a plain String, so text such as
                // "Minute" passes through with no enum conversion. Index 2 must be an Int32, while
                // indices 4 and 5 accept null.
                case FUN_GETEXCHANGESNAPSHOT:
                    // Reads seven positional values, indices 0 through 6.
                    client.GetExchangeSnapshots((String)parameters[0].Current, (String)parameters[1].Current, (int)parameters[2].Current, (string)parameters[3].Current, (DateTime?)parameters[4].Current, (DateTime?)parameters[5].Current,(string)parameters[6].Current);
                    break;
                case FUN_GETLASTQUOTEARRAYOPTIONGREEKS:
                    // The token text is split on commas into a list, e.g. "1,2" gives ["1", "2"].
                    // The text is cast to String before the split, so index 1 must hold a string.
                    client.GetLastQuoteArrayOptionGreeks((String)parameters[0].Current, ((String)parameters[1].Current).Split(',').ToList());
                    break;
                // All five values, including the strike at index 4, are cast to string, so "25000"
                // stays text here. In SubscribeOptionChain the same position must hold a Double.
                case FUN_GETLASTQUOTEOPTIONGREEKSCHAIN:
                    client.GetLastQuoteOptionGreeksChain((String)parameters[0].Current, (String)parameters[1].Current, (string)parameters[2].Current, (string)parameters[3].Current, (string)parameters[4].Current);
                    break;
                // Three slots: exchange and token as strings, then the unsubscribe flag at index 2
                // as a bool. An empty token string is passed through unchanged.
                case FUN_SUBSCRIBEREALTIMEGREEKS:
                    client.SubscribeRealtimeGreeks((String)parameters[0].Current, (String)parameters[1].Current, (Boolean)parameters[2].Current);
                    break;
                case FUN_SUBSCRIBEOPTIONCHAIN:
                    // Index 4 is unboxed as Double and index 5 as int. The strike entry must hold
                    // a boxed double; a boxed int or decimal would fail even for a whole number
                    // like 25000.
                    client.SubscribeRealtimeOptionChain((String)parameters[0].Current, (String)parameters[1].Current, (string)parameters[2].Current, (string)parameters[3].Current, (Double)parameters[4].Current,(int)parameters[5].Current, (Boolean)parameters[6].Current);
                    break;
                case FUN_SUBSCRIBEOPTIONCHAINGREEKS:
                    // Same positional layout and casts as SubscribeOptionChain.
                    client.SubscribeRealtimeOptionChainGreeks((String)parameters[0].Current, (String)parameters[1].Current, (string)parameters[2].Current, (string)parameters[3].Current, (Double)parameters[4].Current, (int)parameters[5].Current, (Boolean)parameters[6].Current);
                    break;
                case FUN_SUBSCRIBETOPGAINERSLOSERS:
                    // Index 1 is the count as an int, and index 2 is the unsubscribe flag.
                    client.SubscribeRealtimeGainersLosers((String)parameters[0].Current, (int)parameters[1].Current, (Boolean)parameters[2].Current);
                    break;
                case FUN_GETTOPGAINERSLOSERS:
                    // The last argument is always false; this function has no flag on the form.
                    client.GetGainersLosers((String)parameters[0].Current, (int)parameters[1].Current, false);
                    break;
                // Index 2 is read last and passed as the final argument, after the request id, so
                // the list order and the call's argument order differ. Moving the Boolean within
                // the builder would shift indices 3 to 6 and break every later cast.
                case FUN_GETHISTORYGREEKS:
                    // Seven positional values in the builder's order: two strings, a Boolean, an
                    // Int32, two nullable dates and a string.
                    client.GetHistoryGreeks((String)parameters[0].Current, (String)parameters[1].Current,
                        (Int32)parameters[3].Current, (DateTime?)parameters[4].Current, (DateTime?)parameters[5].Current, (string)parameters[6].Current, (Boolean)parameters[2].Current);
                    break;

            }
        }

        //инициализация списка функций
        private void InitFunctions()
        {
            
            // The order of the Add calls sets the order the functions appear in the returned list.
            // A builder may be added more than once, and each call creates a separate ApiFunction
            // object.
            _functions = new List<ApiFunction>();
            // The connection steps come first in the list, then the subscriptions and requests.
            // This is display order only, because ApplyFunction finds the case by Name, not by
            // position.
            _functions.Add(FunConnectAsync());
            _functions.Add(FunDisconnect());
            _functions.Add(FunAuthenticate());
            _functions.Add(FunSubscribeRealtime());
            _functions.Add(FunSubscribeSnapshot());
            _functions.Add(FunGetExchanges());
            _functions.Add(FunGetHistory());
            _functions.Add(FunGetInstruments());
            _functions.Add(FunGetLastQuote());
            _functions.Add(FunGetLastQuoteShort());
            _functions.Add(FunGetLastQuoteArray());
            _functions.Add(FunGetLimitation());
            _functions.Add(FunGetServerInfo());
            _functions.Add(FunGetLastQuoteOptionChain());
            _functions.Add(FunGetLastQuoteShortWithClose());
            _functions.Add(FunGetLastQuoteArrayShort());
            _functions.Add(FunGetLastQuoteArrayShortWithClose());
            _functions.Add(FunGetSnapshot());
            _functions.Add(FunGetInstrumentsOnSearch());
            // This second GetServerInfo entry has the same Name as the earlier one, so both
            // dispatch to the same case.
            _functions.Add(FunGetServerInfo());
            _functions.Add(FunGetInstrumentTypes());
            _functions.Add(FunGetProducts());
            _functions.Add(FunGetExpiryDates());
            _functions.Add(FunGetStrikePrices());
            // A second option-chain entry with the same Name as the one added earlier; either one
            // runs the FUN_GETLASTQUOTEOPTIONCHAIN case.
            _functions.Add(FunGetLastQuoteOptionChain());
            _functions.Add(FunGetExchangeSnapshot());
            _functions.Add(FunGetLastQuoteOptionGreeks());
            _functions.Add(FunGetLastQuoteArrayOptionGreeks());
            _functions.Add(FunGetLastQuoteOptionGreeksChain());
            _functions.Add(FunSubscribeRealtimeGreeks());
            _functions.Add(FunSubscribeOptionChain());
            _functions.Add(FunSubscribeOptionChainGreeks());
            _functions.Add(FunSubscribeTopGainersLosers());
            _functions.Add(FunGetTopGainersLosers());
            // This is the last entry, so it sits at the end of the list GetFunctions returns.
            _functions.Add(FunGetHistoryGreeks());

        }

        /// <summary>
        /// Describes GetHistoryGreeks. The date defaults are computed when the list is built, not
        /// when the function runs.
        /// </summary>
        private ApiFunction FunGetHistoryGreeks()
        {
            // tf and tt hold the from and to defaults as text, because Default is a string in
            // every builder. Turning them back into DateTime? values has to happen before
            // ApplyFunction reads indices 4 and 5.
            string tf, tt;
            // The default window is the last day: from is now minus one day, and to is now.
            var d = DateTime.Now;
            // AddDays keeps the time of day. A build at 14:05 gives a from of 14:05 on the
            // previous day.
            d = d.AddDays(-1);
            // Month-first format, as in FunGetHistory and as ctlParameter parses it, so day 5 of
            // month 3 at 14:05:00 renders as "03-05-yyyy 14:05:00".
            tf = d.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // DateTime.Now is read a second time, so to is slightly later than from plus one day,
            // by however long the formatting in between took.
            d = DateTime.Now;
            tt = d.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // Name ties this entry to the FUN_GETHISTORYGREEKS case. ExtName is only display text,
            // because ApplyFunction reads fun.Name alone.
            var res = new ApiFunction
            {
                Name = FUN_GETHISTORYGREEKS,
                ExtName = "GetHistoryGreeks(exchange,instrumentIdentifier,isShortIdentifier,max,from,to,requestId)",
            };



            // The order of these entries is the order ApplyFunction reads them by index.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0 is the exchange, as in every builder here except ConnectAsync
                    // (host), Authenticate (password) and GetLimitation (xml), and the
                    // no-parameter ones.
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY31OCT2425000CE",
                    Description = "Value of instrument identifier in the OptionShort/long fomrat' value",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifier",
                    Default = "true",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "max",
                    Default = "0",
                    Description = "Numerical value. Default = 0 (means all available data but if 'from' and 'to' not defined)",
                    Type = typeof(Int32),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "from (MM-dd-yyyy HH:mm:ss)",
                    Default = tf,
                    Description = "starting timestamp for called historical data",
                    Type = typeof(DateTime?),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "to (MM-dd-yyyy HH:mm:ss)",
                    Default = tt,
                    Description = "ending timestamp for called historical data",
                    Type = typeof(DateTime?),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "requestId",
                    Default = "",
                    Description = "Not required string value, can be used to idenify data received in callback",
                    Type = typeof(String),
                    Optional = true
                },
            };

            // max at index 3 is Int32 and marked Optional, but ApplyFunction does not read
            // Optional and still unboxes the slot. An optional entry must therefore still carry a
            // value of its type, e.g. 0, never null.
            res.Parameters = pars;

            // The event name in this text is for the user only. Nothing in this file subscribes to
            // HistoryGreeksResult.
            res.Description = "Get historicalGreeks data.\r\n" +
                              "Response in 'HistoryGreeksResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetTopGainersLosers with two parameters, exchange and count. ApplyFunction
        /// reads exactly these two.
        /// </summary>
        private ApiFunction FunGetTopGainersLosers()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETTOPGAINERSLOSERS,
                ExtName = "GetTopGainersLosers(exchange, Count)",
            };

            // Count is declared Int32, so the entered text must be converted to an int before
            // ApplyFunction unboxes it.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0, the exchange, read as a string.
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Count",
                    Default = "5",
                    Description = "Period",
                    Type = typeof(Int32),
                    Optional = false
                }
                
            };
            // The two entries match the two reads in the FUN_GETTOPGAINERSLOSERS case. The third
            // client argument is fixed to false there, so a new entry added here would not reach
            // the client unless that case also changes.
            res.Parameters = pars;

            res.Description = "Returns data of top n gainers and losers for requested underlying in single request..\r\n" +
                              "Response in 'LastGainersLosersResult' event.";

            return res;
        }

        /// <summary>
        /// Describes SubscribeTopGainersLosers. It has the same two values as the Get variant plus
        /// an unsubscribe flag at index 2.
        /// </summary>
        private ApiFunction FunSubscribeTopGainersLosers()
        {
            var res = new ApiFunction
            {
                Name = FUN_SUBSCRIBETOPGAINERSLOSERS,
                ExtName = "SubscribeTopGainersLosers(exchange, Count, Unsubscribe)",
            };

            // Count at index 1 is Int32 and Unsubscribe at index 2 is Boolean. Their text defaults
            // "5" and "False" must become those types before dispatch, or the unboxing casts
            // throw.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Count",
                    Default = "5",
                    Description = "Period",
                    Type = typeof(Int32),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Unsubscribe",
                    Default = "False",
                    Description = "Use true for the Unsubscribe symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // Three entries in the order the FUN_SUBSCRIBETOPGAINERSLOSERS case reads them:
            // exchange, count, unsubscribe flag.
            res.Parameters = pars;

            res.Description = "Returns data of top n gainers and losers for requested underlying in single request..\r\n" +
                              "Response in 'RealtimeGainersLosersResult' event.";

            return res;
        }

        /// <summary>
        /// Describes SubscribeOptionChainGreeks. Its seven parameters share the layout and casts of
        /// FunSubscribeOptionChain.
        /// </summary>
        private ApiFunction FunSubscribeOptionChainGreeks()
        {
            var res = new ApiFunction
            {
                Name = FUN_SUBSCRIBEOPTIONCHAINGREEKS,
                ExtName = "SubscribeOptionChainGreeks(exchange,product,expiry,optionType,strikePrice,depth,unsubscribe)",
            };

            // Indices: 0 exchange, 1 product, 2 expiry, 3 option type, 4 strike (Double), 5 depth
            // (Int32), 6 unsubscribe. ApplyFunction depends on this order.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0, the exchange; the six entries that follow keep the order the
                    // subscribe case reads.
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "product",
                    Default = "NIFTY",
                    Description = "Name of support product under the exchange you have passed ",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "expiry",
                    Default = "31OCT2024",
                    Description = "Optional argument to filter the search by Expiry like 30JUL2020",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "OptionType",
                    Default = "",
                    Description = "Optional argument to filter the search by OptionTypes like CE, PE",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "strikePrice",
                    Default = "25000",
                    Description = "Period",
                    Type = typeof(Double),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "depth",
                    Default = "5",
                    Description = "Supported values: 1, 5, 10, 15, 20, to received count value up and down from \"StrikePrice\"",
                    Type = typeof(Int32),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Unsubscribe",
                    Default = "False",
                    Description = "Use true for the Unsubscribe symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // OptionType at index 3 defaults to "" and is cast to string by ApplyFunction, so an
            // empty value is passed as "". A null Current would pass as null, because the string
            // cast does not throw on it.
            res.Parameters = pars;

            res.Description = "Returns data of greekschain for teh underlying depth and strikeprice in single request..\r\n" +
                              "Response in 'RealtimeOptionChainGreeksResult' event.";

            return res;
        }

        /// <summary>
        /// Describes SubscribeOptionChain, with seven positional parameters.
        /// </summary>
        private ApiFunction FunSubscribeOptionChain()
        {
            // The Name is FUN_SUBSCRIBEOPTIONCHAIN, but ApplyFunction calls
            // SubscribeRealtimeOptionChain for it.
            var res = new ApiFunction
            {
                Name = FUN_SUBSCRIBEOPTIONCHAIN,
                ExtName = "SubscribeOptionChain(exchange,product,expiry,optionType,strikePrice,depth,unsubscribe)",
            };

            // The strike default "25000" must be turned into a double, not an int, because
            // ApplyFunction unboxes index 4 as Double.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "product",
                    Default = "NIFTY",
                    Description = "Name of support product under the exchange you have passed ",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "expiry",
                    Default = "31OCT2024",
                    Description = "Optional argument to filter the search by Expiry like 30JUL2020",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "OptionType",
                    Default = "",
                    Description = "Optional argument to filter the search by OptionTypes like CE, PE",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "strikePrice",
                    Default = "25000",
                    Description = "Period",
                    Type = typeof(Double),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "depth",
                    Default = "5",
                    Description = "Supported values: 1, 5, 10, 15, 20, to received count value up and down from \"StrikePrice\"",
                    Type = typeof(Int32),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Unsubscribe",
                    Default = "False",
                    Description = "Use true for the Unsubscribe symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // depth at index 5 is Int32. Its description lists 1, 5, 10, 15 and 20, but nothing in
            // this file checks the value against them, so an entered 7 would be passed on as is.
            res.Parameters = pars;

            res.Description = "Returns data of optionchain  for teh underlying depth and strikeprice in single request..\r\n" +
                              "Response in 'RealtimeOptionChainResult' event.";

            return res;
        }

        /// <summary>
        /// Describes SubscribeRealtimeGreeks. Its three values are read as string, string and
        /// Boolean.
        /// </summary>
        private ApiFunction FunSubscribeRealtimeGreeks()
        {
            // The Name maps to SubscribeRealtimeGreeks on the client, with the token as text.
            var res = new ApiFunction
            {
                Name = FUN_SUBSCRIBEREALTIMEGREEKS,
                ExtName = "SubscribeRealtimeGreeks(exchange, Token, Unsubscribe)",
            };

            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0 is the exchange; index 1 is the token and index 2 the unsubscribe
                    // flag.
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Token",
                    Default = "",
                    Description = "Period",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Unsubscribe",
                    Default = "False",
                    Description = "Use true for the Unsubscribe symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // Token is marked required but defaults to an empty string. If left unchanged, the
            // client receives "" at index 1.
            res.Parameters = pars;

            res.Description = "Subscribe to Realtime Greek values of single Token, returns market data every second (detailed)..\r\n" +
                              "Response in 'SubscribeRealtimeGreeks' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLastQuoteOptionGreeksChain. ApplyFunction reads five values, all as
        /// strings.
        /// </summary>
        private ApiFunction FunGetLastQuoteOptionGreeksChain()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTEOPTIONGREEKSCHAIN,
                ExtName = "SubscribeOptionChain(exchange,product,expiry,optionType,strikePrice)",
            };

            // Five entries, all typed String, in the order ApplyFunction reads them for
            // FUN_GETLASTQUOTEOPTIONGREEKSCHAIN.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "product",
                    Default = "NIFTY",
                    Description = "Name of support product under the exchange you have passed ",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "expiry",
                    Default = "31OCT2024",
                    Description = "Optional argument to filter the search by Expiry like 30JUL2020",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "OptionType",
                    Default = "",
                    Description = "Optional argument to filter the search by OptionTypes like CE, PE",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "strikePrice",
                    Default = "25000",
                    Description = "Period",
                    Type = typeof(String),
                    Optional = false
                }
            };
            // strikePrice is typed String here, so unlike the subscribe builders its text "25000"
            // needs no numeric conversion before ApplyFunction's string cast.
            res.Parameters = pars;

            res.Description = "Returns Last Traded Option Greek values of entire OptionChain of requested underlying..\r\n" +
                              "Response in 'RealtimeOptionChainResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLastQuoteArrayOptionGreeks. The value at index 1 is split on commas into a
        /// token list.
        /// </summary>
        private ApiFunction FunGetLastQuoteArrayOptionGreeks()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTEARRAYOPTIONGREEKS,
                ExtName = "GetLastQuoteArrayOptionGreeks(exchange, Tokens)",
            };

            // Index 1 holds the tokens as one string.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Tokens",
                    Default = "5",
                    Description = "Period",
                    Type = typeof(String),
                    Optional = false
                }
            };
            // The Tokens default "5" becomes the one-entry list ["5"] after the comma split in
            // ApplyFunction; an entry of "5,6" would give ["5", "6"].
            res.Parameters = pars;

            res.Description = " Returns Last Traded Option Greek values of Single Symbol..\r\n" +
                              "Response in 'LastQuoteArrayOptionGreeksResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetExchangeSnapshot with the seven values ApplyFunction reads: exchange,
        /// periodicity text, period (Int32), instrument types, two nullable dates and a user tag.
        /// </summary>
        private ApiFunction FunGetExchangeSnapshot()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETEXCHANGESNAPSHOT,
                ExtName = "GetExchangeSnapshots(exchange, periodicity, period, instrumentType, from, to, userTag)",
            };

            // The order here is the index order the FUN_GETEXCHANGESNAPSHOT case reads, 0 through
            // 6.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "periodicity",
                    Default = "Minute",
                    Description = "[Minute]/[Hour]/[Day]",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "period",
                    Default = "1",
                    Description = "Numerical value. Allowed for Minute: 1, 2, 5, 10, 15, 30, for Hour: 1",
                    Type = typeof(Int32),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentType",
                    Default = "FUTIDX",
                    Description = "Values like OPTIDX, FUTIDX, FUTSTK, FUTCOM, separated by comma for several",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "from (MM-dd-yyyy HH:mm:ss)",
                    Default = "",
                    Description = "starting timestamp, optional",
                    Type = typeof(DateTime?),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "to (MM-dd-yyyy HH:mm:ss)",
                    Default = "",
                    Description = "ending timestamp, optional",
                    Type = typeof(DateTime?),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "userTag",
                    Default = "",
                    Description = "Not required string value, can be used to idenify data received in callback",
                    Type = typeof(String),
                    Optional = true
                }
            };
            // instrumentType is passed as one string. A comma-separated value such as
            // "OPTIDX,FUTIDX" is not split here, unlike the identifier lists. The two dates
            // default to empty text instead of a preset window, and ApplyFunction accepts null for
            // them.
            res.Parameters = pars;

            res.Description = "Get list of last quotes from all instruments selected from specific exhange.\r\n" +
                              "Response in 'ExchangeSnapshotResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetStrikePrices. The four optional filters default to a single space, which is
        /// what reaches the client if left unchanged.
        /// </summary>
        private ApiFunction FunGetStrikePrices()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETSTRIKEPRICES,
                ExtName = "GetStrikePrice(exchange,InstrumentType,Product,expiry,OptionType)",
            };

            // Index 0 is the exchange; the four single-space defaults follow at indices 1 to 4.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "InstrumentType",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetInstrumentType' function",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "Product",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetProducts' function",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "expiry",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExpiryDate' function",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "OptionType",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetOptionType' function",
                    Type = typeof(String),
                    Optional = true
                }
            };
            // The five entries map one to one onto the five string reads in the
            // FUN_GETSTRIKEPRICES case, indices 0 to 4 in this order.
            res.Parameters = pars;

            res.Description = "GetStrikePrice  data.\r\n" +
                              "Response in 'StrikePricesResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetExpiryDates, with exchange plus two optional filters that default to a
        /// single space.
        /// </summary>
        private ApiFunction FunGetExpiryDates()
        {
            var res = new ApiFunction
            {
                Name=FUN_GETEXPIRYDATES,
                ExtName="GetExpiryDates(exchange,InstrumentType,Product)",
            };

            // Three entries in index order: exchange, instrument type, product.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "InstrumentType",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetInstrumentType' function",
                    Type = typeof(String),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "Product",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetProducts' function",
                    Type = typeof(String),
                    Optional = true
                }
            };
            res.Parameters = pars;

            res.Description =  "GetExpiryDates  data.\r\n" +
                               "Response in 'ExpiryDatesResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetProducts, with exchange plus an optional instrument type.
        /// </summary>
        private ApiFunction FunGetProducts()
        {
            var res = new ApiFunction
            {
                Name= FUN_GETPRODUCTS,
                ExtName= "GetProducts(exchange,InstrumentType)",
            };

            // Index 0 is the exchange and index 1 the instrument type.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "InstrumentType",
                    Default = " ",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetInstrumentType' function",
                    Type = typeof(String),
                    Optional = true
                }
            };
            // The case passes these two entries as the first two arguments. The third client
            // argument is fixed to "" in ApplyFunction, so it has no entry here.
            res.Parameters = pars;

            res.Description = "GetProducts  data.\r\n" +
                              "Response in 'ProductsResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetInstrumentTypes: the exchange and an optional request id.
        /// </summary>
        private ApiFunction FunGetInstrumentTypes()
        {
            var res = new ApiFunction
            {
                Name=FUN_GETINSTRUMENTTYPES,
                ExtName="GetInstrumentTypes(exchange)",
            };

            // Index 0 is the exchange and index 1 the request id.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "requestId",
                    Default = "",
                    Description = "Not required string value, can be used to idenify data received in callback",
                    Type = typeof(String),
                    Optional = true
                }
            };
            // Both entries reach the client, index 1 as the second argument, so the requestId
            // default "" is sent unless changed.
            res.Parameters = pars;

            res.Description = "GetInstruments  data.\r\n" +
                              "Response in 'InstrumentTypesResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetInstrumentsOnSearch. The search text is required; the remaining filters are
        /// fixed in ApplyFunction.
        /// </summary>
        private ApiFunction FunGetInstrumentsOnSearch()
        {
            var res = new ApiFunction
            {
                Name=FUN_GETINSTRUMENTSONSEARCH,
                ExtName="GetInstrumentsOnSearch(exchange,search)",
            };

            // Index 0 defaults to MCX here, while most builders default to NFO; index 1 is the
            // search text.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "MCX",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Search",
                    Default = "NIFTY",
                    Description = "Search String. Mandatory Parameter",
                    Type = typeof(String),
                    Optional = false
                }
            };
            res.Parameters = pars;

            res.Description = "Get available instruments with info.\r\n" +
                              "Response in 'InstrumentsResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetSnapshot. Identifiers are entered as one comma-separated string, and
        /// ApplyFunction splits them into a list.
        /// </summary>
        private ApiFunction FunGetSnapshot()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETSNAPSHOT,
                ExtName= "GetSnapshot(exchange, instrumentIdentifiers, periodicity, period)",
            };
            
            // Indices: 0 exchange, 1 identifiers, 2 periodicity (PeriodicityType), 3 period
            // (Int32), 4 short flag (Boolean).
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0 is the exchange.
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifiers",
                    Default = "NIFTY-I,NIFTY-II",
                    Description = "Value of instrument identifiers, ins this modification you can use comma-separated, e.g. 'NIFTY-I,NIFTY-II,...' but function reuires 'List<string>' value",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "periodicity",
                    Default = "MINUTE",
                    Description = "[MINUTE]/[HOUR]",
                    Type = typeof(PeriodicityType),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "period",
                    Default = "1",
                    Description = "Period",
                    Type = typeof(Int32),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifiers",
                    Default = "true",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // periodicity defaults to the text "MINUTE" while Type is PeriodicityType, so it must
            // become that enum member before the cast at index 2. isShortidentifiers defaults to
            // true here, while the quote-array builders default to false.
            res.Parameters = pars;

            res.Description = "Get Snapshot data  (max. 25) as per period and periodicity in single request..\r\n" +
                              "Response in 'SnapshotResult' event.";

            return res;
        }

        /// <summary>
        /// Built with separate assignments instead of an initializer; the result is the same shape
        /// as the other builders.
        /// </summary>
        private ApiFunction FunGetLastQuoteArrayShortWithClose()
        {
            // Name is assigned outside an initializer, but it still has to equal
            // FUN_GETLASTQUOTEARRAYSHORTWITHCLOSE for dispatch to find the case.
            var res = new ApiFunction();
            res.Name = FUN_GETLASTQUOTEARRAYSHORTWITHCLOSE;
            res.ExtName = "GetLastQuoteArrayShortWithClose(exchange, instrumentIdentifiers,isShortidentifiers)";

            // The order of the three Add calls below is the index order ApplyFunction reads: 0
            // exchange, 1 identifiers, 2 flag.
            var pars = new List<Parameter>();
            pars.Add(new Parameter()
            {
                Name = "exchange",
                Default = "NFO",
                Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                Type = typeof(String),
                Optional = false
            });
            // Index 1 is one comma-separated string, split into a list only at dispatch.
            pars.Add(new Parameter()
            {
                Name = "instrumentIdentifier",
                Default = "NIFTY-I,NIFTY-II",
                Description = "Value of instrument identifiers, ins this modification you can use comma-separated, e.g. 'NIFTY-I,NIFTY-II,...' but function reuires 'List<string>' value",
                Type = typeof(String),
                Optional = false
            });
            // Index 2 defaults to false and is unboxed as Boolean by ApplyFunction.
            pars.Add(new Parameter()
            {
                Name = "isShortidentifiers",
                Default = "false",
                Description = "Use true for the ShortFormate symbols",
                Type = typeof(Boolean),
                Optional = false
            });
            // Parameters is assigned after all three Add calls, so the finished list is what gets
            // stored.
            res.Parameters = pars;

            res.Description = "Get last quotes (max. 25) as single request.\r\n" +
                              "Response in 'LastQuoteArrayResult' event.";

            return res;
        }

        /// <summary>
        /// Describes ConnectAsync. The result arrives through the connection events, not a return
        /// value.
        /// </summary>
        private ApiFunction FunConnectAsync()
        {
            var res = new ApiFunction
            {
                Name = FUN_CONNECTASYNC,
                ExtName = "ConnectAsync(host, port)",
            };

            // Index 0 is the host and index 1 the port. The port must be converted to an int
            // before the call.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // The host at index 0 is passed as text. Nothing here parses or looks it up.
                    Name = "host",
                    Default = "datafeed.example",
                    Description = "endpoint name, e.g localhost, 127.0.0.1, etc.",
                    Type = typeof(String),
                    Optional = false
                },

                new Parameter()
                {
                    Name = "port",
                    Default = "4525",
                    Description = "endpoint TCP/IP port, e.g 4525, etc.",
                    Type = typeof(Int32),
                    Optional = false
                },
            };


            // The two entries match the two reads of the FUN_CONNECTASYNC case.
            res.Parameters = pars;

            res.Description = "Use this function to establish connection to server. To heave response you should " +
                              "subscribe on 'BeginConnect', 'ConnectFailed', 'Reconnecting', 'ConnectComple' events";


            return res;
        }

        /// <summary>
        /// Has no parameters, so ApplyFunction reads nothing from parameters for it.
        /// </summary>
        private ApiFunction FunDisconnect()
        {
            // No Parameters value is set here, so the property keeps whatever value ApiFunction
            // gives it. ApplyFunction does not read it for this case.
            var res = new ApiFunction
            {
                Name = FUN_DISCONNECT,
                ExtName = "Disconnect()",
                Description = "Use this function to disconnect from data server. " +
                              "After you disconnected - you should create new client object."
            };

            return res;
        }

        /// <summary>
        /// Describes Authenticate, meant to run after the connect-complete event.
        /// </summary>
        private ApiFunction FunAuthenticate()
        {
            var res = new ApiFunction
            {
                Name = FUN_AUTHENTICATE,
                ExtName = "Authenticate(password)",
            };

            // The key defaults to empty, so the user must type it before running.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0 is the only entry the FUN_AUTHENTICATE case reads.
                    Name = "password",
                    Default = "",
                    Description = "Access key",
                    Type = typeof(String),
                    Optional = false
                }
            };
            // One entry, matching the single read at index 0.
            res.Parameters = pars;

            res.Description = "Use this function after recived answer that connection success in 'ConnectComple' event. " +
                              "To have answer about Authenticate result you should subscribe on AuthenticateResult event";

            return res;
        }

        /// <summary>
        /// Has no parameters, so parameters may be empty for this function.
        /// </summary>
        private ApiFunction FunGetExchanges()
        {
            // Like FunDisconnect, no Parameters value is set, and the FUN_GETEXCHANGES case reads
            // none.
            var res = new ApiFunction
            {
                Name=FUN_GETEXCHANGES,
                ExtName="GetExchanges()",
                Description="Get list of allowed exchanges.\r\n" +
                            "Response in 'ExchangesResult' event."
            };

            return res;
        }

        /// <summary>
        /// Describes GetHistory. The date defaults are computed when the list is built.
        /// </summary>
        private ApiFunction FunGetHistory()
        {
            string tf, tt;
            // The default window is the last ten days: from is now minus ten days, and to is now.
            var d = DateTime.Now;
            // Ten days back keeps the time of day, e.g. a build at 09:30 gives a from of 09:30 ten
            // days earlier.
            d = d.AddDays(-10);
            // Month-first format, so day 5 of month 3 renders as "03-05-yyyy". The parameter names
            // carry the same pattern so the user types dates the same way.
            tf = d.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // Now is read again, so to is marginally later than the first reading, by the time the
            // formatting took.
            d = DateTime.Now;
            tt = d.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);


            // The Name links this entry to the FUN_GETHISTORY case, whose last client argument is
            // fixed to false and has no entry here.
            var res = new ApiFunction()
            {
                Name = FUN_GETHISTORY,
                ExtName = "GetHistory(exchange, instrumentIdentifier, periodicity, period, max, from, to, requestId)",
            };



            // Eight positional entries. Index 2 must become a HistoryType and indices 5 and 6 a
            // nullable DateTime.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    // Index 0 is the exchange.
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I",
                    Description = "Value of instrument identifier",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "periodicity",
                    Default = "Day",
                    Description = "[Tick]/[Minute]/[Hour]/[Day]/[Week]/[Month], optional parameter",
                    Type = typeof(HistoryType),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "period",
                    Default = "1",
                    Description = "Numerical value 1, 2, 3..., optional parameter",
                    Type = typeof(Int32),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "max",
                    Default = "0",
                    Description = "Numerical value. Default = 0 (means all available data but if 'from' and 'to' not defined)",
                    Type = typeof(Int32),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "from (MM-dd-yyyy HH:mm:ss)",
                    Default = tf,
                    Description = "starting timestamp for called historical data",
                    Type = typeof(DateTime?),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "to (MM-dd-yyyy HH:mm:ss)",
                    Default = tt,
                    Description = "ending timestamp for called historical data",
                    Type = typeof(DateTime?),
                    Optional = true
                },
                new Parameter()
                {
                    Name = "requestId",
                    Default = "",
                    Description = "Not required string value, can be used to idenify data received in callback",
                    Type = typeof(String),
                    Optional = true
                },
            };

            // periodicity defaults to the text "Day" while Type is HistoryType, so it must become
            // that enum before the cast at index 2. The period and max defaults "1" and "0" must
            // become Int32 values, even though all three are marked Optional.
            res.Parameters = pars;

            // Only the event name in this text tells the user where the answer arrives.
            res.Description = "Get historical data.\r\n" +
                              "Response in 'HistoryOHLCResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetInstruments. Only the exchange is taken from the form.
        /// </summary>
        private ApiFunction FunGetInstruments()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETINSTRUMENTS,
                ExtName= "GetInstruments(exchange)",
            };

            // Index 0 is the exchange, defaulting to MCX.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "MCX",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                }
            };
            // One entry only; ApplyFunction reads index 0 alone for this function and fixes the
            // other client arguments.
            res.Parameters = pars;

            res.Description = "Get available instruments with info.\r\n" +
                              "Response in 'InstrumentsResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLastQuote, with exchange, identifier and short-format flag at indices 0 to
        /// 2.
        /// </summary>
        private ApiFunction FunGetLastQuote()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTE,
                ExtName = "GetLastQuote(exchange, instrumentIdentifier,isShortidentifier)",
            };

            // Index 0 exchange, index 1 identifier, index 2 the short-format flag.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I",
                    Description = "Value of instrument identifier",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifier",
                    Default = "false",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // isShortidentifier defaults to false here, while FunGetHistoryGreeks defaults its
            // flag to true.
            res.Parameters = pars;

            res.Description = "Get last quote as single request.\r\n" +
                              "Response in 'LastQuoteResult' event.";

            return res;
        }
        /// <summary>
        /// Same three parameters as GetLastQuote, answered by a different event.
        /// </summary>
        private ApiFunction FunGetLastQuoteShort()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTESHORT,
                ExtName = "GetLastQuoteShort(exchange, instrumentIdentifier,isShortidentifier)",
            };

            // Same entries and defaults as FunGetLastQuote, in the same order.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I",
                    Description = "Value of instrument identifier",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifier",
                    Default = "false",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // The order is the same as in FunGetLastQuote, which the shared casts in ApplyFunction
            // rely on.
            res.Parameters = pars;

            res.Description = "Get last quote as single request.\r\n" +
                              "Response in 'LastQuoteShortResult' event.";

            return res;
        }

        /// <summary>
        /// Same three parameters as GetLastQuote, answered with close data.
        /// </summary>
        private ApiFunction FunGetLastQuoteShortWithClose()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTESHORTWITHCLOSE,
                ExtName = "GetLastQuoteShortWithClose(exchange, instrumentIdentifier,isShortidentifier)",
            };

            // Same entries and defaults as FunGetLastQuote, in the same order.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I",
                    Description = "Value of instrument identifier",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifier",
                    Default = "false",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // The three entries match the three reads of the FUN_GETLASTQUOTESHORTWITHCLOSE case.
            res.Parameters = pars;

            res.Description = "Get last quote as single request.\r\n" +
                              "Response in 'LastQuoteShortWithCloseResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLastQuoteArray. Identifiers are entered comma-separated and split in
        /// ApplyFunction.
        /// </summary>
        private ApiFunction FunGetLastQuoteArray()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTEARRAY,
                ExtName = "GetLastQuoteArray(string exchange, instrumentIdentifiers)",
            };

            // Index 1 holds the identifiers as one comma-separated string.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I,NIFTY-II",
                    Description = "Value of instrument identifiers, ins this modification you can use comma-separated, e.g. 'NIFTY-I,NIFTY-II,...' but function reuires 'List<string>' value",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifiers",
                    Default = "false",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // The default "NIFTY-I,NIFTY-II" becomes the two entries ["NIFTY-I", "NIFTY-II"] when
            // ApplyFunction splits index 1.
            res.Parameters = pars;

            res.Description = "Get last quotes (max. 25) as single request.\r\n" +
                              "Response in 'LastQuoteArrayResult' event.";

            return res;
        }

        /// <summary>
        /// Same layout as GetLastQuoteArray: exchange, comma-separated identifiers, short flag.
        /// </summary>
        private ApiFunction FunGetLastQuoteArrayShort()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTEARRAYSHORT,
                ExtName = "GetLastQuoteArrayShort(string exchange, instrumentIdentifiers)",
            };

            // Same layout as FunGetLastQuoteArray: exchange, comma-separated identifiers, short
            // flag.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I,NIFTY-II",
                    Description = "Value of instrument identifiers, ins this modification you can use comma-separated, e.g. 'NIFTY-I,NIFTY-II,...' but function reuires 'List<string>' value",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "isShortidentifiers",
                    Default = "false",
                    Description = "Use true for the ShortFormate symbols",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // Three entries, read at indices 0, 1 and 2 by the FUN_GETLASTQUOTEARRAYSHORT case.
            res.Parameters = pars;

            res.Description = "Get last quotes (max. 25) as single request.\r\n" +
                              "Response in 'LastQuoteArrayResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLastQuoteOptionChain. Only exchange and product are taken, and the rest are
        /// passed as null.
        /// </summary>
        private ApiFunction FunGetLastQuoteOptionChain()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTEOPTIONCHAIN,
                ExtName = "GetLastQuoteOptionChain(string exchange, string product)",
            };

            // Index 0 is the exchange and index 1 the product.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "product",
                    Default = "NIFTY",
                    Description = "Product",
                    Type = typeof(String),
                    Optional = false
                }
            };
            // Two entries; the three trailing client arguments are passed as null in ApplyFunction
            // and need no entry here.
            res.Parameters = pars;

            res.Description = "Get last quotes option chain.\r\n" +
                              "Response in 'LastQuoteArrayResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLimitation, with a single Boolean at index 0.
        /// </summary>
        private ApiFunction FunGetLimitation()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLIMITATION,
                ExtName= "GetLimitation(xml)",
            };

            // The single entry is typed Boolean, and its text default "True" must become true
            // before dispatch.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "xml",
                    Default = "True",
                    Description = "True/False - but this is obsolete parameter",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // One entry, read at index 0 by the FUN_GETLIMITATION case.
            res.Parameters = pars;

            res.Description = "Get limitation.\r\n" +
                              "Response in 'LimitationResult' event.";

            return res;
        }

        /// <summary>
        /// Describes SubscribeRealtime. Setting unsubscribe to true, with the same exchange and
        /// identifier, stops an earlier subscription.
        /// </summary>
        private ApiFunction FunSubscribeRealtime()
        {
            var res = new ApiFunction
            {
                Name = FUN_SUBSCRIBEREALTIME,
                ExtName = "SubscribeRealtime(exchange, instrumentIdentifier, unsubscribe)",
            };

            // Index 0 exchange, index 1 identifier, index 2 the unsubscribe flag.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I",
                    Description = "Value of instrument identifier",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "unsubscribe",
                    Default = "False",
                    Description = "True/False - optional parameter. Use as 'True' if you need to unsubscribe.",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // The unsubscribe default "False" means an untouched form requests a subscription.
            res.Parameters = pars;

            res.Description = "Subscribe on realtime data .\r\n" +
                              "Response in 'RealtimeResult' event.";

            return res;
        }

        /// <summary>
        /// Has no parameters, so ApplyFunction calls GetServerInfo without reading parameters.
        /// </summary>
        private ApiFunction FunGetServerInfo()
        {
            // No Parameters value is set. Both list entries built from this method carry the same
            // Name and text.
            var res = new ApiFunction
            {
                Name = FUN_GETSERVERINFO,
                ExtName = "GetServerInfo()",
                Description = "Get Server info data.\r\n" +
                              "Response in 'ServerInofResult' event."
            };

            return res;
        }

        /// <summary>
        /// Describes SubscribeSnapshot, with five positional values. Periodicity must become a
        /// PeriodicityType and period an Int32.
        /// </summary>
        private ApiFunction FunSubscribeSnapshot()
        {
            var res = new ApiFunction
            {
                Name = FUN_SUBSCRIBESNAPSHOT,
                ExtName = "SubscribeSnapshot(exchange, instrumentIdentifier, periodicity, unsubscribe)",
            };

            // Five entries in the index order the FUN_SUBSCRIBESNAPSHOT case reads.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "instrumentIdentifier",
                    Default = "NIFTY-I",
                    Description = "Value of instrument identifier",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "periodicity",
                    Default = "MINUTE",
                    Description = "[MINUTE]/[HOUR]",
                    Type = typeof(PeriodicityType),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "period",
                    Default = "1",
                    Description = "Period",
                    Type = typeof(Int32),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "unsubscribe",
                    Default = "False",
                    Description = "True/False - optional parameter. Use as 'True' if you need to unsubscribe.",
                    Type = typeof(Boolean),
                    Optional = false
                }
            };
            // The period default "1" at index 3 must become an Int32 and unsubscribe "False" at
            // index 4 a bool before the unboxing casts in ApplyFunction.
            res.Parameters = pars;

            res.Description = "Subscribe on realtime snapshot data .\r\n" +
                              "Response in 'RealtimeSnapshotResult' event.";

            return res;
        }

        /// <summary>
        /// Describes GetLastQuoteOptionGreeks. The token is kept as a string and passed to the
        /// client unchanged.
        /// </summary>
        private ApiFunction FunGetLastQuoteOptionGreeks()
        {
            var res = new ApiFunction
            {
                Name = FUN_GETLASTQUOTEOPTIONGREEKS,
                ExtName = "GetLastQuoteOptionGreeks(string exchange, string Token)",
            };

            // Index 0 is the exchange and index 1 the token.
            var pars = new List<Parameter>
            {
                new Parameter()
                {
                    Name = "exchange",
                    Default = "NFO",
                    Description = "Name of supported exchange. To get list of supported exchanges you can use 'GetExchanges' function",
                    Type = typeof(String),
                    Optional = false
                },
                new Parameter()
                {
                    Name = "Token",
                    Default = "52534",
                    Description = "\tToken number of instrument",
                    Type = typeof(String),
                    Optional = false
                }
            };
            // Two entries, matching the two string reads of the FUN_GETLASTQUOTEOPTIONGREEKS case.
            res.Parameters = pars;

            res.Description = "Get last quotes option greeks.\r\n" +
                              "Response in 'LastQuoteOptionGreeksResult' event.";

            return res;
        }

    }
}
