/*
 * Defines the message classes for historical OHLC candles, historical ticks, historical option
 * greeks, last-candle snapshots, exchange-wide snapshots and after-market snapshots, each with a
 * message id that names its packet. Every class can be built from received bytes through
 * Factory.GetPacketBody and a BytesReader, and can be written back through BytesWriter and
 * Factory.CompletePacket, with fields read in the same order they are written. Result classes hold
 * the request they answer as one block and their items as a second nested block, and most also
 * expose CSV lines. RefState gives each request a text key, and each result reports the key of its
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace syraVik.DataStream
{
#region History OHLC / Candlestick
    /// <summary>
    /// Response to a history request carrying OHLC candles: block 0 holds the echoed
    /// DS_HistoryRequest and block 1 holds the list of candle items.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryOHLCResult : QueryBase
    {
        /// <summary>
        /// Message id checked when a packet is opened and stamped when one is completed, so it must
        /// stay distinct from the ids of the other message classes.
        /// </summary>
        public override byte MsgID { get { return 17; } }
        /// <summary>
        /// Reports the key of the echoed request so a caller can match this response to the request
        /// it sent, and gives an empty string when no request was decoded.
        /// </summary>
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_HistoryRequest Request { get; set; }
        public List<DS_HistoryOHLCResultItem> Result { get; set; }

        public DS_HistoryOHLCResult() { }

        /// <summary>
        /// When the packet body cannot be opened, every property keeps its default and Result stays
        /// null. Otherwise Result is at least an empty list, even if the body held no item block.
        /// </summary>
        public DS_HistoryOHLCResult(byte[] value, byte[] AES_key = null)
        {
            // The constructor and GetBytes pass the same flag (true) for this container, so a
            // change to the flag must be made in both places.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                // Splits the body into its top-level blocks: index 0 is the request and index 1 is
                // the nested item block.
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    Request = new DS_HistoryRequest(datas[0]);

                // Created before the count check, so a body that has only a request block still
                // yields an empty list rather than null.
                Result = new List<DS_HistoryOHLCResultItem>();
                if (datas.Count > 1)
                {
                    // The second block is itself a block list with one entry per candle, and each
                    // entry is a full item packet that DS_HistoryOHLCResultItem opens on its own.
                    datas = Factory.GetBlockPackages(datas[1]);
                    foreach (var item in datas)
                        Result.Add(new DS_HistoryOHLCResultItem(item));
                }
            }
        }

        /// <summary>
        /// Request must be set before this is called, because its GetBytes is invoked directly.
        /// Block order here must match the constructor, which reads the request first and the items
        /// second.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            byte[] results = new byte[0];

            results = BytesWriter.InsertBytes(Request.GetBytes(), results);
            // Factory.GetBytesBlock packs each item's own packet into one block, which the
            // constructor later splits again with GetBlockPackages.
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock<DS_HistoryOHLCResultItem>(Result), results);

            // The AES_key is applied only to the outer packet. Item packets inside the block are
            // produced by their own GetBytes without a key.
            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }

        /// <summary>
        /// Delegates to the base-class overload that takes the item list, so the CSV output follows
        /// the candle items.
        /// </summary>
        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }

    /// <summary>
    /// One candle. Its packet body is a flat sequence of a time string, three Int32 counts and four
    /// doubles (open, high, low, close).
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryOHLCResultItem : QueryBase
    {
        public override byte MsgID { get { return 18; } }
        public override string RefState { get { return string.Empty; } }
        public DateTime LastTradeTime { get; set; }
        public int QuotationLot { get; set; }
        public int TradedQty { get; set; }
        public int OpenInterest { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }

        public DS_HistoryOHLCResultItem() { }

        /// <summary>
        /// Fields are read strictly in the order GetBytes writes them. Inserting or reordering a
        /// field on one side shifts every later value on the other side.
        /// </summary>
        public DS_HistoryOHLCResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                // The time travels as text rather than ticks, so it goes through
                // Factory.ParseDateSpec before it is stored.
                LastTradeTime = Factory.ParseDateSpec(buffer.GetString());
                QuotationLot = buffer.GetInt32();
                TradedQty = buffer.GetInt32();
                OpenInterest = buffer.GetInt32();
                Open = buffer.GetDouble();
                High = buffer.GetDouble();
                Low = buffer.GetDouble();
                Close = buffer.GetDouble();
            }
        }

        /// <summary>
        /// Mirrors the decoding constructor field by field, using the flag false that item packets
        /// use on both sides.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            // The invariant-culture "M/d/yyyy h:mm:ss tt" text keeps whole seconds only. For
            // example, a time of 9:15:30.750 is written as "9:15:30 AM", so sub-second precision
            // does not survive a round trip.
            bytes.SetData(LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(QuotationLot);
            bytes.SetData(TradedQty);
            bytes.SetData(OpenInterest);
            bytes.SetData(Open);
            bytes.SetData(High);
            bytes.SetData(Low);
            bytes.SetData(Close);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }

        /// <summary>
        /// Returns exactly two lines: a header line and one value line with the columns in the same
        /// order.
        /// </summary>
        public override string[] GetCsvLines()
        {
            var records = new List<string>();
            records.Add(string.Join(",", "LastTradeTime", "QuotationLot", "TradedQty", "OpenInterest", "Open", "High", "Low", "Close"));
            // The CSV date uses the base-class _culture, while the wire text uses
            // InvariantCulture, so the CSV text can differ from the packet text for the same
            // value.
            records.Add(string.Join(",", LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", _culture), QuotationLot, TradedQty, OpenInterest, Open, High, Low, Close));
            return records.ToArray();
        }
    }

    #endregion

    #region History Ticks
    /// <summary>
    /// Response to a history request carrying ticks. It has the same two-block layout as the OHLC
    /// result (request in block 0, nested tick items in block 1) but uses its own message id.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryTickResult : QueryBase
    {
        public override byte MsgID { get { return 19; } }
        /// <summary>
        /// Reports the echoed request's key for matching, or an empty string when no request block
        /// was decoded.
        /// </summary>
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_HistoryRequest Request { get; set; }
        public List<DS_HistoryTickResultItem> Result { get; set; }

        public DS_HistoryTickResult() { }

        /// <summary>
        /// A body that cannot be opened leaves Result null. A body without an item block gives an
        /// empty list.
        /// </summary>
        public DS_HistoryTickResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    Request = new DS_HistoryRequest(datas[0]);

                Result = new List<DS_HistoryTickResultItem>();
                if (datas.Count > 1)
                {
                    // Each entry of the nested block is a complete tick item packet, opened with
                    // that item's own message id.
                    datas = Factory.GetBlockPackages(datas[1]);
                    foreach (var item in datas)
                        Result.Add(new DS_HistoryTickResultItem(item));
                }
            }
        }

        /// <summary>
        /// Request must be non-null here. The request block is written first and the items second,
        /// matching the order the constructor reads them.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            byte[] results = new byte[0];

            results = BytesWriter.InsertBytes(Request.GetBytes(), results);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock<DS_HistoryTickResultItem>(Result), results);

            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }

    /// <summary>
    /// One tick: its time and price, then quotation lot, traded quantity, open interest and the
    /// best buy and sell price and quantity, all in a fixed field order.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryTickResultItem : QueryBase
    {
        public override byte MsgID { get { return 20; } }

        /// <summary>
        /// Get-only with no initializer, and not assigned anywhere in this class, so it reads as
        /// null.
        /// </summary>
        public override string RefState { get; }

        /// <summary>
        /// Traded time.
        /// </summary>
        public DateTime LastTradeTime { get; set; }

        /// <summary>
        /// Traded price.
        /// </summary>
        public double LastTradePrice { get; set; }

        /// <summary>
        /// Minimum change. For example: 0.25, 0.05, 0.01
        /// </summary>
        public int QuotationLot { get; set; }

        /// <summary>
        /// Total recorded volume.
        /// </summary>
        public int TradedQty { get; set; }

        /// <summary>
        /// Open interest (Available for futures and options).
        /// </summary>
        public int OpenInterest { get; set; }

        /// <summary>
        /// Buy price (Available when orderbook information is available).
        /// </summary>
        public double BuyPrice { get; set; }

        /// <summary>
        /// Buy quantity (Available when orderbook information is available).
        /// </summary>
        public int BuyQty { get; set; }

        /// <summary>
        /// Sell price (Available when orderbook information is available).
        /// </summary>
        public double SellPrice { get; set; }

        /// <summary>
        /// Sell quantity (Available when orderbook information is available).
        /// </summary>
        public int SellQty { get; set; }

        public DS_HistoryTickResultItem() { }

        /// <summary>
        /// Reads the time string, the last price, three Int32 values, then price and quantity for
        /// buy and for sell, in the order GetBytes writes them.
        /// </summary>
        public DS_HistoryTickResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                LastTradeTime = Factory.ParseDateSpec(buffer.GetString());
                LastTradePrice = buffer.GetDouble();
                QuotationLot = buffer.GetInt32();
                TradedQty = buffer.GetInt32();
                OpenInterest = buffer.GetInt32();
                BuyPrice = buffer.GetDouble();
                BuyQty = buffer.GetInt32();
                SellPrice = buffer.GetDouble();
                SellQty = buffer.GetInt32();
            }
        }

        /// <summary>
        /// The time is written as invariant text with whole seconds. Every other field is written
        /// in the same order the constructor reads it.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(LastTradePrice);
            bytes.SetData(QuotationLot);
            bytes.SetData(TradedQty);
            bytes.SetData(OpenInterest);
            bytes.SetData(BuyPrice);
            bytes.SetData(BuyQty);
            bytes.SetData(SellPrice);
            bytes.SetData(SellQty);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }

        /// <summary>
        /// Produces a header line and a single value line. The date uses _culture, and the numbers
        /// use the default formatting that string.Join applies.
        /// </summary>
        public override string[] GetCsvLines()
        {
            var records = new List<string>();
            records.Add(string.Join(",", "LastTradeTime", "LastTradePrice", "QuotationLot", "TradedQty", "OpenInterest", "BuyPrice", "BuyQty", "SellPrice", "SellQty"));
            records.Add(string.Join(",", LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", _culture), LastTradePrice, QuotationLot, TradedQty, OpenInterest, BuyPrice, BuyQty, SellPrice, SellQty));
            return records.ToArray();
        }
    }
    #endregion
    
    #region History Greeks
    /// <summary>
    /// Response to a greeks history request: block 0 holds the echoed DS_HistoryGreeksRequest and
    /// block 1 holds the nested greeks items.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryGreeksResult : QueryBase
    {
        public override byte MsgID { get { return 116; } }
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_HistoryGreeksRequest Request { get; set; }
        public List<DS_HistoryGreeksResultItem> Result { get; set; }

        public DS_HistoryGreeksResult() { }

        /// <summary>
        /// Follows the same decode path as the other history results. The request comes from block
        /// 0 and each nested entry of block 1 becomes one DS_HistoryGreeksResultItem.
        /// </summary>
        public DS_HistoryGreeksResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    Request = new DS_HistoryGreeksRequest(datas[0]);

                Result = new List<DS_HistoryGreeksResultItem>();
                if (datas.Count > 1)
                {
                    datas = Factory.GetBlockPackages(datas[1]);
                    foreach (var item in datas)
                        Result.Add(new DS_HistoryGreeksResultItem(item));
                }
            }
        }

        /// <summary>
        /// Request must be set. Block order (request, then items) must match the constructor's
        /// indices 0 and 1.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            byte[] results = new byte[0];

            results = BytesWriter.InsertBytes(Request.GetBytes(), results);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock<DS_HistoryGreeksResultItem>(Result), results);

            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }
    }

    /// <summary>
    /// One greeks row: a token string, a timestamp string and then sixteen doubles, from IV through
    /// DTR.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryGreeksResultItem : QueryBase
    {
        public override byte MsgID { get { return 117; } }

        public override string RefState { get; }
        
        /// <summary>
        /// Token
        /// </summary>
        public String Token { get; set; }

        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// IV
        /// </summary>
        public double IV { get; set; }

        /// <summary>
        /// Delta
        /// </summary>
        public double Delta { get; set; }

        /// <summary>
        /// Theta
        /// </summary>
        public double Theta { get; set; }

        /// <summary>
        /// Vega
        /// </summary>
        public double Vega { get; set; }

        /// <summary>
        /// Gamma
        /// </summary>
        public double Gamma { get; set; }

        /// <summary>
        /// IV Vwap
        /// </summary>
        public double IVVwap { get; set; }

        /// <summary>
        /// Vanna
        /// </summary>
        public double Vanna { get; set; }

        /// <summary>
        /// Charm
        /// </summary>
        public double Charm { get; set; }

        /// <summary>
        /// Speed
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Zomma
        /// </summary>
        public double Zomma { get; set; }

        /// <summary>
        /// Color
        /// </summary>
        public double Color { get; set; }

        /// <summary>
        /// Volga
        /// </summary>
        public double Volga { get; set; }

        /// <summary>
        /// Veta
        /// </summary>
        public double Veta { get; set; }

        /// <summary>
        /// Theta Gamma Ratio
        /// </summary>
        public double ThetaGammaRatio { get; set; }

        /// <summary>
        /// Theta Vega Ratio
        /// </summary>
        public double ThetaVegaRatio { get; set; }

        /// <summary>
        /// DTR
        /// </summary>
        public double DTR { get; set; }

        public DS_HistoryGreeksResultItem() { }

        /// <summary>
        /// The read order (Token, Timestamp, then the sixteen doubles) must stay identical to
        /// GetBytes. A dropped double would shift every later greek into the wrong property.
        /// </summary>
        public DS_HistoryGreeksResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                // The token is the first string in the body, which makes this item layout differ
                // from the tick and candle items, where the time comes first.
                Token = buffer.GetString();
                Timestamp = Factory.ParseDateSpec(buffer.GetString());
                IV = buffer.GetDouble();
                Delta = buffer.GetDouble();
                Theta = buffer.GetDouble();
                Vega = buffer.GetDouble();
                Gamma = buffer.GetDouble();
                IVVwap = buffer.GetDouble();
                Vanna = buffer.GetDouble();
                Charm = buffer.GetDouble();
                Speed = buffer.GetDouble();
                Zomma = buffer.GetDouble();
                Color = buffer.GetDouble();
                Volga = buffer.GetDouble();
                Veta = buffer.GetDouble();
                ThetaGammaRatio = buffer.GetDouble();
                ThetaVegaRatio = buffer.GetDouble();
                DTR = buffer.GetDouble();
            }
        }

        /// <summary>
        /// Writes the token, the timestamp as invariant text with whole seconds, and then the
        /// sixteen doubles in the constructor's read order.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Token);
            bytes.SetData(Timestamp.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(IV);
            bytes.SetData(Delta);
            bytes.SetData(Theta);
            bytes.SetData(Vega);
            bytes.SetData(Gamma);
            bytes.SetData(IVVwap);
            bytes.SetData(Vanna);
            bytes.SetData(Charm);
            bytes.SetData(Speed);
            bytes.SetData(Zomma);
            bytes.SetData(Color);
            bytes.SetData(Volga);
            bytes.SetData(Veta);
            bytes.SetData(ThetaGammaRatio);
            bytes.SetData(ThetaVegaRatio);
            bytes.SetData(DTR);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }

        /// <summary>
        /// The header and the value line list the same eighteen columns in the same order.
        /// </summary>
        public override string[] GetCsvLines()
        {
            var records = new List<string>();
            records.Add(string.Join(",", "Token", "Timestamp", "IV", "Delta", "Theta", "Vega", "Gamma", "IVVwap", "Vanna", "Charm", "Speed", "Zomma", "Color", "Volga", "Veta", "ThetaGammaRatio", "ThetaVegaRatio", "DTR"));
            // Unlike the candle and tick items, the CSV timestamp here uses InvariantCulture
            // rather than _culture.
            records.Add(string.Join(",", Token, Timestamp.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture), IV, Delta, Theta, Vega, Gamma, IVVwap, Vanna, Charm, Speed, Zomma, Color, Volga, Veta, ThetaGammaRatio, ThetaVegaRatio, DTR));
            return records.ToArray();
        }
    }
    #endregion
    
    #region Snapshot (Last Candle OHLCV)
    /// <summary>
    /// Asks for the latest candle of a list of instruments on one exchange. The packet holds three
    /// blocks: a parameter block, an instrument block and a block with the short-identifier flag.
    /// </summary>
    [ComVisible(false)]
    public class DS_SnapshotRequest : QueryBase
    {
        /// <summary>
        /// Backing field for Period. The setter keeps it at 1 or above.
        /// </summary>
        int _period;
        public override byte MsgID { get { return 42; } }

        /// <summary>
        /// Builds the request key from every field sent on the wire.
        /// </summary>
        public override string RefState
        {
            get
            {
                // Delay is appended straight after "LM", and the instruments follow with no
                // separator. For example, Period 5, Delay 0 and instruments "a" and "b" produce
                // "…5LM0a b", and the whole key is then uppercased.
                var results = "SNAPSHOT:" + Exchange + Periodicity.ToString() + Period.ToString() + "LM" + Delay.ToString();
                if (Instruments != null)
                {
                    var items = Instruments.Select(x => x.Value).ToList();
                    if (items.Count > 0)
                    {
                        var values = string.Join(" ", items.Select(x => x.ToString()));
                        results += values;
                    }
                }
                // The flag is appended last as "True" or "False" and then uppercased. A null or
                // empty instrument list adds nothing before it.
                results += IsShortIdentifiers.ToString();
                return results.ToUpper();
            }
        }

        /// <summary>
        /// Exchange code, like: GLCX, GLME, MCX, NCDEX, NSE, BSE, BFO, NFO, CDS, MCD
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// minutes=1, hourly=2, daily=3, weekly=4, monthly=5, yearly=6
        /// </summary>
        public PeriodicityType Periodicity { get; set; }

        /// <summary>
        /// Timeperiod 1 minute, 5 minutes, 10 minutes, etc.
        /// </summary>
        public int Period
        {
            get { return _period; }
            // Values of zero or below are stored as 1. For example, setting 0 or -5 gives a Period
            // of 1, and setting 15 keeps 15.
            set { _period = value > 0 ? value : 1; }
        }

        /// <summary>
        /// Delay parameter
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// List of instruments such as tokens or symbol names
        /// </summary>
        public List<DS_StringType> Instruments { get; set; }

        /// <summary>
        /// Sent in its own third block, so a packet that ends after the instrument block decodes
        /// with this left false.
        /// </summary>
        public bool IsShortIdentifiers { get; set; }

        public DS_SnapshotRequest() { }

        /// <summary>
        /// Blocks 0 and 2 are wrapped with Factory.SimplesGetBytes, so they are opened with
        /// Factory.SimplesGetBody before reading. Block 1 is a block list of DS_StringType packets.
        /// </summary>
        public DS_SnapshotRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                {
                    // The parameter block is read as exchange string, periodicity byte, Int32
                    // period and Int32 delay, matching the order written by GetBytes.
                    var buffer = new BytesReader(Factory.SimplesGetBody(datas[0]));
                    Exchange = buffer.GetString();
                    Periodicity = (PeriodicityType)buffer.GetByte();
                    // Goes through the Period setter, so a zero or negative value on the wire
                    // becomes 1 after decoding.
                    Period = buffer.GetInt32();
                    Delay = buffer.GetInt32();
                }

                // Always set once the body opens, so RefState and GetBytes see a list even when no
                // instrument block was present.
                Instruments = new List<DS_StringType>();
                if (datas.Count > 1)
                {
                    foreach (var item in Factory.GetBlockPackages(datas[1]))
                        Instruments.Add(new DS_StringType(item));
                }

                // Each later block is read only if it is present, so a packet with fewer blocks
                // still decodes and the missing values keep their defaults.
                if(datas.Count > 2 )
                {
                    var buffer = new BytesReader(Factory.SimplesGetBody(datas[2]));
                    IsShortIdentifiers = buffer.GetBool();
                }
            }
        }

        /// <summary>
        /// Writes three blocks in the order the constructor reads them: parameters, instruments,
        /// then the flag.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var data = new byte[0];

            var buffer = new BytesWriter();
            buffer.SetData(Exchange);
            buffer.SetData((byte)Periodicity);
            buffer.SetData(Period);
            buffer.SetData(Delay);
            // The parameter bytes are wrapped with Factory.SimplesGetBytes so the constructor's
            // Factory.SimplesGetBody call can unwrap them.
            data = BytesWriter.InsertBytes(Factory.SimplesGetBytes(buffer.GetBytes()), data);

            // Each instrument is written as its own DS_StringType packet inside one block.
            data = BytesWriter.InsertBytes(Factory.GetBytesBlock<DS_StringType>(Instruments), data);

            var subbuffer = new BytesWriter();
            subbuffer.SetData(IsShortIdentifiers);
            // The flag goes in a separate wrapped block, kept apart from the parameters, which is
            // why the constructor reads it at index 2.
            data = BytesWriter.InsertBytes(Factory.SimplesGetBytes(subbuffer.GetBytes()), data);

            return Factory.CompletePacket(MsgID, data, AES_key, true);
        }
    }

    /// <summary>
    /// Snapshot response: block 0 holds a DS_StringType reference key, block 1 the result items and
    /// block 2 the full request.
    /// </summary>
    [ComVisible(false)]
    public class DS_SnapshotResult : QueryBase
    {

        public override byte MsgID { get { return 43; } }
        /// <summary>
        /// Uses the carried reference string rather than Request.RefState, so matching depends on
        /// the key text sent in block 0.
        /// </summary>
        public override string RefState { get { if (RequestRef == null) return string.Empty; return RequestRef.Value; } }
        internal DS_StringType RequestRef { get; set; }
        public List<DS_SnapshotResultItem> Result { get; set; }
        public DS_SnapshotRequest Request { get; set; }

        public DS_SnapshotResult() { }

        /// <summary>
        /// Block 2 is optional, and Request stays null when the packet has only two blocks. Result
        /// is an empty list whenever the body opens.
        /// </summary>
        public DS_SnapshotResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    RequestRef = new DS_StringType(datas[0]);

                Result = new List<DS_SnapshotResultItem>();
                if (datas.Count > 1)
                {
                    foreach (var item in Factory.GetBlockPackages(datas[1]))
                        Result.Add(new DS_SnapshotResultItem(item));
                }
                // The embedded request is a full packet of its own and is decoded by the
                // DS_SnapshotRequest byte constructor.
                if(datas.Count > 2)
                {
                    Request = new DS_SnapshotRequest(datas[2]);
                }
            }
        }

        /// <summary>
        /// RequestRef and Request must both be set, since each is called directly. The three blocks
        /// keep the constructor's order.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            byte[] results = new byte[0];

            results = BytesWriter.InsertBytes(RequestRef.GetBytes(), results);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock<DS_SnapshotResultItem>(Result), results);
            results = BytesWriter.InsertBytes(Request.GetBytes(), results);

            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }
    #endregion

    #region Exchange Snapshots

    /// <summary>
    /// Asks for snapshots of a whole exchange over the From–To range. Unlike the other requests,
    /// its body is one flat field sequence with no blocks.
    /// </summary>
    [ComVisible(false)]
    public class DS_ExchangeSnapshotRequest : QueryBase
    {
        /// <summary>
        /// Backing field for Period, which the setter keeps at 1 or above.
        /// </summary>
        int _period;
        public override byte MsgID { get { return 89; } }

        public override string RefState
        {
            get
            {
                // Both bounds enter the key in whole seconds, as the wire text keeps them, so an
                // echoed request gives the key of the one sent. Limitations is part of the key (none
                // when unset, as after decoding), and UserTag is not.
                var results = "EXCHANGESNAPSHOT:" + Exchange + Periodicity.ToString() + Period.ToString() + InstrumentType + (From.Ticks / TimeSpan.TicksPerSecond).ToString() + (To.Ticks / TimeSpan.TicksPerSecond).ToString() + NonTraded.ToString() + string.Join(" ", Limitations ?? new List<string>());
                // Because the bounds are divided into whole seconds, two From values that differ
                // only by 300 ms produce the same key.
                return results.ToUpper();
            }
        }

        /// <summary>
        /// Stock exchange: NSE, BSE, NFO, BFO, CDS, MCD, NCDEX, MCX, USE
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// Minute = 1, Hourly = 2, Daily = 3, Weekly = 4, Monthly = 5, Yearly = 6
        /// </summary>
        public PeriodicityType Periodicity { get; set; }

        /// <summary>
        /// Period; For 1 minute 1, For 15 Minutes 15, For 1 hour 60 etc..
        /// </summary>
        public int Period
        {
            get { return _period; }
            // Zero or negative values are stored as 1, so a Period of 0 is sent, and enters the
            // key, as 1.
            set { _period = value > 0 ? value : 1; }
        }

        /// <summary>
        /// EXC = Equity, FUTIDX = Future Index, FUTSTK = Future Stock
        /// FUTCUR = Future Currency, FUTCOM = Future Commodity, OPTIDX = Options Index
        /// OPTSTK = Options Stock, OPTFUT = Options Futures, OPTCUR = Options Currencies
        /// OPTCOM = Options Commodity, IDX = Index
        /// Example: "EXC,FUTIDX," For multiple instrument types
        /// </summary>
        public string InstrumentType { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public bool NonTraded { get; set; }

        public string UserTag { get; set; }

        public List<string> Limitations { get; set; }

        public DS_ExchangeSnapshotRequest() { }

        /// <summary>
        /// The body is opened with no key and the false flag, matching GetBytes, so the AES_key
        /// argument has no effect here.
        /// </summary>
        public DS_ExchangeSnapshotRequest(byte[] value, byte[] AES_key = null)
        {
            // A body that cannot be opened leaves every property at its default, and Limitations
            // stays null in every case because the wire does not carry it.
            var body = Factory.GetPacketBody(MsgID, value, null, false);
            if (body == null)
                return;

            var buffer = new BytesReader(body);
            Exchange = buffer.GetString();
            Periodicity = (PeriodicityType)buffer.GetByte();
            Period = buffer.GetInt32();
            InstrumentType = buffer.GetString();
            // Both bounds travel as text and are parsed back through Factory.ParseDateSpec.
            From = Factory.ParseDateSpec(buffer.GetString());
            To = Factory.ParseDateSpec(buffer.GetString());
            NonTraded = buffer.GetBool();
            UserTag = buffer.GetString();
        }

        /// <summary>
        /// Writes the fields in the constructor's read order. Limitations is not written, and the
        /// packet is completed without a key even when one is passed.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var buffer = new BytesWriter();
            buffer.SetData(Exchange);
            buffer.SetData((byte)Periodicity);
            buffer.SetData(Period);
            buffer.SetData(InstrumentType);
            // Invariant "M/d/yyyy h:mm:ss tt" text keeps whole seconds, which matches the
            // second-level precision RefState uses.
            buffer.SetData(From.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            buffer.SetData(To.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            buffer.SetData(NonTraded);
            buffer.SetData(UserTag);
            return Factory.CompletePacket(MsgID, buffer.GetBytes(), null, false);
        }
    }

    /// <summary>
    /// Exchange snapshot response: block 0 holds the echoed request and block 1 holds the nested
    /// snapshot items.
    /// </summary>
    [ComVisible(false)]
    public class DS_ExchangeSnapshotResult : QueryBase
    {
        public override byte MsgID { get { return 90; } }
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_ExchangeSnapshotRequest Request { get; set; }
        /// <summary>
        /// Typed as IEnumerable, so it can hold either a List or the deferred query the constructor
        /// assigns.
        /// </summary>
        public IEnumerable<DS_ExchangeSnapshotItem> Result { get; set; }

        public DS_ExchangeSnapshotResult() { }

        /// <summary>
        /// Opens the body without a key. The AES_key argument is not passed on, matching the
        /// keyless GetBytes.
        /// </summary>
        public DS_ExchangeSnapshotResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, null, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    Request = new DS_ExchangeSnapshotRequest(datas[0]);

                Result = new List<DS_ExchangeSnapshotItem>();
                if (datas.Count > 1)
                {
                    datas = Factory.GetBlockPackages(datas[1]);
                    // Select is deferred, so DS_ExchangeSnapshotItem objects are built again each
                    // time Result is enumerated, and datas is captured by the query.
                    Result = datas.Select(itm => new DS_ExchangeSnapshotItem(itm));
                }
            }
        }

        /// <summary>
        /// Request must be set. The request block comes first and the items second, and the whole
        /// packet is completed without a key.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            byte[] results = new byte[0];

            results = BytesWriter.InsertBytes(Request.GetBytes(), results);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock<DS_ExchangeSnapshotItem>(Result), results);
            return Factory.CompletePacket(MsgID, results, null, true);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }
    #endregion

    #region SL AfterMarket
    /// <summary>
    /// After-market form of the exchange snapshot request. It has a single Date in place of a
    /// From–To range, uses its own message id and also uses a flat, unblocked body.
    /// </summary>
    [ComVisible(false)]
    public class DS_ExchangeSnapshotAfterMarketRequest : QueryBase
    {
        int _period;
        public override byte MsgID { get { return 103; } }

        public override string RefState
        {
            get
            {
                // Date enters the key in whole seconds, as the wire text keeps it, and Limitations
                // (none when unset) is joined with spaces. UserTag is left out.
                var results = "EXCHANGESNAPSHOTAFTERMARKET:" + Exchange + Periodicity.ToString() + Period.ToString() + InstrumentType + (Date.Ticks / TimeSpan.TicksPerSecond).ToString() + NonTraded.ToString() + string.Join(" ", Limitations ?? new List<string>());
                // Dividing Date.Ticks by TicksPerSecond keeps whole seconds, so dates differing
                // only by milliseconds give equal keys.
                return results.ToUpper();
            }
        }

        /// <summary>
        /// Stock exchange: NSE, BSE, NFO, BFO, CDS, MCD, NCDEX, MCX, USE
        /// </summary>
        public string Exchange { get; set; }

        /// <summary>
        /// Minute = 1, Hourly = 2, Daily = 3, Weekly = 4, Monthly = 5, Yearly = 6
        /// </summary>
        public PeriodicityType Periodicity { get; set; }

        /// <summary>
        /// Period; For 1 minute 1, For 15 Minutes 15, For 1 hour 60 etc..
        /// </summary>
        public int Period
        {
            get { return _period; }
            // Stores 1 for any value of zero or below, and keeps positive values as they are.
            set { _period = value > 0 ? value : 1; }
        }

        /// <summary>
        /// EXC = Equity, FUTIDX = Future Index, FUTSTK = Future Stock
        /// FUTCUR = Future Currency, FUTCOM = Future Commodity, OPTIDX = Options Index
        /// OPTSTK = Options Stock, OPTFUT = Options Futures, OPTCUR = Options Currencies
        /// OPTCOM = Options Commodity, IDX = Index
        /// Example: "EXC,FUTIDX,OPTIDX," For multiple instrument types
        /// </summary>
        public string InstrumentType { get; set; }

        public DateTime Date { get; set; }

        public bool NonTraded { get; set; }

        public string UserTag { get; set; }

        public List<string> Limitations { get; set; }

        public DS_ExchangeSnapshotAfterMarketRequest() { }
        /// <summary>
        /// Reads the body without a key in the same field order GetBytes writes. Limitations is
        /// never on the wire, so it stays null after decoding.
        /// </summary>
        public DS_ExchangeSnapshotAfterMarketRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, null, false);
            if (body == null)
                return;

            var buffer = new BytesReader(body);
            Exchange = buffer.GetString();
            Periodicity = (PeriodicityType)buffer.GetByte();
            Period = buffer.GetInt32();
            InstrumentType = buffer.GetString();
            // The single date is text on the wire and is converted through Factory.ParseDateSpec.
            Date = Factory.ParseDateSpec(buffer.GetString());
            NonTraded = buffer.GetBool();
            UserTag = buffer.GetString();
        }

        /// <summary>
        /// The field order must match the constructor. Date uses the same invariant whole-second
        /// text as the other date fields in this file.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var buffer = new BytesWriter();
            buffer.SetData(Exchange);
            buffer.SetData((byte)Periodicity);
            buffer.SetData(Period);
            buffer.SetData(InstrumentType);
            buffer.SetData(Date.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            buffer.SetData(NonTraded);
            buffer.SetData(UserTag);
            return Factory.CompletePacket(MsgID, buffer.GetBytes(), null, false);
        }
    }
    #endregion
}
