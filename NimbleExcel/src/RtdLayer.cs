/*
 * Links Excel RTD formula cells to a streaming market-data client. ConnectData builds a
 * dash-joined key from a cell's formula arguments and stores the cell's topic under that key,
 * upper-cased, in Topics. It then asks Main.ClientLayer to subscribe, passing this server. The
 * Update*Result methods receive incoming results, rebuild the same keys from the result's fields
 * and push each value to every topic stored under them. When a result finds no live topic for any
 * of its keys, the matching unsubscribe on the client layer is called; DisconnectData and
 * ServerTerminate remove topics.
 */
using ExcelDna.Integration;
using ExcelDna.Integration.Rtd;
using Helpers;
using syraVik.DataStream;
using System.Collections.Generic;
using System.Globalization;

public sealed class RtdLayer : ExcelRtdServer
{
    /// <summary>
    /// Guards every read and change of Topics. UpdateData holds it only while copying a key's list,
    /// so cell updates run outside the lock.
    /// </summary>
    private readonly object _locker = new object();

    /// <summary>
    /// Several cells with the same formula arguments share one list, and a key stays in place after
    /// its last topic is removed.
    /// </summary>
    public Dictionary<string, List<Topic>> Topics { get; } = new Dictionary<string, List<Topic>>();

    public void UpdateMarketMessageResult(DS_LastMarketMessagesResultItem value)
    {
        // Matches the two-part key built in ConnectData; the cell receives the item's MarketType.
        var key = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", "GetLastMarketMessage", value.Exchange);

        var success = UpdateData(key, value.MarketType);

        if (!success)
        {
            // Unlike the realtime, snapshot and Greeks handlers, this calls UnsubscribeRtd with
            // the whole server rather than a request-specific unsubscribe.
            Main.ClientLayer.UnsubscribeRtd(this);
        }
    }

    public void UpdateExchangesMessageResult(DS_LastExchangeMessagesResultItem value)
    {
        var key = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", "GetLastExchangesMessage", value.Exchange);

        var success = UpdateData(key, value.Message);

        if (!success)
        {
            Main.ClientLayer.UnsubscribeRtd(this);
        }
    }

    public void UpdateRealtimeResult(DS_RealtimeResult value)
    {
        // InstrumentIdentifier must equal the instrument argument, args[2], that the formula
        // passed to ConnectData, or no field key matches.
        var requestKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}", "SubscribeRealtime", value.Exchange, value.InstrumentIdentifier);

        // The non-short-circuit | makes every field update run, so each subscribed cell gets its
        // value, and success is true if any field key has a live topic. For example, if a sheet
        // watches only BuyPrice, that call returns true and the other eighteen return false, so
        // the subscription is kept.
        var success = UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.BuyPrice), value.BuyPrice) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.BuyQty), value.BuyQty) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.Close), value.Close) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.High), value.High) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.LastTradePrice), value.LastTradePrice) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.LastTradeQty), value.LastTradeQty) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.LastTradeTime), value.LastTradeTime) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.Low), value.Low) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.Open), value.Open) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.OpenInterest), value.OpenInterest) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.QuotationLot), value.QuotationLot) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.SellPrice), value.SellPrice) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.SellQty), value.SellQty) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.TotalQtyTraded), value.TotalQtyTraded) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.Value), value.Value) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.PriceChange), value.PriceChange) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.PriceChangePercentage), value.PriceChangePercentage) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.AverageTradedPrice), value.AverageTradedPrice) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, RealTimeFields.OpenInterestChange), value.OpenInterestChange);

        if (!success)
        {
            // Reached only when none of the nineteen field keys has a live topic, such as after
            // every cell for this instrument has been removed.
            Main.ClientLayer.UnsubscribeRealtime(value.Exchange, value.InstrumentIdentifier, this);
        }
    }

    /// <summary>
    /// mainKey must equal the first five formula arguments joined by '-', as ConnectData builds
    /// them, or no snapshot cell will match.
    /// </summary>
    public void UpdateRealtimeSnapshotResult(DS_RealtimeSnapshotResult value, string mainKey)
    {
        // Uses the same any-field rule as the realtime handler, applied to seven snapshot fields.
        var success = UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.TradedQty), value.TradedQty) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.Close), value.Close) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.High), value.High) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.LastTradeTime), value.LastTradeTime) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.Low), value.Low) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.Open), value.Open) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", mainKey, SnapshotFields.OpenInterest), value.OpenInterest);

        if (!success)
        {
            // The unsubscribe identifies the snapshot by exchange, instrument, periodicity and
            // period taken from the result, not from mainKey.
            Main.ClientLayer.UnsubscribeRealtimeSnapshot(value.Exchange, value.InstrumentIdentifier, value.Periodicity, value.Period, this);
        }
    }

    public void UpdateRealtimeGreeksResult(DS_RealtimeGreeksResult value)
    {
        // Token is the instrument part here, so a Greeks formula's args[2] must be that token.
        var requestKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}", "SubscribeRealtimeGreeks", value.Exchange, value.Token);

        // Pushes all seventeen Greek fields under the same non-short-circuit any-field rule.
        var success = UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Timestamp), value.Timestamp) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.IV), value.IV) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Delta), value.Delta) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Theta), value.Theta) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Vega), value.Vega) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Gamma), value.Gamma) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.IVVwap), value.IVVwap) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Vanna), value.Vanna) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Charm), value.Charm) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Speed), value.Speed) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Zomma), value.Zomma) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Color), value.Color) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Volga), value.Volga) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.Veta), value.Veta) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.ThetaGammaRatio), value.ThetaGammaRatio) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.ThetaVegaRatio), value.ThetaVegaRatio) |
                      UpdateData(string.Format(CultureInfo.InvariantCulture, "{0}-{1}", requestKey, GreeksFields.DTR), value.DTR);

        if (!success)
        {
            Main.ClientLayer.UnsubscribeRealtimeGreeks(value.Exchange, value.Token, this);
        }
    }

    protected override bool ServerStart()
    {
        // Nothing is set up at start; each subscription begins per cell in ConnectData.
        return true;
    }

    protected override void ServerTerminate()
    {
        // Topics are cleared before unsubscribing, so any update arriving afterwards finds no key
        // and reaches no cell.
        lock (this._locker)
        {
            this.Topics.Clear();
        }

        Main.ClientLayer.UnsubscribeRtd(this);
    }

    protected override object ConnectData(Topic topic, IList<string> args, ref bool newValues)
    {
        // args[0] selects the request. The formula must supply at least as many arguments as that
        // case reads, or indexing throws.
        var methodName = args[0];

        switch (methodName)
        {
            case "SubscribeRealtime":
                // The key is method, exchange, instrument and field. The field, args[3], is not
                // sent to the client; it only selects which pushed value reaches this cell.
                var subscribeRealtimeKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}", args[0], args[1], args[2], args[3]);
                // The topic is registered before subscribing, because an update that arrived first
                // would find no topic and trigger an unsubscribe.
                this.InsertTopic(subscribeRealtimeKey, topic);

                var subscribeRealtimeResponse = Main.ClientLayer.SubscribeRealtime(args[1], args[2], this);

                // The cell first shows whatever the client layer returns until pushed data
                // overwrites it.
                topic.UpdateValue(subscribeRealtimeResponse);
                break;

            case "SubscribeSnapshot":
                // The key has six parts: method, exchange, instrument, periodicity, period and
                // field. The first five must equal the mainKey later passed to
                // UpdateRealtimeSnapshotResult.
                var subscribeSnapshotKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}-{4}-{5}", args[0], args[1], args[2], args[3], args[4], args[5]);
                this.InsertTopic(subscribeSnapshotKey, topic);

                var subscribeSnapshotResponse = Main.ClientLayer.SubscribeSnapshot(args[1], args[2], args[3], args[4], this);

                topic.UpdateValue(subscribeSnapshotResponse);
                break;

            case "SubscribeRealtimeGreeks":
                // Four parts like the realtime key, with args[2] being the token that
                // UpdateRealtimeGreeksResult uses.
                var subscribeRealtimeGreeksKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}-{3}", args[0], args[1], args[2], args[3]);
                this.InsertTopic(subscribeRealtimeGreeksKey, topic);

                var subscribeRealtimeGreeksResponse = Main.ClientLayer.SubscribeRealtimeGreeks(args[1], args[2], this);

                topic.UpdateValue(subscribeRealtimeGreeksResponse);
                break;

            case "GetLastExchangesMessage":
                // Two parts, method and exchange, so every cell asking for the same exchange
                // shares one topic list.
                var getLastExchangesMessageKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", args[0], args[1]);
                this.InsertTopic(getLastExchangesMessageKey, topic);

                var getLastExchangesMessageResponse = Main.ClientLayer.GetLastExchangesMessage(args[1], this);

                topic.UpdateValue(getLastExchangesMessageResponse);
                break;

            case "GetLastMarketMessage":
                var getLastMarketMessageKey = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", args[0], args[1]);
                this.InsertTopic(getLastMarketMessageKey, topic);

                var getLastMarketMessageResponse = Main.ClientLayer.GetLastMarketMessage(args[1], this);

                topic.UpdateValue(getLastMarketMessageResponse);
                break;
        }

        // Every branch reaches this #N/A return, including unknown method names, which register
        // nothing. Known requests have already pushed the client's response through
        // topic.UpdateValue.
        return ExcelErrorUtil.ToComError(ExcelError.ExcelErrorNA);
    }

    protected override void DisconnectData(Topic topic)
    {
        lock (this._locker)
        {
            // Scans every key because Topics is indexed by request key, not by topic. The first
            // list holding the topic loses it and the scan stops; a now-empty list stays under its
            // key, and UpdateData then reports false for it.
            foreach (var key in this.Topics.Keys)
            {
                if (this.Topics[key].Contains(topic))
                {
                    this.Topics[key].Remove(topic);
                    return;
                }
            }
        }
    }

    private void InsertTopic(string key, Topic value)
    {
        // Upper-casing here and in UpdateData makes formula arguments match pushed keys regardless
        // of case. For example, "subscriberealtime-ex-abc-buyprice" matches the pushed
        // "SubscribeRealtime-ex-abc-BuyPrice".
        key = key.ToUpper();

        lock (this._locker)
        {
            if (!this.Topics.ContainsKey(key))
            {
                this.Topics.Add(key, new List<Topic>());
            }

            this.Topics[key].Add(value);
        }
    }

    private bool UpdateData(string key, object value)
    {
        key = key.ToUpper();

        var result = false;
        List<Topic> topics = null;

        lock (this._locker)
        {
            if (this.Topics.ContainsKey(key))
            {
                // The list is copied under the lock and updated outside it, so InsertTopic or
                // DisconnectData changing the list cannot disturb the loop below.
                topics = new List<Topic>(this.Topics[key]);
            }
        }

        // A key with an empty list counts as having no subscriber and returns false, the same as a
        // missing key.
        if (topics != null && topics.Count > 0)
        {
            result = true;

            foreach (var topic in topics)
            {
                topic.UpdateValue(value);
            }
        }

        return result;
    }
}
