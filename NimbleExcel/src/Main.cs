/*
 * Exposes the add-in's worksheet functions to Excel through Excel-DNA and routes each call either
 * to a shared client object or to an RTD server. Each attributed public Nimble_* method is a thin
 * wrapper that forwards to a private static helper in the implementation region. Most helpers read
 * the calling cell, check the required arguments, and write "ERR" into that cell through a queued
 * macro when a check fails; otherwise they pass the arguments and the cell reference to
 * ClientLayer and return nothing to the cell themselves. The subscription helpers instead return
 * an XlCall.RTD value from the "RtdLayer" server, so Excel refreshes the cell whenever that server
 * pushes new data. AutoOpen creates and connects ClientLayer, so it has to run before any of these
 * functions is evaluated.
 */
using System;
using System.Globalization;
using System.Linq;
using ExcelDna.Integration;
using ExcelDna.IntelliSense;

/// <summary>
/// Implementing IExcelAddIn makes Excel-DNA call AutoOpen when the add-in loads and AutoClose when
/// it unloads.
/// </summary>
public class Main : IExcelAddIn
{
    /// <summary>
    /// This is the single client shared by all the functions. It is assigned only in AutoOpen, and
    /// every helper that uses it assumes AutoOpen has already run.
    /// </summary>
    internal static NimbleClient ClientLayer { get; private set; }

    #region "General function"

    /// <summary>
    /// This is one of the few request functions that returns a value to the cell; it passes on
    /// whatever ClientLayer.GetAbout produces.
    /// </summary>
    [ExcelFunction(Description = "License Information")]
    public static object Nimble_About()
    {
        return About();
    }
    /// <summary>
    /// Returns void, so the cell gets no result from this call. The output depends on what
    /// ClientLayer does with the calling cell's reference.
    /// </summary>
    [ExcelFunction(Description = "Get list of allowed exchanges")]
    public static void Nimble_GetExchanges()
    {
        GetExchanges();
    }
    /// <summary>
    /// Excel-DNA passes an omitted int argument as 0, so leaving period blank fails the period &lt;
    /// 1 check in GetExchangeSnapshot and the cell shows "ERR".
    /// </summary>
    [ExcelFunction(Description = "Get list of last quotes from all instruments selected from specific exhange")]
    public static void Nimble_GetExchangeSnapshot([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "periodicity", Description = "(e.g Minute). [Minute]/[Hour], required parameter")] string periodicity, [ExcelArgument(Name = "period", Description = "Numerical value. Allowed for Minute: 1, 2, 5, 10, 15, 30, for Hour: 1. Required parameter")] int period, [ExcelArgument(Name = "instrumentType", Description = "Values like OPTCUR, OPTSTK, OPTSTK, OPTIDX, OPTFUT, FUTCUR, FUTIDX, FUTSTK, FUTCOM")] string instrumentType)
    {
        GetExchangeSnapshot(exchange, periodicity, period, instrumentType);
    }
    /// <summary>
    /// IsVolatile makes Excel re-evaluate this cell on every recalculation, so each recalculation
    /// issues the request again rather than only when an argument changes.
    /// </summary>
    [ExcelFunction(Description = "Get supported instrument types", IsVolatile = true)]
    public static void Nimble_GetInstrumentTypes([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")]  string exchange)
    {
        GetInstrumentTypes(exchange);
    }
    [ExcelFunction(Description = "Get supported products", IsVolatile = true)]
    public static void Nimble_GetProducts([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentType", Description = "To get list of supported instrument types you can use 'Nimble_GetInstrumentTypes' function")] string instrumentType)
    {
        GetProducts(exchange, instrumentType);
    }
    [ExcelFunction(Description = "Get available expiry dates", IsVolatile = true)]
    public static void Nimble_GetExpiryDates([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentType", Description = "To get list of supported instrument types you can use 'Nimble_GetInstrumentTypes' function")] string instrumentType, [ExcelArgument(Name = "product", Description = "To get list of supported products you can use 'Nimble_GetProducts' function")] string product)
    {
        GetExpiryDates(exchange, instrumentType, product);
    }
    [ExcelFunction(Description = "Get available strike prices", IsVolatile = true)]
    public static void Nimble_GetStrikePrices([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentType", Description = "To get list of supported instrument types you can use 'Nimble_GetInstrumentTypes' function")] string instrumentType, [ExcelArgument(Name = "product", Description = "To get list of supported products you can use 'Nimble_GetProducts' function")] string product, [ExcelArgument(Name = "expiry", Description = "To get list of available expiry dates you can use 'Nimble_GetProducts' function")] string expiry, [ExcelArgument(Name = "optionType", Description = "Spacific value like 'CE' or 'PE'")] string optionType)
    {
        GetStrikePrices(exchange, instrumentType, product, expiry, optionType);
    }
    /// <summary>
    /// max is optional in practice. An omitted or zero value is raised to 100 in GetHistory before
    /// the request is made, and an omitted isShortIdentifier arrives as false.
    /// </summary>
    [ExcelFunction(Description = "Get historical data")]
    public static void Nimble_GetHistory([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentIdentifier", Description = "Value of instrument identifier (e.g NIFTY-I). To get list of supported instruments you can use 'Nimble_Getinstruments' function")] string instrumentIdentifier, [ExcelArgument(Name = "periodicity", Description = "(e.g Day). [Tick]/[Minute]/[Hour]/[Day]/[Week]/[Month], optional parameter")] string periodicity, [ExcelArgument(Name = "period", Description = "Numerical value 1, 2, 3..., optional parameter")] int period, [ExcelArgument(Name = "max", Description = "Numerical value. Default = 0 (means max 100 records)")] int max, [ExcelArgument(Name = "isShortIdentifier", Description = "Is short identifier")] bool isShortIdentifier)
    {
        GetHistory(exchange, instrumentIdentifier, periodicity, period, max, isShortIdentifier);
    }
    [ExcelFunction(Description = "Get available instruments with info")]
    public static void Nimble_GetInstruments([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange)
    {
        GetInstruments(exchange);
    }
    /// <summary>
    /// Returns a live RTD value rather than writing to the cell through ClientLayer, so the cell
    /// updates on its own as the RTD server publishes messages for the exchange.
    /// </summary>
    [ExcelFunction(Description = "Get last exchanges message(s)", IsVolatile = true)]
    public static object Nimble_GetLastExchangesMessage([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange)
    {
        return GetLastExchangesMessage(exchange);
    }
    [ExcelFunction(Description = "Get last quote as single request")]
    public static void Nimble_GetLastQuote([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentIdentifier", Description = "Value of instrument identifier (e.g NIFTY-I). To get list of supported instruments you can use 'Nimble_Getinstruments' function")] string instrumentIdentifier)
    {
        GetLastQuote(exchange, instrumentIdentifier);
    }
    /// <summary>
    /// instrumentIdentifiers is one comma-separated string. GetLastQuoteArray splits it into a
    /// trimmed list before the list reaches the client.
    /// </summary>
    [ExcelFunction(Description = "Get last quotes (max. 25) as single request")]
    public static void Nimble_GetLastQuoteArray([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentIdentifiers", Description = "Value of instrument identifiers separated by comma (e.g 'NIFTY-I,NIFTY-II,...'). To get list of supported instruments you can use 'Nimble_Getinstruments' function")] string instrumentIdentifiers)
    {
        GetLastQuoteArray(exchange, instrumentIdentifiers);
    }
    [ExcelFunction(Description = "Get last realtime OptionChain as single request")]
    public static void Nimble_GetLastQuoteOptionChain([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "product", Description = "Value of the product")] string product, [ExcelArgument(Name = "expiry", Description = "Date untill which this instruments are valid")] string expiry, [ExcelArgument(Name = "optionType", Description = "The right of holder of instrument to buy or sell it, depending on option type")] string optionType, [ExcelArgument(Name = "strikePrice", Description = "Value of the strike price")] string strikePrice)
    {
        GetLastQuoteOptionChain(exchange, product, expiry, optionType, strikePrice);
    }
    /// <summary>
    /// fieldName is sent to the RTD server as the last topic, so one cell tracks a single field of
    /// a single instrument. Showing several fields takes one formula per field.
    /// </summary>
    [ExcelFunction(Description = "Subscribe on real-time data", IsVolatile = true)]
    public static object Nimble_SubscribeRealtime([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentIdentifier", Description = "Value of instrument identifier (e.g NIFTY-I). To get list of supported instruments you can use 'Nimble_Getinstruments' function")] string instrumentIdentifier, [ExcelArgument(Name = "fieldName", Description = "Name of data field. Allowed: 'LastTradeTime', 'LastTradePrice', 'LastTradeQty', 'BuyPrice', 'BuyQty','SellPrice', 'SellQty', 'Open', 'High', 'Low', 'Close', 'OpenInterest', 'QuotationLot', 'TotalQtyTraded', 'Value', 'PriceChange', 'PriceChangePercentage', 'OpenInterestChange'")] string fieldName)
    {
        return SubscribeRealtime(exchange, instrumentIdentifier, fieldName);
    }
    [ExcelFunction(Description = "Subscribe on snapshot data", IsVolatile = true)]
    public static object Nimble_SubscribeSnapshot([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "instrumentIdentifier", Description = "Value of instrument identifier (e.g NIFTY-I). To get list of supported instruments you can use 'Nimble_Getinstruments' function")] string instrumentIdentifier, [ExcelArgument(Name = "periodicity", Description = "(e.g Minute). [Minute]/[Hour]/[Day], required parameter")] string periodicity, [ExcelArgument(Name = "interval", Description = "Snapshot data interval")] string interval, [ExcelArgument(Name = "fieldName", Description = "Name of data field. Allowed: 'LastTradeTime', 'TradedQty', 'Open', 'High' ,'Low', 'Close', 'OpenInterest'")] string fieldName)
    {
        return SubscribeSnapshot(exchange, instrumentIdentifier, periodicity, interval, fieldName);
    }

    /// <summary>
    /// Greeks subscriptions identify the instrument by its numeric token as text, not by an
    /// instrument identifier as SubscribeRealtime does.
    /// </summary>
    [ExcelFunction(Description = "Subscribe on real-time greeks data", IsVolatile = true)]
    public static object Nimble_SubscribeRealtimeGreeks([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "token", Description = "Value of instrument token (e.g 48442)")] string token, [ExcelArgument(Name = "fieldName", Description = "Name of data field. Allowed: 'Timestamp', 'IV', 'Delta', 'Theta', 'Vega', 'Gamma', 'IVVwap', 'Vanna', 'Charm', 'Speed', 'Zomma', 'Color', 'Volga', 'Veta', 'ThetaGammaRatio', 'ThetaVegaRatio', 'DTR")] string fieldName)
    {
        return SubscribeRealtimeGreeks(exchange, token, fieldName);
    }
    [ExcelFunction(Description = "Server Info")]
    public static void Nimble_ServerInfo()
    {
        ServerInfo();
    }
    #endregion

    /// <summary>
    /// Like the other option-greeks requests, this one keys on token and writes its result through
    /// the client rather than returning it.
    /// </summary>
    [ExcelFunction(Description = "Get last quote option greeks as single request")]
    public static void Nimble_GetLastQuoteOptionGreeks([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "token", Description = "Token of instrument identifier")] string token)
    {
        GetLastQuoteOptionGreeks(exchange, token);
    }
    /// <summary>
    /// tokens follows the same comma-separated format as instrumentIdentifiers in
    /// Nimble_GetLastQuoteArray and is split the same way.
    /// </summary>
    [ExcelFunction(Description = "Get last quotes (max. 25) option greeks as single request")]
    public static void Nimble_GetLastQuoteArrayOptionGreeks([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "tokens", Description = "Value of instrument tokens separated by comma.")] string tokens)
    {
        GetLastQuoteArrayOptionGreeks(exchange, tokens);
    }
    [ExcelFunction(Description = "Get last realtime OptionChain as single request")]
    public static void Nimble_GetLastQuoteOptionGreeksChain([ExcelArgument(Name = "exchange", Description = "Name of supported exchange (e.g NFO). To get list of supported exchanges you can use 'Nimble_GetExchanges' function")] string exchange, [ExcelArgument(Name = "product", Description = "Value of the product")] string product, [ExcelArgument(Name = "expiry", Description = "Date untill which this instruments are valid")] string expiry, [ExcelArgument(Name = "optionType", Description = "The right of holder of instrument to buy or sell it, depending on option type")] string optionType, [ExcelArgument(Name = "strikePrice", Description = "Value of the strike price")] string strikePrice)
    {
        GetLastQuoteOptionGreeksChain(exchange, product, expiry, optionType, strikePrice);
    }

    #region "Function Implementation"

    /// <summary>
    /// Unlike the other helpers, this one has no argument to validate and does not throw when the
    /// caller is missing; a null reference goes to the client as is.
    /// </summary>
    static void GetExchanges()
    {
        // xlfCaller gives the reference of the cell whose formula is running. When the function is
        // not called from a worksheet cell, the result is not an ExcelReference and the cast
        // yields null.
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference;
        ClientLayer.GetExchanges(caller);
    }

    /// <summary>
    /// This is the only helper that checks a numeric argument. periodicity and instrumentType go to
    /// the client unchecked, even when they are empty.
    /// </summary>
    static void GetExchangeSnapshot(string exchange, string periodicity, int period, string instrumentType)
    {
        // A call from outside a cell has no target cell for the result, so it throws here. The
        // handler registered in AutoOpen then turns the exception into a "!EXCEPTION: ..." text
        // value.
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange) || period < 1)
        {
            // Setting a cell's value is not allowed while a worksheet function is running, so the
            // write is queued to run as a macro once Excel is free to do it. The caller is
            // captured by the lambda for that later run.
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            // The early return means the client is never called for invalid input, so the only
            // output is "ERR" in the calling cell.
            return;
        }
        // The client receives the caller reference so the data can be placed at that cell once it
        // has been fetched.
        ClientLayer.GetExchangeSnapshots(exchange, periodicity, period, instrumentType, caller);
    }

    static void GetInstrumentTypes(string exchange)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetInstrumentTypes(exchange, caller);
    }
    /// <summary>
    /// Only exchange is required here. An empty instrumentType is passed through, leaving the
    /// client to decide what it means.
    /// </summary>
    static void GetProducts(string exchange, string instrumentType)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetProducts(exchange, instrumentType, caller);
    }
    static void GetExpiryDates(string exchange, string instrumentType, string product)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetExpiryDates(exchange, instrumentType, product, caller);
    }
    /// <summary>
    /// Only exchange is checked, even though five filters are passed. expiry and optionType go to
    /// the client as the user typed them.
    /// </summary>
    static void GetStrikePrices(string exchange, string instrumentType, string product, string expiry, string optionType)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetStrikePrices(exchange, instrumentType, product, expiry, optionType, caller);
    }

    static void GetHistory(string exchange, string instrumentIdentifier, string periodicity, int period, int max, bool isShortIdentifier)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        // History needs both an exchange and an instrument, so an empty value for either one gives
        // "ERR".
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(instrumentIdentifier))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        // Zero is used as the "not given" marker for max. For example,
        // =Nimble_GetHistory("NFO","NIFTY-I","Day",1,0,FALSE) requests 100 records, while a
        // negative max is passed on unchanged.
        if (max == 0)
            max = 100;
        ClientLayer.GetHistory(exchange, instrumentIdentifier, periodicity, period, max, isShortIdentifier, caller);
    }

    static void GetInstruments(string exchange)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetInstruments(exchange, caller);
    }

    static void GetLastQuote(string exchange, string instrumentIdentifier)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(instrumentIdentifier))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetLastQuote(exchange, instrumentIdentifier, caller);
    }

    /// <summary>
    /// Splitting runs before the emptiness check, so the list is built even for inputs that are
    /// later rejected with "ERR".
    /// </summary>
    static void GetLastQuoteArray(string exchange, string instrumentIdentifiers)
    {
        // Each piece is trimmed, so "NIFTY-I, NIFTY-II" becomes ["NIFTY-I", "NIFTY-II"]. Empty
        // pieces such as the one after a trailing comma stay in the list as "".
        var instrumentsList = instrumentIdentifiers.Split(',').Select(p => p.Trim()).ToList();
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        // The check is made on the raw string rather than the list, so an input such as "," passes
        // and sends a list of two empty strings.
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(instrumentIdentifiers))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetLastQuoteArray(exchange, instrumentsList, caller);
    }

    static void GetLastQuoteOptionChain(string exchange, string product, string expiry, string optionType, string strikePrice)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        // For option chains only exchange and product are required. expiry, optionType and
        // strikePrice may be empty and are forwarded as they are.
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(product))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetLastQuoteOptionChain(exchange, product, expiry, optionType, strikePrice, caller);
    }

    static void GetLastQuoteOptionGreeks(string exchange, string token)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(token))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetLastQuoteOptionGreeks(exchange, token, caller);
    }

    static void GetLastQuoteArrayOptionGreeks(string exchange, string tokens)
    {
        // This is the same split-and-trim as GetLastQuoteArray: "48442, 48443" becomes ["48442",
        // "48443"].
        var tokensList = tokens.Split(',').Select(p => p.Trim()).ToList();
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(tokens))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetLastQuoteArrayOptionGreeks(exchange, tokensList, caller);
    }

    static void GetLastQuoteOptionGreeksChain(string exchange, string product, string expiry, string optionType, string strikePrice)
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        if (string.IsNullOrEmpty(exchange) || string.IsNullOrEmpty(product))
        {
            ExcelAsyncUtil.QueueAsMacro(() => caller.SetValue("ERR"));
            return;
        }
        ClientLayer.GetLastQuoteOptionGreeksChain(exchange, product, expiry, optionType, strikePrice, caller);
    }

    /// <summary>
    /// No input is checked because there is none, but a call from outside a cell still throws
    /// before the client is reached.
    /// </summary>
    static void ServerInfo()
    {
        ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference ?? throw new Exception();
        ClientLayer.GetServerInfo(caller);
    }

    /// <summary>
    /// These RTD helpers never call ClientLayer directly. Their data comes only from the RTD server
    /// registered as "RtdLayer".
    /// </summary>
    static object GetLastExchangesMessage(string exchange)
    {
        // A null server name means the RTD server runs locally. The topic strings that follow,
        // starting with the function name, tell the server which feed the cell wants.
        return XlCall.RTD("RtdLayer", null, "GetLastExchangesMessage", exchange);
    }

    static object SubscribeRealtime(string exchange, string instrumentIdentifier, string fieldName)
    {
        // Excel shares one RTD topic among all cells whose topic strings are identical, so two
        // cells with the same exchange, instrument and field share one subscription.
        return XlCall.RTD("RtdLayer", null, "SubscribeRealtime", exchange, instrumentIdentifier, fieldName);
    }

    static object SubscribeSnapshot(string exchange, string instrumentIdentifier, string periodicity, string interval, string fieldName)
    {
        // periodicity and interval are passed as strings without any checks, so their format is
        // decided entirely by the RTD server.
        return XlCall.RTD("RtdLayer", null, "SubscribeSnapshot", exchange, instrumentIdentifier, periodicity, interval, fieldName);
    }

    static object SubscribeRealtimeGreeks(string exchange, string token, string fieldName)
    {
        // The topic order is function name, exchange, token, then field, and the server has to
        // read the topics in that order.
        return XlCall.RTD("RtdLayer", null, "SubscribeRealtimeGreeks", exchange, token, fieldName);
    }

    /// <summary>
    /// This depends on ClientLayer being non-null, which holds only after AutoOpen has run.
    /// </summary>
    static object About()
    {
        return ClientLayer.GetAbout();
    }
    #endregion

    /// <summary>
    /// Excel-DNA calls this when the add-in is unloaded or Excel shuts down.
    /// </summary>
    public void AutoClose()
    {
        // AutoOpen creates the client, so Disconnect is only reached on a client that AutoOpen set
        // up; the instance is kept so a later AutoOpen reuses it and connects it again.
        ClientLayer.Disconnect();
    }
    public void AutoOpen()
    {
        // AutoOpen can run again when the add-in is reloaded in the same process; the null check
        // keeps a single client, and Connect replaces its connection instead of opening a second.
        if (ClientLayer == null)
        {
            ClientLayer = new NimbleClient();
        }
        // Connect is called on every open, whether the client was just created or kept from an
        // earlier load.
        ClientLayer.Connect();
        // Registering the IntelliSense server lets Excel show the ExcelFunction and ExcelArgument
        // descriptions above as tips while a formula is being typed.
        ExcelDna.IntelliSense.IntelliSenseServer.Register();
        // Any exception that escapes a worksheet function, including the throws on a missing
        // caller, is shown in its cell as "!EXCEPTION: " followed by the full exception text.
        // Invariant culture keeps that text free of locale formatting.
        ExcelIntegration.RegisterUnhandledExceptionHandler(ex => string.Format(CultureInfo.InvariantCulture, "!EXCEPTION: {0}", ex.ToString()));
    }
}
