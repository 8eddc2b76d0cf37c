// Stand-in data-feed server: the recorded market it serves. Every answer is computed here from the
// CSV files in data/ and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using syraVik.DataStream;

namespace DataFeedServer
{
    public class Tick
    {
        public DateTime Time;
        public double Price, BuyPrice, SellPrice;
        public int Qty, BuyQty, SellQty, OpenInterest;
    }

    public class Instrument
    {
        public string Exchange, Identifier, ShortIdentifier, Token, InstrumentType, Product, Name, Expiry, OptionType, IndexName, PriceQuotationUnit;
        public double StrikePrice, LowPriceRange, HighPriceRange;
        public int QuotationLot;
        public List<Tick> Ticks = new List<Tick>();
        public List<DS_HistoryGreeksResultItem> Greeks = new List<DS_HistoryGreeksResultItem>();

        public string Id(bool isShort) { return isShort ? ShortIdentifier : Identifier; }

        /// <summary>The ticks of the last recorded day, which the realtime pushes replay.</summary>
        public List<Tick> LastDay { get { return Ticks.Where(t => t.Time.Date == Ticks.Last().Time.Date).ToList(); } }
    }

    /// <summary>
    /// The recording, with its times moved by whole days so that its last day is today.
    /// </summary>
    public class MarketData
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public List<Instrument> Instruments = new List<Instrument>();
        public List<(string Exchange, string Kind, DateTime Time, string Text)> Messages = new List<(string, string, DateTime, string)>();
        public Dictionary<string, string> Limits = new Dictionary<string, string>();

        public static MarketData Load(string folder)
        {
            var data = new MarketData();
            foreach (var r in Rows(folder, "instruments.csv"))
                data.Instruments.Add(new Instrument
                {
                    Exchange = r[0], Identifier = r[1], ShortIdentifier = r[2], Token = r[3], InstrumentType = r[4], Product = r[5], Name = r[6],
                    Expiry = r[7], OptionType = r[8], StrikePrice = Num(r[9]), QuotationLot = (int)Num(r[10]), IndexName = r[11],
                    PriceQuotationUnit = r[12], LowPriceRange = Num(r[13]), HighPriceRange = Num(r[14])
                });
            var ticks = Rows(folder, "ticks.csv").ToList();
            var shift = DateTime.Today - ticks.Max(r => Time(r[1])).Date;
            foreach (var r in ticks)
                data.Instruments.First(i => i.Token == r[0]).Ticks.Add(new Tick
                {
                    Time = Time(r[1]) + shift, Price = Num(r[2]), Qty = (int)Num(r[3]), BuyPrice = Num(r[4]), BuyQty = (int)Num(r[5]),
                    SellPrice = Num(r[6]), SellQty = (int)Num(r[7]), OpenInterest = (int)Num(r[8])
                });
            foreach (var r in Rows(folder, "greeks.csv"))
            {
                var v = r.Skip(2).Select(Num).ToArray();
                data.Instruments.First(i => i.Token == r[0]).Greeks.Add(new DS_HistoryGreeksResultItem
                {
                    Token = r[0], Timestamp = Time(r[1]) + shift, IV = v[0], Delta = v[1], Theta = v[2], Vega = v[3], Gamma = v[4], IVVwap = v[5], Vanna = v[6],
                    Charm = v[7], Speed = v[8], Zomma = v[9], Color = v[10], Volga = v[11], Veta = v[12], ThetaGammaRatio = v[13], ThetaVegaRatio = v[14], DTR = v[15]
                });
            }
            foreach (var r in Rows(folder, "messages.csv"))
                data.Messages.Add((r[0], r[1], Time(r[2]) + shift, r[3]));
            foreach (var r in Rows(folder, "limitation.csv"))
                data.Limits[r[0]] = r[1];
            return data;
        }

        public IEnumerable<Instrument> OnExchange(string exchange)
        {
            return Instruments.Where(i => Same(i.Exchange, exchange));
        }

        public Instrument Find(string exchange, string identifier, bool isShort)
        {
            return OnExchange(exchange).FirstOrDefault(i => Same(i.Id(isShort), identifier));
        }

        public Instrument FindToken(string exchange, string token)
        {
            return OnExchange(exchange).FirstOrDefault(i => i.Greeks.Count > 0 && Same(i.Token, token));
        }

        /// <summary>
        /// The options of a product that pass the filters; a blank filter passes everything.
        /// </summary>
        public List<Instrument> Options(string exchange, string product, string expiry, string optionType)
        {
            return OnExchange(exchange).Where(i => i.InstrumentType.StartsWith("OPT") && Same(i.Product, product) && Pass(expiry, i.Expiry) && Pass(optionType, i.OptionType))
                .OrderBy(i => i.StrikePrice).ThenBy(i => i.OptionType).ToList();
        }

        /// <summary>
        /// The quote after the step-th tick of the last day (the last tick for a negative step,
        /// cycling past the end): day open, high and low so far, the previous day's last price as
        /// Close and the changes against it.
        /// </summary>
        public T Quote<T>(Instrument instrument, int step, bool isShort) where T : DS_LastQuoteResult, new()
        {
            var day = instrument.LastDay;
            var upTo = day.Take(step < 0 ? day.Count : step % day.Count + 1).ToList();
            var last = upTo.Last();
            var before = instrument.Ticks.LastOrDefault(t => t.Time < day[0].Time) ?? day[0];
            var qty = upTo.Sum(t => t.Qty);
            var value = upTo.Sum(t => t.Price * t.Qty);
            return new T
            {
                Exchange = instrument.Exchange, InstrumentIdentifier = instrument.Id(isShort), LastTradeTime = last.Time, ServerTime = DateTime.Now,
                LastTradePrice = last.Price, LastTradeQty = last.Qty, BuyPrice = last.BuyPrice, BuyQty = last.BuyQty, SellPrice = last.SellPrice, SellQty = last.SellQty,
                Open = upTo[0].Price, High = upTo.Max(t => t.Price), Low = upTo.Min(t => t.Price), Close = before.Price, OpenInterest = last.OpenInterest,
                QuotationLot = instrument.QuotationLot, TotalQtyTraded = qty, Value = Math.Round(value, 2), AverageTradedPrice = qty == 0 ? 0 : Math.Round(value / qty, 2),
                PriceChange = Math.Round(last.Price - before.Price, 2), PriceChangePercentage = Math.Round((last.Price - before.Price) * 100 / before.Price, 2),
                OpenInterestChange = last.OpenInterest - before.OpenInterest
            };
        }

        /// <summary>
        /// The greeks of the step-th recorded row of the last day (the last row for a negative step).
        /// </summary>
        public T Greeks<T>(Instrument instrument, int step) where T : DS_LastQuoteOptionGreeksResult, new()
        {
            var day = instrument.Greeks.Where(g => g.Timestamp.Date == instrument.Greeks.Last().Timestamp.Date).ToList();
            var g0 = step < 0 ? day.Last() : day[step % day.Count];
            return new T
            {
                Exchange = instrument.Exchange, Token = instrument.Token, Timestamp = g0.Timestamp, IV = g0.IV, Delta = g0.Delta, Theta = g0.Theta, Vega = g0.Vega,
                Gamma = g0.Gamma, IVVwap = g0.IVVwap, Vanna = g0.Vanna, Charm = g0.Charm, Speed = g0.Speed, Zomma = g0.Zomma, Color = g0.Color, Volga = g0.Volga,
                Veta = g0.Veta, ThetaGammaRatio = g0.ThetaGammaRatio, ThetaVegaRatio = g0.ThetaVegaRatio, DTR = g0.DTR
            };
        }

        public DS_OptionGreeksChainWithQuoteResult ChainRow(Instrument instrument, int step)
        {
            var q = Quote<DS_LastQuoteResult>(instrument, step, false);
            var g = Greeks<DS_LastQuoteOptionGreeksResult>(instrument, step);
            return new DS_OptionGreeksChainWithQuoteResult
            {
                Exchange = q.Exchange, InstrumentIdentifier = q.InstrumentIdentifier, LastTradeTime = q.LastTradeTime, AverageTradedPrice = q.AverageTradedPrice,
                BuyPrice = q.BuyPrice, BuyQty = q.BuyQty, Close = q.Close, High = q.High, Low = q.Low, LastTradePrice = q.LastTradePrice, LastTradeQty = q.LastTradeQty,
                Open = q.Open, OpenInterest = q.OpenInterest, QuotationLot = q.QuotationLot, SellPrice = q.SellPrice, SellQty = q.SellQty, TotalQtyTraded = q.TotalQtyTraded,
                Value = q.Value, PriceChange = q.PriceChange, PriceChangePercentage = q.PriceChangePercentage, OpenInterestChange = q.OpenInterestChange,
                IV = g.IV, Delta = g.Delta, Theta = g.Theta, Vega = g.Vega, Gamma = g.Gamma, IVVwap = g.IVVwap, Vanna = g.Vanna, Charm = g.Charm, Speed = g.Speed,
                Zomma = g.Zomma, Color = g.Color, Volga = g.Volga, Veta = g.Veta, ThetaGammaRatio = g.ThetaGammaRatio, ThetaVegaRatio = g.ThetaVegaRatio, DTR = g.DTR
            };
        }

        /// <summary>
        /// Candles of period units (minutes, hours, days, weeks or months) made from the ticks, oldest
        /// first, each stamped with its start.
        /// </summary>
        public static List<DS_HistoryOHLCResultItem> Candles(Instrument instrument, IEnumerable<Tick> ticks, HistoryType type, int period)
        {
            return ticks.GroupBy(t => Bucket(t.Time, type, Math.Max(period, 1))).Select(g => new DS_HistoryOHLCResultItem
            {
                LastTradeTime = g.Key, QuotationLot = instrument.QuotationLot, TradedQty = g.Sum(t => t.Qty), OpenInterest = g.Last().OpenInterest,
                Open = g.First().Price, High = g.Max(t => t.Price), Low = g.Min(t => t.Price), Close = g.Last().Price
            }).ToList();
        }

        public static HistoryType ToHistoryType(PeriodicityType periodicity)
        {
            return periodicity == PeriodicityType.HOUR ? HistoryType.Hour : periodicity == PeriodicityType.DAY ? HistoryType.Day : HistoryType.Minute;
        }

        public static DateTime Bucket(DateTime time, HistoryType type, int period)
        {
            switch (type)
            {
                case HistoryType.Minute: return time.Date.AddMinutes((int)time.TimeOfDay.TotalMinutes / period * period);
                case HistoryType.Hour: return time.Date.AddHours(time.Hour / period * period);
                case HistoryType.Week: return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
                case HistoryType.Month: return new DateTime(time.Year, time.Month, 1);
                default: return time.Date;
            }
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public static bool Pass(string filter, string value)
        {
            return string.IsNullOrWhiteSpace(filter) || Same(filter, value);
        }

        private static IEnumerable<string[]> Rows(string folder, string file)
        {
            return File.ReadAllLines(Path.Combine(folder, file)).Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(','));
        }

        private static double Num(string value)
        {
            return double.Parse(value, Inv);
        }

        private static DateTime Time(string value)
        {
            return DateTime.ParseExact(value, "MM/dd/yyyy HH:mm:ss", Inv);
        }
    }
}
