using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    #region History requests
    /// <summary>
    /// History request for ticks or candles. From and To travel as invariant text, null when not
    /// set; UserTag is the caller's request id, handed back with the answer.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryRequest : QueryBase
    {
        public override byte MsgID { get { return 16; } }
        public override string RefState { get { return ("HISTORY:" + Exchange + InstrumentIdentifier + Periodicity + Period + "M" + Max + From?.Ticks + "T" + To?.Ticks + IsShortIdentifier).ToUpper(); } }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public HistoryType Periodicity { get; set; }
        public int Period { get; set; }
        public int Max { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public string UserTag { get; set; }
        public bool IsShortIdentifier { get; set; }

        public DS_HistoryRequest() { }

        public DS_HistoryRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                InstrumentIdentifier = buffer.GetString();
                Periodicity = (HistoryType)buffer.GetByte();
                Period = buffer.GetInt32();
                Max = buffer.GetInt32();
                From = ParseDate(buffer.GetString());
                To = ParseDate(buffer.GetString());
                UserTag = buffer.GetString();
                IsShortIdentifier = buffer.GetBool();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData((byte)Periodicity);
            bytes.SetData(Period);
            bytes.SetData(Max);
            bytes.SetData(DateText(From));
            bytes.SetData(DateText(To));
            bytes.SetData(UserTag);
            bytes.SetData(IsShortIdentifier);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }

        internal static DateTime? ParseDate(string value)
        {
            return value == null ? (DateTime?)null : Factory.ParseDateSpec(value);
        }

        internal static string DateText(DateTime? value)
        {
            return value?.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// History request for option greeks, with the same optional window as DS_HistoryRequest.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryGreeksRequest : QueryBase
    {
        public override byte MsgID { get { return 115; } }
        public override string RefState { get { return ("HISTORYGREEKS:" + Exchange + InstrumentIdentifier + "M" + Max + From?.Ticks + "T" + To?.Ticks + IsShortIdentifier).ToUpper(); } }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public int Max { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public string UserTag { get; set; }
        public bool IsShortIdentifier { get; set; }

        public DS_HistoryGreeksRequest() { }

        public DS_HistoryGreeksRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                InstrumentIdentifier = buffer.GetString();
                Max = buffer.GetInt32();
                From = DS_HistoryRequest.ParseDate(buffer.GetString());
                To = DS_HistoryRequest.ParseDate(buffer.GetString());
                UserTag = buffer.GetString();
                IsShortIdentifier = buffer.GetBool();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData(Max);
            bytes.SetData(DS_HistoryRequest.DateText(From));
            bytes.SetData(DS_HistoryRequest.DateText(To));
            bytes.SetData(UserTag);
            bytes.SetData(IsShortIdentifier);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }
    #endregion

    #region Snapshot items
    /// <summary>
    /// One candle of one instrument, in a snapshot or an exchange snapshot.
    /// </summary>
    [ComVisible(false)]
    public class DS_SnapshotResultItem : QueryBase
    {
        public override byte MsgID { get { return 44; } }
        public override string RefState { get { return string.Empty; } }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public DateTime LastTradeTime { get; set; }
        public int TradedQty { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public int OpenInterest { get; set; }
        public string BackadjustedInstrumentIdentifier { get; set; }

        public DS_SnapshotResultItem() { }

        public DS_SnapshotResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
                Read(new BytesReader(body));
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            Write(bytes);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }

        protected virtual void Read(BytesReader buffer)
        {
            Exchange = buffer.GetString();
            InstrumentIdentifier = buffer.GetString();
            LastTradeTime = Factory.ParseDateSpec(buffer.GetString());
            TradedQty = buffer.GetInt32();
            Open = buffer.GetDouble();
            High = buffer.GetDouble();
            Low = buffer.GetDouble();
            Close = buffer.GetDouble();
            OpenInterest = buffer.GetInt32();
            BackadjustedInstrumentIdentifier = buffer.GetString();
        }

        protected virtual void Write(BytesWriter bytes)
        {
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData(LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(TradedQty);
            bytes.SetData(Open);
            bytes.SetData(High);
            bytes.SetData(Low);
            bytes.SetData(Close);
            bytes.SetData(OpenInterest);
            bytes.SetData(BackadjustedInstrumentIdentifier);
        }
    }

    /// <summary>
    /// One group of an exchange snapshot: the candles of every instrument for one period.
    /// </summary>
    [ComVisible(false)]
    public class DS_ExchangeSnapshotItem : QueryBase
    {
        public override byte MsgID { get { return 91; } }
        public override string RefState { get { return string.Empty; } }
        public List<DS_SnapshotResultItem> Result { get; set; }

        public DS_ExchangeSnapshotItem() { Result = new List<DS_SnapshotResultItem>(); }

        public DS_ExchangeSnapshotItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
                Result = Factory.GetBlockPackages(body).Select(itm => new DS_SnapshotResultItem(itm)).ToList();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            return Factory.CompletePacket(MsgID, Factory.GetBytesBlock(Result), AES_key, false);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }
    #endregion

    #region Last quote
    /// <summary>
    /// The full last quote of one instrument. DS_RealtimeResult pushes the same fields.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastQuoteResult : QueryBase
    {
        public override byte MsgID { get { return 23; } }
        public override string RefState { get { return ("LASTQUOTE:" + Exchange + InstrumentIdentifier).ToUpper(); } }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public DateTime LastTradeTime { get; set; }
        public DateTime ServerTime { get; set; }
        public double LastTradePrice { get; set; }
        public int LastTradeQty { get; set; }
        public double AverageTradedPrice { get; set; }
        public double BuyPrice { get; set; }
        public int BuyQty { get; set; }
        public double SellPrice { get; set; }
        public int SellQty { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public int OpenInterest { get; set; }
        public double QuotationLot { get; set; }
        public int TotalQtyTraded { get; set; }
        public double Value { get; set; }
        public bool PreOpen { get; set; }
        public double PriceChange { get; set; }
        public double PriceChangePercentage { get; set; }
        public int OpenInterestChange { get; set; }

        public DS_LastQuoteResult() { }

        public DS_LastQuoteResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body == null)
                return;

            var buffer = new BytesReader(body);
            Exchange = buffer.GetString();
            InstrumentIdentifier = buffer.GetString();
            LastTradeTime = Factory.ParseDateSpec(buffer.GetString());
            ServerTime = Factory.ParseDateSpec(buffer.GetString());
            LastTradePrice = buffer.GetDouble();
            LastTradeQty = buffer.GetInt32();
            AverageTradedPrice = buffer.GetDouble();
            BuyPrice = buffer.GetDouble();
            BuyQty = buffer.GetInt32();
            SellPrice = buffer.GetDouble();
            SellQty = buffer.GetInt32();
            Open = buffer.GetDouble();
            High = buffer.GetDouble();
            Low = buffer.GetDouble();
            Close = buffer.GetDouble();
            OpenInterest = buffer.GetInt32();
            QuotationLot = buffer.GetDouble();
            TotalQtyTraded = buffer.GetInt32();
            Value = buffer.GetDouble();
            PreOpen = buffer.GetBool();
            PriceChange = buffer.GetDouble();
            PriceChangePercentage = buffer.GetDouble();
            OpenInterestChange = buffer.GetInt32();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData(LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(ServerTime.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(LastTradePrice);
            bytes.SetData(LastTradeQty);
            bytes.SetData(AverageTradedPrice);
            bytes.SetData(BuyPrice);
            bytes.SetData(BuyQty);
            bytes.SetData(SellPrice);
            bytes.SetData(SellQty);
            bytes.SetData(Open);
            bytes.SetData(High);
            bytes.SetData(Low);
            bytes.SetData(Close);
            bytes.SetData(OpenInterest);
            bytes.SetData(QuotationLot);
            bytes.SetData(TotalQtyTraded);
            bytes.SetData(Value);
            bytes.SetData(PreOpen);
            bytes.SetData(PriceChange);
            bytes.SetData(PriceChangePercentage);
            bytes.SetData(OpenInterestChange);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// Base of the answers that carry a list of full quotes.
    /// </summary>
    [ComVisible(false)]
    public abstract class DS_LastQuoteArrayBase : QueryBase
    {
        public override string RefState { get { return string.Empty; } }
        public IEnumerable<DS_LastQuoteResult> Result { get; set; }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }
    #endregion
}
