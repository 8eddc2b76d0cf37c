/*
 * Round-trip tests for the DS_ message classes. Each test fills in a message, encodes it with
 * GetBytes, and rebuilds it through the byte-array constructor of a type, usually the same one. It
 * then compares fields, list rows, or RefState keys with what was sent. One test uses reflection
 * over every concrete QueryBase subclass to check that MsgID values do not repeat. Other tests
 * decode bytes under a different message type and expect nothing to be filled in. They also check
 * that requests echoed inside results keep their key, and that parts left unset come back null.
 * The shared fixed Time makes decoded DateTime values directly comparable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using syraVik.DataStream;
using Xunit;

namespace NimbleStream.Tests
{
    public class MessageFamilyTests
    {
        /// <summary>
        /// Has whole seconds and no milliseconds. Tests that need sub-second precision add it
        /// themselves, as EchoedRequestsKeepTheirKey does with 250 ms.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2024, 10, 25, 9, 15, 0);

        [Fact]
        public void EveryMessageHasItsOwnMsgId()
        {
            // Passing true lets Activator use non-public parameterless constructors. A concrete
            // message type with no parameterless constructor throws here and fails the test.
            var messages = typeof(QueryBase).Assembly.GetTypes()
                .Where(t => typeof(QueryBase).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (QueryBase)Activator.CreateInstance(t, true)).ToList();

            // Guards the reflection filter: an empty list would pass the duplicate check below
            // without testing anything.
            Assert.True(messages.Count > 60);
            // Groups by MsgID and collects every ID that occurs more than once, so a failure names
            // the clashing IDs.
            Assert.Empty(messages.GroupBy(m => m.MsgID).Where(g => g.Count() > 1).Select(g => g.Key));
        }

        [Fact]
        public void LookupAnswersEchoTheirRequest()
        {
            // Exchange is lowercase "nfo"; the assertion below expects it back exactly as sent,
            // unchanged by the round trip.
            var request = new DS_LookupRequest { Function = "GetStrikePrices", Exchange = "nfo", InstrumentType = "OPTIDX", Product = "NIFTY", Expiry = "31OCT2024", OptionType = "CE" };
            var sent = new DS_StrikePricesResult { Request = request, Result = new List<DS_StringType> { new DS_StringType("24900"), new DS_StringType("25000") } };

            var got = new DS_StrikePricesResult(sent.GetBytes());

            // The decoded result's key must equal the key of the request it carries, so a caller
            // can match the answer to what it asked.
            Assert.Equal(request.RefState, got.RefState);
            Assert.Equal(("nfo", "OPTIDX", "NIFTY", "31OCT2024", "CE"), (got.Request.Exchange, got.Request.InstrumentType, got.Request.Product, got.Request.Expiry, got.Request.OptionType));
            Assert.Equal(new[] { "24900", "25000" }, got.Result.Select(x => x.Value));
            // The same bytes read as a different result type must leave Result null, not misread
            // the payload as exchanges.
            Assert.Null(new DS_ExchangesResult(sent.GetBytes()).Result);

            // Mixes a bool request flag, a zero StrikePrice and a fractional HighPriceRange so
            // several field kinds cross the wire together.
            var instruments = new DS_InstrumentsOnSearchResult
            {
                Request = new DS_InstrumentsRequest { Exchange = "MCX", Search = "CRUDE", OnlyActive = true },
                Result = new List<DS_InstrumentsResultItem> { new DS_InstrumentsResultItem { Identifier = "FUTCOM_CRUDEOIL_19NOV2024", TokenNumber = "430106", StrikePrice = 0, HighPriceRange = 6500.5 } }
            };
            var gotInstruments = new DS_InstrumentsOnSearchResult(instruments.GetBytes());
            Assert.Equal(("MCX", "CRUDE", true), (gotInstruments.Request.Exchange, gotInstruments.Request.Search, gotInstruments.Request.OnlyActive));
            // 6500.5 must come back exactly, so the price is not rounded to an integer on the way.
            Assert.Equal(("430106", 6500.5), (gotInstruments.Result[0].TokenNumber, gotInstruments.Result[0].HighPriceRange));
        }

        [Fact]
        public void EchoedRequestsKeepTheirKey()
        {
            // from carries 250 ms, so the request keys below are compared with a sub-second part
            // in their times.
            var from = Time.AddMilliseconds(250);
            // Limitations is an empty list rather than null, so the key is computed from an
            // explicitly empty collection.
            var request = new DS_ExchangeSnapshotRequest { Exchange = "NFO", Periodicity = PeriodicityType.MINUTE, Period = 5, InstrumentType = "FUTIDX", From = from, To = from.AddHours(1), Limitations = new List<string>() };
            var afterMarket = new DS_ExchangeSnapshotAfterMarketRequest { Exchange = "NFO", Periodicity = PeriodicityType.MINUTE, Period = 5, InstrumentType = "FUTIDX", Date = from, Limitations = new List<string>() };
            var history = new DS_HistoryRequest { Exchange = "NFO", InstrumentIdentifier = "NIFTY-I", Periodicity = HistoryType.Minute, Period = 1, From = from, To = from.AddHours(1) };

            // The snapshot request is checked while wrapped in its result, while the after-market
            // request is decoded on its own on the next line.
            var got = new DS_ExchangeSnapshotResult(new DS_ExchangeSnapshotResult { Request = request, Result = new List<DS_ExchangeSnapshotItem>() }.GetBytes());
            var gotAfterMarket = new DS_ExchangeSnapshotAfterMarketRequest(afterMarket.GetBytes());
            var gotHistory = new DS_HistoryOHLCResult(new DS_HistoryOHLCResult { Request = history, Result = new List<DS_HistoryOHLCResultItem>() }.GetBytes());

            // Each of the three request kinds must rebuild the same key after its trip through
            // bytes.
            Assert.Equal(request.RefState, got.RefState);
            Assert.Equal(afterMarket.RefState, gotAfterMarket.RefState);
            Assert.Equal(history.RefState, gotHistory.RefState);
        }

        [Fact]
        public void QuoteArraysKeepEveryRowInOrder()
        {
            var request = new DS_LastQuoteRequest { Function = "GetLastQuoteArray", Exchange = "NFO", Instruments = new List<DS_StringType> { new DS_StringType("NIFTY-I"), new DS_StringType("NIFTY-II") }, IsShortIdentifier = true };
            // Select's index makes the prices 25000 for NIFTY-I and 25001 for NIFTY-II, so row
            // order can be read off the price.
            var quotes = new DS_LastQuoteArrayResult
            {
                Result = new[] { "NIFTY-I", "NIFTY-II" }.Select((id, i) => new DS_LastQuoteResult { Exchange = "NFO", InstrumentIdentifier = id, LastTradeTime = Time, LastTradePrice = 25000 + i, TotalQtyTraded = 100, PriceChangePercentage = -0.25, OpenInterestChange = -7, PreOpen = true }).ToList()
            };
            // A single short-with-close row checks that the bid, ask and close doubles and the
            // time stay in their own fields.
            var shortQuotes = new DS_LastQuoteArrayShortWithCloseResult { Result = new List<DS_LastQuoteShortWithCloseResult> { new DS_LastQuoteShortWithCloseResult { InstrumentIdentifier = "NIFTY-I", BuyPrice = 1.5, SellPrice = 2.5, Close = 3.5, LastTradeTime = Time } } };

            var gotRequest = new DS_LastQuoteRequest(request.GetBytes());
            var got = new DS_LastQuoteArrayResult(quotes.GetBytes()).Result.ToList();
            var gotShort = new DS_LastQuoteArrayShortWithCloseResult(shortQuotes.GetBytes()).Result.Single();

            // IsShortIdentifier and the two-element instrument list are part of what the request's
            // key must survive.
            Assert.Equal(request.RefState, gotRequest.RefState);
            Assert.Equal(new[] { "NIFTY-I", "NIFTY-II" }, got.Select(q => q.InstrumentIdentifier));
            // got[1] must be NIFTY-II with 25000 + 1 = 25001.0. The negative -0.25 and -7 check
            // that signed values keep their sign.
            Assert.Equal((25001.0, 100, -0.25, -7, true, Time), (got[1].LastTradePrice, got[1].TotalQtyTraded, got[1].PriceChangePercentage, got[1].OpenInterestChange, got[1].PreOpen, got[1].LastTradeTime));
            Assert.Equal((1.5, 2.5, 3.5, Time), (gotShort.BuyPrice, gotShort.SellPrice, gotShort.Close, gotShort.LastTradeTime));
        }

        [Fact]
        public void ChainAnswersCarryTheKeyTheCallerBuilt()
        {
            // The caller's key is built from uppercase values with Expiry explicitly null.
            var callerKey = new DS_LastQuoteOptionChainRequest { Exchange = "NFO", Product = "NIFTY", Expiry = null, OptionType = "CE", StrikePrice = "25000" }.RefState;
            // The request actually sent is lowercase and leaves Expiry unset. The assertion at 101
            // expects both to produce the same key.
            var sentRequest = new DS_LastQuoteOptionChainRequest { Exchange = "nfo", Product = "nifty", OptionType = "ce", StrikePrice = "25000" };
            var chain = new DS_LastQuoteOptionChainResult { Request = sentRequest, Result = new List<DS_LastQuoteResult> { new DS_LastQuoteResult { InstrumentIdentifier = "OPTIDX_NIFTY_31OCT2024_CE_25000" } } };
            // The greeks chain result carries only a RequestRef string made from this lowercase
            // request's key, not the request itself.
            var greeksRequest = new DS_OptionGreeksChainWithQuoteRequest { Exchange = "nfo", Product = "nifty" };
            var greeksChain = new DS_LastQuoteOptionGreeksChainResult
            {
                RequestRef = new DS_StringType(greeksRequest.RefState),
                Result = new List<DS_OptionGreeksChainWithQuoteResult> { new DS_OptionGreeksChainWithQuoteResult { InstrumentIdentifier = "X", Delta = 0.52, LastTradePrice = 110 } }
            };

            var got = new DS_LastQuoteOptionChainResult(chain.GetBytes());
            var gotGreeks = new DS_LastQuoteOptionGreeksChainResult(greeksChain.GetBytes());

            Assert.Equal(callerKey, got.RefState);
            Assert.Equal("OPTIDX_NIFTY_31OCT2024_CE_25000", got.Result.Single().InstrumentIdentifier);
            // The key read back must match one built from uppercase values. The next assertion
            // expects it to differ from an option-chain request with the same exchange and
            // product, so the request kind is part of the key.
            Assert.Equal(new DS_OptionGreeksChainWithQuoteRequest { Exchange = "NFO", Product = "NIFTY" }.RefState, gotGreeks.RefState);
            Assert.NotEqual(new DS_LastQuoteOptionChainRequest { Exchange = "NFO", Product = "NIFTY" }.RefState, gotGreeks.RefState);
            Assert.Equal((0.52, 110.0), (gotGreeks.Result[0].Delta, gotGreeks.Result[0].LastTradePrice));
        }

        [Fact]
        public void GreeksKeepTokenTimeAndEveryValue()
        {
            // ThetaVegaRatio is negative and Gamma is small (0.0007), so both sign and small
            // magnitudes are checked after decoding.
            var greeks = new DS_LastQuoteOptionGreeksResult { Exchange = "NFO", Token = "52534", Timestamp = Time, IV = 0.13, Delta = 0.5, Gamma = 0.0007, DTR = 6, ThetaVegaRatio = -1.5 };
            var array = new DS_LastQuoteArrayOptionGreeksResult { Result = new List<DS_LastQuoteOptionGreeksResult> { greeks } };

            var got = new DS_LastQuoteArrayOptionGreeksResult(array.GetBytes()).Result.Single();

            Assert.Equal(("NFO", "52534", Time), (got.Exchange, got.Token, got.Timestamp));
            // DTR is set from the integer 6 and compared as 6.0.
            Assert.Equal((0.13, 0.5, 0.0007, 6.0, -1.5), (got.IV, got.Delta, got.Gamma, got.DTR, got.ThetaVegaRatio));
        }

        [Fact]
        public void RealtimePushesDecodeOnlyUnderTheirOwnId()
        {
            var tick = new DS_RealtimeResult { Exchange = "NFO", InstrumentIdentifier = "NIFTY-I", LastTradePrice = 25010, PriceChange = 10 };
            var candle = new DS_RealtimeSnapshotResult { Exchange = "NFO", InstrumentIdentifier = "NIFTY-I", Periodicity = PeriodicityType.HOUR, Period = 1, Open = 1, Close = 2, LastTradeTime = Time };
            // Unsubscribe is true and StrikePrice is a whole number, so the assertions check that
            // the bool flag and the double value both come back.
            var subscribe = new DS_SubscribeRequest { Function = "SubscribeRealtimeOptionChain", Exchange = "NFO", InstrumentIdentifier = "NIFTY", StrikePrice = 25000, Depth = 5, Unsubscribe = true };

            var gotTick = new DS_RealtimeResult(tick.GetBytes());
            var gotCandle = new DS_RealtimeSnapshotResult(candle.GetBytes());
            var gotSubscribe = new DS_SubscribeRequest(subscribe.GetBytes());

            Assert.Equal((25010.0, 10.0), (gotTick.LastTradePrice, gotTick.PriceChange));
            // Tick bytes read as a last-quote result must leave Exchange null, so each push type
            // decodes only under its own ID.
            Assert.Null(new DS_LastQuoteResult(tick.GetBytes()).Exchange);
            Assert.Equal((PeriodicityType.HOUR, 1, 2.0, Time), (gotCandle.Periodicity, gotCandle.Period, gotCandle.Close, gotCandle.LastTradeTime));
            Assert.Equal((25000.0, 5, true), (gotSubscribe.StrikePrice, gotSubscribe.Depth, gotSubscribe.Unsubscribe));
            Assert.Equal(subscribe.RefState, gotSubscribe.RefState);
        }

        [Fact]
        public void LimitationKeepsItsFourParts()
        {
            // All four parts are filled, with one entry in each list, so each part can be checked
            // independently.
            var sent = new DS_LimitationResult
            {
                AllowedExchanges = new List<DS_AllowedExchange> { new DS_AllowedExchange { ExchangeName = "NFO", AllowedInstruments = 8, UsedInstrumentsInThisSession = new List<DS_StringType> { new DS_StringType("NIFTY-I") } } },
                AllowedFunctions = new List<DS_AllowedFunction> { new DS_AllowedFunction { FunctionName = "GetHistory", IsEnabled = true } },
                GeneralParams = new DS_GeneralParams { AllowedCallsPerHour = 3000, Enabled = true, ExpirationDate = Time },
                HistoryLimitation = new DS_HistoryLimitation { Minute_30Enabled = true, WeekEnabled = true, MaxEOD = 1000 }
            };

            var got = new DS_LimitationResult(sent.GetBytes());
            // Only GeneralParams is set here. After decoding, the unset parts must stay null, not
            // become empty objects.
            var partial = new DS_LimitationResult(new DS_LimitationResult { GeneralParams = sent.GeneralParams }.GetBytes());

            Assert.Equal(("NFO", 8, "NIFTY-I"), (got.AllowedExchanges[0].ExchangeName, got.AllowedExchanges[0].AllowedInstruments, got.AllowedExchanges[0].UsedInstrumentsInThisSession[0].Value));
            Assert.Equal(("GetHistory", true), (got.AllowedFunctions[0].FunctionName, got.AllowedFunctions[0].IsEnabled));
            Assert.Equal((3000, true, Time), (got.GeneralParams.AllowedCallsPerHour, got.GeneralParams.Enabled, got.GeneralParams.ExpirationDate));
            // Minute_20Enabled was never set and is expected to come back false next to the flags
            // that were set true.
            Assert.Equal((true, false, true, 1000), (got.HistoryLimitation.Minute_30Enabled, got.HistoryLimitation.Minute_20Enabled, got.HistoryLimitation.WeekEnabled, got.HistoryLimitation.MaxEOD));
            Assert.Null(partial.AllowedExchanges);
            Assert.Null(partial.HistoryLimitation);
            Assert.Equal(3000, partial.GeneralParams.AllowedCallsPerHour);
        }

        [Fact]
        public void MessageListsKeepExchangeAndText()
        {
            // Two list results with one row each, checking that the exchange and the text each
            // stay in their own field.
            var exchange = new DS_LastExchangeMessagesResult { Result = new List<DS_LastExchangeMessagesResultItem> { new DS_LastExchangeMessagesResultItem { Exchange = "NSE", Message = "Trading halted" } } };
            var market = new DS_LastMarketMessagesResult { Result = new List<DS_LastMarketMessagesResultItem> { new DS_LastMarketMessagesResultItem { Exchange = "NSE", MarketType = "Normal market open" } } };

            var gotExchange = new DS_LastExchangeMessagesResult(exchange.GetBytes()).Result.Single();
            var gotMarket = new DS_LastMarketMessagesResult(market.GetBytes()).Result.Single();

            Assert.Equal(("NSE", "Trading halted"), (gotExchange.Exchange, gotExchange.Message));
            Assert.Equal(("NSE", "Normal market open"), (gotMarket.Exchange, gotMarket.MarketType));
            // GetCsvLines gives a header row of the item's field names and then one comma-joined
            // row per item.
            Assert.Equal(new[] { "Exchange,Message", "NSE,Trading halted" }, exchange.GetCsvLines());
        }
    }
}
