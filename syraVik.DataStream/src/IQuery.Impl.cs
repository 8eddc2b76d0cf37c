/*
 * Defines the request and answer messages of the data stream, each turning its properties into a
 * packet and back through Factory, BytesWriter and BytesReader. Each concrete type has a MsgID
 * that becomes the packet's first byte, and its byte[] constructor leaves the object at its
 * defaults when the packet is missing or carries another MsgID. MsgID is virtual and read inside
 * base constructors, so a subclass that overrides only MsgID reuses its parent's layout under its
 * own id. Fields carry no tags, so every reader must take them in exactly the order its writer
 * puts them, and dates travel as invariant "M/d/yyyy h:mm:ss tt" text. List and echo answers nest
 * whole packets as Int32-length blocks, with the inner packets built and parsed without a key, so
 * only the outer packet is encrypted and, for most list answers, deflated; RefState builds an
 * upper-cased text key, and answers that echo their request return that request's key.
 */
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
        /// <summary>
        /// MsgID 16 is the byte the constructor below checks for. A packet that starts with any
        /// other byte leaves every property at its default instead of raising an error.
        /// </summary>
        public override byte MsgID { get { return 16; } }
        /// <summary>
        /// The parts run together with no separator except "M" before Max and "T" before To. From
        /// and To become whole seconds counted from DateTime.MinValue, and a null date adds
        /// nothing. Example: Exchange "ex", identifier "abc", Period 1, Max 10, no dates and
        /// IsShortIdentifier false give "HISTORY:EXABC", then the Periodicity name, then
        /// "1M10TFALSE". UserTag is not part of the key.
        /// </summary>
        public override string RefState { get { return ("HISTORY:" + Exchange + InstrumentIdentifier + Periodicity + Period + "M" + Max + From?.Ticks / TimeSpan.TicksPerSecond + "T" + To?.Ticks / TimeSpan.TicksPerSecond + IsShortIdentifier).ToUpper(); } }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public HistoryType Periodicity { get; set; }
        public int Period { get; set; }
        public int Max { get; set; }
        /// <summary>
        /// Nullable so an open bound survives the round trip. DateText writes a null date as a null
        /// string, and ParseDate maps only a null string back to null.
        /// </summary>
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public string UserTag { get; set; }
        /// <summary>
        /// Last field of the body and last part of the key.
        /// </summary>
        public bool IsShortIdentifier { get; set; }

        public DS_HistoryRequest() { }

        public DS_HistoryRequest(byte[] value, byte[] AES_key = null)
        {
            // Requests go out uncompressed. The flag here must match the one GetBytes passes to
            // CompletePacket, or the body would go through the wrong Deflate step.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                InstrumentIdentifier = buffer.GetString();
                // Periodicity takes up one byte. The cast accepts any byte value, including one
                // with no named HistoryType member.
                Periodicity = (HistoryType)buffer.GetByte();
                Period = buffer.GetInt32();
                Max = buffer.GetInt32();
                // A null string keeps From unset. Any other text becomes a DateTime, and text that
                // does not match the pattern becomes DateTime.MinValue.
                From = ParseDate(buffer.GetString());
                To = ParseDate(buffer.GetString());
                UserTag = buffer.GetString();
                IsShortIdentifier = buffer.GetBool();
            }
        }

        /// <summary>
        /// Writes the fields in exactly the order the constructor reads them. Adding or moving a
        /// field on one side only shifts every later read on the other.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData((byte)Periodicity);
            bytes.SetData(Period);
            bytes.SetData(Max);
            // DateText gives null for an unset bound rather than the text of a default DateTime,
            // so the reader can still tell "no bound" from a real date.
            bytes.SetData(DateText(From));
            bytes.SetData(DateText(To));
            bytes.SetData(UserTag);
            bytes.SetData(IsShortIdentifier);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }

        /// <summary>
        /// Shared with DS_HistoryGreeksRequest, so both requests read their window the same way.
        /// Null stays null, and other text goes through Factory.ParseDateSpec.
        /// </summary>
        internal static DateTime? ParseDate(string value)
        {
            return value == null ? (DateTime?)null : Factory.ParseDateSpec(value);
        }

        /// <summary>
        /// The inverse of ParseDate. A value is formatted with the same invariant pattern
        /// Factory.ParseDateSpec reads, so a time of 14:05:09.750 comes out as "2:05:09 PM" and
        /// reads back without its fraction of a second.
        /// </summary>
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
        /// <summary>
        /// Built like the history key but without Periodicity and Period: prefix, exchange and
        /// identifier run together, then "M" and Max, From seconds, "T", To seconds and the
        /// short-identifier flag, all upper-cased.
        /// </summary>
        public override string RefState { get { return ("HISTORYGREEKS:" + Exchange + InstrumentIdentifier + "M" + Max + From?.Ticks / TimeSpan.TicksPerSecond + "T" + To?.Ticks / TimeSpan.TicksPerSecond + IsShortIdentifier).ToUpper(); } }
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
            // The layout is that of DS_HistoryRequest without the periodicity byte and the period.
            // The two bodies therefore differ after Max as well as in their MsgID.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                InstrumentIdentifier = buffer.GetString();
                Max = buffer.GetInt32();
                // Uses DS_HistoryRequest's helpers, so an unset bound is read back as null here
                // too.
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
        /// <summary>
        /// MsgID 44. DS_RealtimeSnapshotResult reuses the byte[] constructor below with 37, because
        /// the constructor reads the virtual MsgID of the runtime type.
        /// </summary>
        public override byte MsgID { get { return 44; } }
        /// <summary>
        /// The key is empty, so items are not told apart by RefState.
        /// </summary>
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

        /// <summary>
        /// Parsing goes through the virtual Read so that a subclass can append fields. The call
        /// runs from this constructor, before any subclass constructor body, so an override must
        /// depend only on the buffer.
        /// </summary>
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

        /// <summary>
        /// Reads in the same order Write writes. LastTradeTime arrives as invariant text, and text
        /// that does not match the pattern gives DateTime.MinValue instead of an error.
        /// </summary>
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

        /// <summary>
        /// An override must call this first and then append its own fields, mirroring Read.
        /// Otherwise the shared prefix no longer lines up.
        /// </summary>
        protected virtual void Write(BytesWriter bytes)
        {
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            // The pattern has no fraction, so a time with milliseconds reads back truncated to the
            // whole second.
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
        /// <summary>
        /// MsgID 91. Unlike most list answers this one is not deflated.
        /// </summary>
        public override byte MsgID { get { return 91; } }
        public override string RefState { get { return string.Empty; } }
        public List<DS_SnapshotResultItem> Result { get; set; }

        /// <summary>
        /// Only this constructor starts with an empty list. The byte[] constructor leaves Result
        /// null when the packet is rejected.
        /// </summary>
        public DS_ExchangeSnapshotItem() { Result = new List<DS_SnapshotResultItem>(); }

        public DS_ExchangeSnapshotItem(byte[] value, byte[] AES_key = null)
        {
            // Each block must itself be a complete DS_SnapshotResultItem packet with MsgID 44,
            // parsed with no key. A block with another first byte yields an item with default
            // fields, not an error.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
                Result = Factory.GetBlockPackages(body).Select(itm => new DS_SnapshotResultItem(itm)).ToList();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            // Each item's packet becomes one Int32-length block. A null Result writes a body with
            // no blocks, which reads back as an empty list.
            return Factory.CompletePacket(MsgID, Factory.GetBytesBlock(Result), AES_key, false);
        }

        /// <summary>
        /// Hands the item list to the inherited GetCsvLines overload.
        /// </summary>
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
        /// <summary>
        /// MsgID 23. DS_RealtimeResult inherits this whole layout and replaces only the MsgID, with
        /// 36.
        /// </summary>
        public override byte MsgID { get { return 23; } }
        /// <summary>
        /// Keyed by exchange and identifier only, so every quote for one instrument has the same
        /// key. For example, "ex" and "abc" give "LASTQUOTE:EXABC". The realtime push inherits the
        /// same key.
        /// </summary>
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
            // For a DS_RealtimeResult this check compares against 36, because MsgID dispatches to
            // the runtime type even inside the base constructor.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body == null)
                return;

            var buffer = new BytesReader(body);
            Exchange = buffer.GetString();
            InstrumentIdentifier = buffer.GetString();
            // Both times arrive as invariant text with second precision. Text that does not match
            // the pattern becomes DateTime.MinValue.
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
            // PreOpen is the only boolean in the body. Its position between Value and PriceChange
            // is all that identifies it.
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
            // Both times are formatted with the pattern the reader parses. The writer and reader
            // must keep the same pattern, or every date reads back as DateTime.MinValue.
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
        /// <summary>
        /// Answers built on this class have an empty key unless they override it, as
        /// DS_LastQuoteOptionChainResult does.
        /// </summary>
        public override string RefState { get { return string.Empty; } }
        /// <summary>
        /// Declared as IEnumerable, but each constructor in this file that fills it assigns a List.
        /// Enumerating it again therefore does not re-run parsing.
        /// </summary>
        public IEnumerable<DS_LastQuoteResult> Result { get; set; }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }
    #endregion

    #region Session
    /// <summary>
    /// Signs the session in with the access key.
    /// </summary>
    [ComVisible(false)]
    public class DS_AuthenticateRequest : QueryBase
    {
        /// <summary>
        /// MsgID 2. The key is constant, so every authenticate request has the key "AUTHENTICATE".
        /// </summary>
        public override byte MsgID { get { return 2; } }
        public override string RefState { get { return "AUTHENTICATE"; } }
        /// <summary>
        /// Travels as one string in the body. It is encrypted only when the packet is built with an
        /// AES key.
        /// </summary>
        public string Key { get; set; }

        public DS_AuthenticateRequest() { }

        public DS_AuthenticateRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
                Key = new BytesReader(body).GetString();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Key);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_AuthenticateResult : QueryBase
    {
        public override byte MsgID { get { return 3; } }
        /// <summary>
        /// A constant key, distinct from the request's "AUTHENTICATE".
        /// </summary>
        public override string RefState { get { return "AUTHENTICATERESULT"; } }
        public bool Complete { get; set; }
        public string Message { get; set; }

        public DS_AuthenticateResult() { }

        public DS_AuthenticateResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                // Complete is read first as one boolean, then Message.
                Complete = buffer.GetBool();
                Message = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Complete);
            bytes.SetData(Message);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// A refused request: PaketID is the MsgID of the request, Message says why.
    /// </summary>
    [ComVisible(false)]
    public class DS_RequestError : QueryBase
    {
        public override byte MsgID { get { return 4; } }
        /// <summary>
        /// The key adds the refused MsgID in decimal, so a refused history request (MsgID 16) gives
        /// "REQUESTERROR:16". Errors are therefore told apart by message kind, not by the fields of
        /// the request.
        /// </summary>
        public override string RefState { get { return "REQUESTERROR:" + PaketID; } }
        public byte PaketID { get; set; }
        public string Message { get; set; }

        public DS_RequestError() { }

        public DS_RequestError(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                // The refused id is the first byte of the body, read before the message text.
                PaketID = buffer.GetByte();
                Message = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(PaketID);
            bytes.SetData(Message);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// An accepted request that has no answer of its own, such as an unsubscribe.
    /// </summary>
    [ComVisible(false)]
    public class DS_RequestAcceptResult : QueryBase
    {
        public override byte MsgID { get { return 5; } }
        /// <summary>
        /// Same pattern as the error: an accepted subscribe request (MsgID 35) gives
        /// "REQUESTACCEPT:35".
        /// </summary>
        public override string RefState { get { return "REQUESTACCEPT:" + PaketID; } }
        public byte PaketID { get; set; }

        public DS_RequestAcceptResult() { }

        public DS_RequestAcceptResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
                PaketID = new BytesReader(body).GetByte();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(PaketID);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }
    #endregion

    #region Lookups
    /// <summary>
    /// One request for the calls that send at most an exchange and the lookup filters: Function
    /// names the client call (GetExchanges, GetInstrumentTypes, GetProducts, GetExpiryDates,
    /// GetStrikePrices, GetServerInfo, GetLimitation, GetLastExchangesMessage,
    /// GetLastMarketMessage).
    /// </summary>
    [ComVisible(false)]
    public class DS_LookupRequest : QueryBase
    {
        public override byte MsgID { get { return 6; } }
        /// <summary>
        /// Each filter after Function follows a "-", and a null filter adds nothing. A GetExchanges
        /// call with no filters therefore gives "GETEXCHANGES:----". UserTag is not part of the
        /// key.
        /// </summary>
        public override string RefState { get { return (Function + ":" + Exchange + "-" + InstrumentType + "-" + Product + "-" + Expiry + "-" + OptionType).ToUpper(); } }
        public string Function { get; set; }
        public string Exchange { get; set; }
        public string InstrumentType { get; set; }
        public string Product { get; set; }
        public string Expiry { get; set; }
        public string OptionType { get; set; }
        public string UserTag { get; set; }

        public DS_LookupRequest() { }

        public DS_LookupRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                // Seven strings, read in the order GetBytes writes them, with UserTag last.
                Function = buffer.GetString();
                Exchange = buffer.GetString();
                InstrumentType = buffer.GetString();
                Product = buffer.GetString();
                Expiry = buffer.GetString();
                OptionType = buffer.GetString();
                UserTag = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Function);
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentType);
            bytes.SetData(Product);
            bytes.SetData(Expiry);
            bytes.SetData(OptionType);
            bytes.SetData(UserTag);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// A list of names answering a lookup: block 0 echoes the request, block 1 holds the names.
    /// </summary>
    [ComVisible(false)]
    public abstract class DS_LookupResult : QueryBase
    {
        /// <summary>
        /// The answer takes its key from the echoed request, so it matches the key computed on the
        /// request when the same fields come back. With no echoed request the key is empty.
        /// </summary>
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_LookupRequest Request { get; set; }
        public List<DS_StringType> Result { get; set; }

        protected DS_LookupResult() { }

        /// <summary>
        /// The subclasses supply only MsgID, which this constructor reads through the virtual
        /// property. DS_ExchangesResult checks for 8, DS_ProductsResult for 10, and so on.
        /// </summary>
        protected DS_LookupResult(byte[] value, byte[] AES_key)
        {
            // These answers are deflated, so both this call and GetBytes pass true.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                // The body is two blocks. Block 0 is a complete DS_LookupRequest packet (MsgID 6),
                // and block 1 is a run of blocks, each a DS_StringType packet (MsgID 1).
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    Request = new DS_LookupRequest(datas[0]);
                // A missing block 1 gives an empty list. A rejected packet leaves Result null. A
                // body with no blocks leaves Request null but still sets Result to an empty list.
                Result = datas.Count > 1 ? Factory.GetBlockPackages(datas[1]).Select(itm => new DS_StringType(itm)).ToList() : new List<DS_StringType>();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            // Request must be set, since its packet is written as block 0 and the names follow as
            // block 1, matching the reader's indexes. The inner packets are built without a key,
            // and only the outer packet is encrypted.
            var results = BytesWriter.InsertBytes(Request.GetBytes(), new byte[0]);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock(Result), results);
            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }

    [ComVisible(false)]
    public class DS_ExchangesResult : DS_LookupResult
    {
        /// <summary>
        /// Only the MsgID changes between the lookup answers: 8 here, 9 to 12 below. Layout,
        /// compression and key all come from DS_LookupResult.
        /// </summary>
        public override byte MsgID { get { return 8; } }
        public DS_ExchangesResult() { }
        public DS_ExchangesResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_InstrumentTypesResult : DS_LookupResult
    {
        public override byte MsgID { get { return 9; } }
        public DS_InstrumentTypesResult() { }
        public DS_InstrumentTypesResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_ProductsResult : DS_LookupResult
    {
        public override byte MsgID { get { return 10; } }
        public DS_ProductsResult() { }
        public DS_ProductsResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_ExpiryDatesResult : DS_LookupResult
    {
        public override byte MsgID { get { return 11; } }
        public DS_ExpiryDatesResult() { }
        public DS_ExpiryDatesResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_StrikePricesResult : DS_LookupResult
    {
        public override byte MsgID { get { return 12; } }
        public DS_StrikePricesResult() { }
        public DS_StrikePricesResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_ServerInfoResult : QueryBase
    {
        /// <summary>
        /// MsgID 7, with one string. Unlike the lookup lists it is not deflated.
        /// </summary>
        public override byte MsgID { get { return 7; } }
        public override string RefState { get { return "SERVERINFO"; } }
        public string ServerID { get; set; }

        public DS_ServerInfoResult() { }

        public DS_ServerInfoResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
                ServerID = new BytesReader(body).GetString();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(ServerID);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }
    #endregion

    #region Instruments
    /// <summary>
    /// Instrument list request; Search is null for GetInstruments and the search text for
    /// GetInstrumentsOnSearch.
    /// </summary>
    [ComVisible(false)]
    public class DS_InstrumentsRequest : QueryBase
    {
        public override byte MsgID { get { return 13; } }
        /// <summary>
        /// Every filter follows a "-", and OnlyActive adds TRUE or FALSE at the end. Exchange "ex"
        /// with no other filters and OnlyActive true gives "INSTRUMENTS:EX-------TRUE". A search
        /// request differs from a plain one only in the Search segment. UserTag is not part of the
        /// key.
        /// </summary>
        public override string RefState { get { return ("INSTRUMENTS:" + Exchange + "-" + Search + "-" + InstrumentType + "-" + Product + "-" + Expiry + "-" + OptionType + "-" + StrikePrice + "-" + OnlyActive).ToUpper(); } }
        public string Exchange { get; set; }
        public string Search { get; set; }
        public string InstrumentType { get; set; }
        public string Product { get; set; }
        public string Expiry { get; set; }
        public string OptionType { get; set; }
        /// <summary>
        /// Text in this request, while DS_InstrumentsResultItem carries the strike as a double.
        /// </summary>
        public string StrikePrice { get; set; }
        public bool OnlyActive { get; set; }
        public string UserTag { get; set; }

        public DS_InstrumentsRequest() { }

        public DS_InstrumentsRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                Search = buffer.GetString();
                InstrumentType = buffer.GetString();
                Product = buffer.GetString();
                Expiry = buffer.GetString();
                OptionType = buffer.GetString();
                StrikePrice = buffer.GetString();
                // OnlyActive sits between StrikePrice and UserTag. It is the only boolean in the
                // body.
                OnlyActive = buffer.GetBool();
                UserTag = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(Search);
            bytes.SetData(InstrumentType);
            bytes.SetData(Product);
            bytes.SetData(Expiry);
            bytes.SetData(OptionType);
            bytes.SetData(StrikePrice);
            bytes.SetData(OnlyActive);
            bytes.SetData(UserTag);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_InstrumentsResultItem : QueryBase
    {
        /// <summary>
        /// MsgID 21, with an empty key; items are parsed from the blocks of an instruments answer.
        /// </summary>
        public override byte MsgID { get { return 21; } }
        public override string RefState { get { return string.Empty; } }
        public string Identifier { get; set; }
        public string Product { get; set; }
        public string Name { get; set; }
        public string Expiry { get; set; }
        public string ProductMonth { get; set; }
        public string OptionType { get; set; }
        public double StrikePrice { get; set; }
        public string PriceQuotationUnit { get; set; }
        public string IndexName { get; set; }
        public string TokenNumber { get; set; }
        public double LowPriceRange { get; set; }
        public double HighPriceRange { get; set; }

        public DS_InstrumentsResultItem() { }

        public DS_InstrumentsResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Identifier = buffer.GetString();
                Product = buffer.GetString();
                Name = buffer.GetString();
                Expiry = buffer.GetString();
                ProductMonth = buffer.GetString();
                OptionType = buffer.GetString();
                // StrikePrice, LowPriceRange and HighPriceRange are the only doubles. Every other
                // field, including Expiry and TokenNumber, is text.
                StrikePrice = buffer.GetDouble();
                PriceQuotationUnit = buffer.GetString();
                IndexName = buffer.GetString();
                TokenNumber = buffer.GetString();
                LowPriceRange = buffer.GetDouble();
                HighPriceRange = buffer.GetDouble();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Identifier);
            bytes.SetData(Product);
            bytes.SetData(Name);
            bytes.SetData(Expiry);
            bytes.SetData(ProductMonth);
            bytes.SetData(OptionType);
            bytes.SetData(StrikePrice);
            bytes.SetData(PriceQuotationUnit);
            bytes.SetData(IndexName);
            bytes.SetData(TokenNumber);
            bytes.SetData(LowPriceRange);
            bytes.SetData(HighPriceRange);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// Block 0 echoes the request, block 1 holds the instruments.
    /// </summary>
    [ComVisible(false)]
    public class DS_InstrumentsResult : QueryBase
    {
        /// <summary>
        /// MsgID 14, deflated. DS_InstrumentsOnSearchResult reuses the whole class with 15.
        /// </summary>
        public override byte MsgID { get { return 14; } }
        /// <summary>
        /// Like the lookup answers, the key comes from the echoed request and is empty when no
        /// request was echoed.
        /// </summary>
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_InstrumentsRequest Request { get; set; }
        public List<DS_InstrumentsResultItem> Result { get; set; }

        public DS_InstrumentsResult() { }

        public DS_InstrumentsResult(byte[] value, byte[] AES_key = null)
        {
            // Same two-block shape as DS_LookupResult. Block 0 holds a DS_InstrumentsRequest
            // packet (MsgID 13) and block 1 the DS_InstrumentsResultItem packets (MsgID 21).
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                    Request = new DS_InstrumentsRequest(datas[0]);
                // A missing block 1 gives an empty list. A rejected packet leaves Result null.
                Result = datas.Count > 1 ? Factory.GetBlockPackages(datas[1]).Select(itm => new DS_InstrumentsResultItem(itm)).ToList() : new List<DS_InstrumentsResultItem>();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            // Request must be set, since its packet is written as block 0 ahead of the
            // instruments.
            var results = BytesWriter.InsertBytes(Request.GetBytes(), new byte[0]);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock(Result), results);
            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }

    [ComVisible(false)]
    public class DS_InstrumentsOnSearchResult : DS_InstrumentsResult
    {
        /// <summary>
        /// Search answers differ only in MsgID 15. The echo in block 0 is still read as a
        /// DS_InstrumentsRequest with MsgID 13.
        /// </summary>
        public override byte MsgID { get { return 15; } }
        public DS_InstrumentsOnSearchResult() { }
        public DS_InstrumentsOnSearchResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }
    #endregion

    #region Quotes
    /// <summary>
    /// One request for the quote calls that send an exchange and instruments (or tokens):
    /// Function names the client call (GetLastQuote, GetLastQuoteShort,
    /// GetLastQuoteShortWithClose, GetLastQuoteArray, GetLastQuoteArrayShort,
    /// GetLastQuoteArrayShortWithClose, GetLastQuoteOptionGreeks, GetLastQuoteArrayOptionGreeks).
    /// </summary>
    [ComVisible(false)]
    public class DS_LastQuoteRequest : QueryBase
    {
        public override byte MsgID { get { return 22; } }
        /// <summary>
        /// A null Instruments counts as no instruments, and the values are joined with spaces. For
        /// example, Function "GetLastQuote", Exchange "ex", instruments "a" and "b" and
        /// IsShortIdentifier false give "GETLASTQUOTE:EX-A BFALSE".
        /// </summary>
        public override string RefState { get { return (Function + ":" + Exchange + "-" + string.Join(" ", (Instruments ?? new List<DS_StringType>()).Select(x => x.Value)) + IsShortIdentifier).ToUpper(); } }
        public string Function { get; set; }
        public string Exchange { get; set; }
        /// <summary>
        /// Each identifier or token is a DS_StringType packet in its own block.
        /// </summary>
        public List<DS_StringType> Instruments { get; set; }
        public bool IsShortIdentifier { get; set; }

        public DS_LastQuoteRequest() { }

        public DS_LastQuoteRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                // Block 0 wraps a simple packet holding Function, Exchange and IsShortIdentifier.
                // Block 1 holds the instrument strings.
                var datas = Factory.GetBlockPackages(body);
                if (datas.Count > 0)
                {
                    // SimplesGetBody takes the first inner block. This undoes the extra wrap
                    // GetBytes adds with SimplesGetBytes.
                    var buffer = new BytesReader(Factory.SimplesGetBody(datas[0]));
                    Function = buffer.GetString();
                    Exchange = buffer.GetString();
                    IsShortIdentifier = buffer.GetBool();
                }
                // A missing block 1 gives an empty list. A rejected packet leaves Instruments
                // null.
                Instruments = datas.Count > 1 ? Factory.GetBlockPackages(datas[1]).Select(itm => new DS_StringType(itm)).ToList() : new List<DS_StringType>();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var buffer = new BytesWriter();
            buffer.SetData(Function);
            buffer.SetData(Exchange);
            buffer.SetData(IsShortIdentifier);
            // The scalars are wrapped twice. SimplesGetBytes makes them one block, and InsertBytes
            // makes that the first block of the body. The reader removes the outer layer with
            // GetBlockPackages and the inner one with SimplesGetBody.
            var data = BytesWriter.InsertBytes(Factory.SimplesGetBytes(buffer.GetBytes()), new byte[0]);
            // GetBytesBlock treats a null list as empty.
            data = BytesWriter.InsertBytes(Factory.GetBytesBlock(Instruments), data);
            return Factory.CompletePacket(MsgID, data, AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_LastQuoteShortResult : QueryBase
    {
        public override byte MsgID { get { return 24; } }
        /// <summary>
        /// Keyed by exchange and identifier under "LASTQUOTESHORT:".
        /// DS_LastQuoteShortWithCloseResult inherits the key, so both short forms of one instrument
        /// share it.
        /// </summary>
        public override string RefState { get { return ("LASTQUOTESHORT:" + Exchange + InstrumentIdentifier).ToUpper(); } }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public DateTime LastTradeTime { get; set; }
        public double LastTradePrice { get; set; }
        public double BuyPrice { get; set; }
        public double SellPrice { get; set; }

        public DS_LastQuoteShortResult() { }

        public DS_LastQuoteShortResult(byte[] value, byte[] AES_key = null)
        {
            // The same virtual Read pattern as DS_SnapshotResultItem. For
            // DS_LastQuoteShortWithCloseResult this check uses MsgID 25, and its Read override
            // adds Close.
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

        /// <summary>
        /// Two strings, the trade time as text, then three doubles.
        /// </summary>
        protected virtual void Read(BytesReader buffer)
        {
            Exchange = buffer.GetString();
            InstrumentIdentifier = buffer.GetString();
            LastTradeTime = Factory.ParseDateSpec(buffer.GetString());
            LastTradePrice = buffer.GetDouble();
            BuyPrice = buffer.GetDouble();
            SellPrice = buffer.GetDouble();
        }

        protected virtual void Write(BytesWriter bytes)
        {
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData(LastTradeTime.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            bytes.SetData(LastTradePrice);
            bytes.SetData(BuyPrice);
            bytes.SetData(SellPrice);
        }
    }

    /// <summary>
    /// The short quote followed by the previous close.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastQuoteShortWithCloseResult : DS_LastQuoteShortResult
    {
        /// <summary>
        /// MsgID 25: the short layout with one more double at the end. A plain short packet (24) is
        /// rejected by this class rather than read without Close.
        /// </summary>
        public override byte MsgID { get { return 25; } }
        public double Close { get; set; }

        public DS_LastQuoteShortWithCloseResult() { }

        public DS_LastQuoteShortWithCloseResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }

        /// <summary>
        /// Base fields first, then Close, matching Write. Reading Close first would misalign every
        /// field after it.
        /// </summary>
        protected override void Read(BytesReader buffer)
        {
            base.Read(buffer);
            Close = buffer.GetDouble();
        }

        protected override void Write(BytesWriter bytes)
        {
            base.Write(bytes);
            bytes.SetData(Close);
        }
    }

    /// <summary>
    /// Compressed list answer: one block an item.
    /// </summary>
    [ComVisible(false)]
    public abstract class DS_ItemsResult<T> : QueryBase where T : QueryBase
    {
        /// <summary>
        /// Generic list answers have an empty key.
        /// </summary>
        public override string RefState { get { return string.Empty; } }
        public List<T> Result { get; set; }

        protected DS_ItemsResult() { }

        /// <summary>
        /// A generic T cannot be built from bytes through its constraint, so the subclass passes a
        /// lambda that calls the item's byte[] constructor with no key. The packet is deflated, and
        /// a rejected packet leaves Result null.
        /// </summary>
        protected DS_ItemsResult(byte[] value, byte[] AES_key, Func<byte[], T> read)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
                Result = Factory.GetBlockPackages(body).Select(read).ToList();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            // Each item becomes one block. A null Result writes an empty, still deflated body that
            // reads back as an empty list.
            return Factory.CompletePacket(MsgID, Factory.GetBytesBlock(Result), AES_key, true);
        }

        public override string[] GetCsvLines()
        {
            return GetCsvLines(Result);
        }
    }

    [ComVisible(false)]
    public class DS_LastQuoteArrayResult : DS_LastQuoteArrayBase
    {
        /// <summary>
        /// MsgID 26: the full-quote list, deflated like DS_ItemsResult. It derives from
        /// DS_LastQuoteArrayBase instead, so Result keeps the IEnumerable type.
        /// </summary>
        public override byte MsgID { get { return 26; } }

        public DS_LastQuoteArrayResult() { }

        public DS_LastQuoteArrayResult(byte[] value, byte[] AES_key = null)
        {
            // Each block must be a DS_LastQuoteResult packet with MsgID 23. A block with any other
            // first byte gives an item with default fields. A rejected outer packet leaves Result
            // null.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
                Result = Factory.GetBlockPackages(body).Select(itm => new DS_LastQuoteResult(itm)).ToList();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            return Factory.CompletePacket(MsgID, Factory.GetBytesBlock(Result), AES_key, true);
        }
    }

    [ComVisible(false)]
    public class DS_LastQuoteArrayShortResult : DS_ItemsResult<DS_LastQuoteShortResult>
    {
        /// <summary>
        /// MsgID 27. The items are DS_LastQuoteShortResult packets with MsgID 24.
        /// </summary>
        public override byte MsgID { get { return 27; } }
        public DS_LastQuoteArrayShortResult() { }
        public DS_LastQuoteArrayShortResult(byte[] value, byte[] AES_key = null) : base(value, AES_key, itm => new DS_LastQuoteShortResult(itm)) { }
    }

    [ComVisible(false)]
    public class DS_LastQuoteArrayShortWithCloseResult : DS_ItemsResult<DS_LastQuoteShortWithCloseResult>
    {
        /// <summary>
        /// MsgID 29. The items are DS_LastQuoteShortWithCloseResult packets with MsgID 25.
        /// </summary>
        public override byte MsgID { get { return 29; } }
        public DS_LastQuoteArrayShortWithCloseResult() { }
        public DS_LastQuoteArrayShortWithCloseResult(byte[] value, byte[] AES_key = null) : base(value, AES_key, itm => new DS_LastQuoteShortWithCloseResult(itm)) { }
    }
    #endregion

    #region Option chains
    /// <summary>
    /// Option chain of a product; blank filters take every expiry, option type and strike. The
    /// key is upper-cased, so the caller's key and the echoed request's key agree.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastQuoteOptionChainRequest : QueryBase
    {
        public override byte MsgID { get { return 30; } }
        /// <summary>
        /// Each filter follows a "-", and a blank filter adds an empty segment. Exchange "ex" and
        /// product "p" with no other filters give "OPTIONCHAIN:EX-P---".
        /// </summary>
        public override string RefState { get { return (RefPrefix + Exchange + "-" + Product + "-" + Expiry + "-" + OptionType + "-" + StrikePrice).ToUpper(); } }
        /// <summary>
        /// Virtual so that DS_OptionGreeksChainWithQuoteRequest can change only the prefix. The
        /// same filters then give different keys for the two request kinds.
        /// </summary>
        protected virtual string RefPrefix { get { return "OPTIONCHAIN:"; } }
        public string Exchange { get; set; }
        public string Product { get; set; }
        public string Expiry { get; set; }
        public string OptionType { get; set; }
        /// <summary>
        /// Text like Expiry and OptionType. Unlike DS_SubscribeRequest, it is not a double.
        /// </summary>
        public string StrikePrice { get; set; }

        public DS_LastQuoteOptionChainRequest() { }

        public DS_LastQuoteOptionChainRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                // Five strings, read in the order GetBytes writes them.
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                Product = buffer.GetString();
                Expiry = buffer.GetString();
                OptionType = buffer.GetString();
                StrikePrice = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(Product);
            bytes.SetData(Expiry);
            bytes.SetData(OptionType);
            bytes.SetData(StrikePrice);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// The same filters as the option chain, answered with greeks and quotes.
    /// </summary>
    [ComVisible(false)]
    public class DS_OptionGreeksChainWithQuoteRequest : DS_LastQuoteOptionChainRequest
    {
        /// <summary>
        /// MsgID 32, with the same five-string body as the option chain request. Its key starts
        /// with "OPTIONGREEKSCHAIN:".
        /// </summary>
        public override byte MsgID { get { return 32; } }
        protected override string RefPrefix { get { return "OPTIONGREEKSCHAIN:"; } }
        public DS_OptionGreeksChainWithQuoteRequest() { }
        public DS_OptionGreeksChainWithQuoteRequest(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    /// <summary>
    /// Block 0 echoes the request, block 1 holds a quote a strike.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastQuoteOptionChainResult : DS_LastQuoteArrayBase
    {
        public override byte MsgID { get { return 31; } }
        /// <summary>
        /// The key comes from the echoed request and is empty when no request was echoed.
        /// </summary>
        public override string RefState { get { if (Request == null) return string.Empty; return Request.RefState; } }
        public DS_LastQuoteOptionChainRequest Request { get; set; }

        public DS_LastQuoteOptionChainResult() { }

        public DS_LastQuoteOptionChainResult(byte[] value, byte[] AES_key = null)
        {
            // Deflated two-block body. Block 0 is a DS_LastQuoteOptionChainRequest packet (MsgID
            // 30), and block 1 holds one DS_LastQuoteResult packet (MsgID 23) per quote.
            // DS_RealtimeOptionChainResult reuses this constructor with MsgID 39.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body != null)
            {
                var datas = Factory.GetBlockPackages(body);
                // Block 0 is always parsed as the MsgID 30 request type, so Request is filled only
                // when the echo is that type.
                if (datas.Count > 0)
                    Request = new DS_LastQuoteOptionChainRequest(datas[0]);
                // A missing block 1 gives an empty list. A rejected packet leaves Result null.
                Result = datas.Count > 1 ? Factory.GetBlockPackages(datas[1]).Select(itm => new DS_LastQuoteResult(itm)).ToList() : new List<DS_LastQuoteResult>();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            // Request must be set, since its packet is block 0 and the quotes follow as block 1.
            var results = BytesWriter.InsertBytes(Request.GetBytes(), new byte[0]);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock(Result), results);
            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }
    }
    #endregion

    #region Greeks
    /// <summary>
    /// Last greeks of one option token. DS_RealtimeGreeksResult pushes the same fields.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastQuoteOptionGreeksResult : QueryBase
    {
        public override byte MsgID { get { return 33; } }
        /// <summary>
        /// Keyed by exchange and token, so "ex" and "123" give "GREEKS:EX123".
        /// DS_RealtimeGreeksResult inherits both the layout and the key.
        /// </summary>
        public override string RefState { get { return ("GREEKS:" + Exchange + Token).ToUpper(); } }
        public string Exchange { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Travels as invariant text to the second. Text that does not match the pattern reads back
        /// as DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public double IV { get; set; }
        public double Delta { get; set; }
        public double Theta { get; set; }
        public double Vega { get; set; }
        public double Gamma { get; set; }
        public double IVVwap { get; set; }
        public double Vanna { get; set; }
        public double Charm { get; set; }
        public double Speed { get; set; }
        public double Zomma { get; set; }
        public double Color { get; set; }
        public double Volga { get; set; }
        public double Veta { get; set; }
        public double ThetaGammaRatio { get; set; }
        public double ThetaVegaRatio { get; set; }
        public double DTR { get; set; }

        public DS_LastQuoteOptionGreeksResult() { }

        public DS_LastQuoteOptionGreeksResult(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body == null)
                return;

            var buffer = new BytesReader(body);
            Exchange = buffer.GetString();
            Token = buffer.GetString();
            // After the timestamp come sixteen doubles in fixed order, IV through DTR. GetBytes
            // keeps the same order.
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

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(Token);
            // Same pattern as the reader, so the timestamp keeps whole seconds only.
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
    }

    [ComVisible(false)]
    public class DS_LastQuoteArrayOptionGreeksResult : DS_ItemsResult<DS_LastQuoteOptionGreeksResult>
    {
        /// <summary>
        /// MsgID 34, deflated. The items are greeks packets with MsgID 33.
        /// </summary>
        public override byte MsgID { get { return 34; } }
        public DS_LastQuoteArrayOptionGreeksResult() { }
        public DS_LastQuoteArrayOptionGreeksResult(byte[] value, byte[] AES_key = null) : base(value, AES_key, itm => new DS_LastQuoteOptionGreeksResult(itm)) { }
    }
    #endregion

    #region Subscriptions and pushes
    /// <summary>
    /// One request for every subscription; Function names the client call (SubscribeRealtime,
    /// SubscribeSnapshot, SubscribeRealtimeGreeks, SubscribeRealtimeOptionChain,
    /// SubscribeRealtimeOptionChainGreeks, SubscribeRealtimeGainersLosers). InstrumentIdentifier
    /// holds the identifier, the token or the product; Depth is the strikes each side of
    /// StrikePrice, or the count of gainers and of losers. Unsubscribe ends the subscription.
    /// </summary>
    [ComVisible(false)]
    public class DS_SubscribeRequest : QueryBase
    {
        public override byte MsgID { get { return 35; } }
        /// <summary>
        /// Every part follows a "-", and StrikePrice is formatted with the invariant culture, so
        /// 12.5 is always "12.5". Function "SubscribeRealtime", Exchange "ex", identifier "abc", no
        /// expiry or option type, strike 0, Period 0 and Depth 0 give
        /// "SUBSCRIBEREALTIME:EX-ABC---0-", then the Periodicity name, then "-0-0". Unsubscribe is
        /// not part of the key, so an unsubscribe has the same key as its subscription.
        /// </summary>
        public override string RefState { get { return (Function + ":" + Exchange + "-" + InstrumentIdentifier + "-" + Expiry + "-" + OptionType + "-" + StrikePrice.ToString(CultureInfo.InvariantCulture) + "-" + Periodicity + "-" + Period + "-" + Depth).ToUpper(); } }
        public string Function { get; set; }
        public string Exchange { get; set; }
        public string InstrumentIdentifier { get; set; }
        public string Expiry { get; set; }
        public string OptionType { get; set; }
        /// <summary>
        /// A double here, unlike the text strike of the option chain request.
        /// </summary>
        public double StrikePrice { get; set; }
        /// <summary>
        /// Sent as one byte like the history periodicity, but with PeriodicityType rather than
        /// HistoryType.
        /// </summary>
        public PeriodicityType Periodicity { get; set; }
        public int Period { get; set; }
        public int Depth { get; set; }
        /// <summary>
        /// Last field of the body.
        /// </summary>
        public bool Unsubscribe { get; set; }

        public DS_SubscribeRequest() { }

        public DS_SubscribeRequest(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Function = buffer.GetString();
                Exchange = buffer.GetString();
                InstrumentIdentifier = buffer.GetString();
                Expiry = buffer.GetString();
                OptionType = buffer.GetString();
                StrikePrice = buffer.GetDouble();
                // The cast back accepts any byte value, named or not.
                Periodicity = (PeriodicityType)buffer.GetByte();
                Period = buffer.GetInt32();
                Depth = buffer.GetInt32();
                Unsubscribe = buffer.GetBool();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Function);
            bytes.SetData(Exchange);
            bytes.SetData(InstrumentIdentifier);
            bytes.SetData(Expiry);
            bytes.SetData(OptionType);
            bytes.SetData(StrikePrice);
            bytes.SetData((byte)Periodicity);
            bytes.SetData(Period);
            bytes.SetData(Depth);
            bytes.SetData(Unsubscribe);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_RealtimeResult : DS_LastQuoteResult
    {
        /// <summary>
        /// MsgID 36, with DS_LastQuoteResult's fields and key. The inherited constructor checks 36
        /// because MsgID is virtual.
        /// </summary>
        public override byte MsgID { get { return 36; } }
        public DS_RealtimeResult() { }
        public DS_RealtimeResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    /// <summary>
    /// The current candle of a snapshot subscription, with its periodicity and period.
    /// </summary>
    [ComVisible(false)]
    public class DS_RealtimeSnapshotResult : DS_SnapshotResultItem
    {
        /// <summary>
        /// MsgID 37: the snapshot item's fields followed by a Periodicity byte and an Int32 Period.
        /// </summary>
        public override byte MsgID { get { return 37; } }
        public PeriodicityType Periodicity { get; set; }
        public int Period { get; set; }

        public DS_RealtimeSnapshotResult() { }

        public DS_RealtimeSnapshotResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }

        /// <summary>
        /// Runs from the base constructor. It reads the base fields first and then the two extras,
        /// matching Write.
        /// </summary>
        protected override void Read(BytesReader buffer)
        {
            base.Read(buffer);
            Periodicity = (PeriodicityType)buffer.GetByte();
            Period = buffer.GetInt32();
        }

        protected override void Write(BytesWriter bytes)
        {
            base.Write(bytes);
            bytes.SetData((byte)Periodicity);
            bytes.SetData(Period);
        }
    }

    [ComVisible(false)]
    public class DS_RealtimeGreeksResult : DS_LastQuoteOptionGreeksResult
    {
        /// <summary>
        /// MsgID 38, with the greeks layout and key inherited unchanged.
        /// </summary>
        public override byte MsgID { get { return 38; } }
        public DS_RealtimeGreeksResult() { }
        public DS_RealtimeGreeksResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_RealtimeOptionChainResult : DS_LastQuoteOptionChainResult
    {
        /// <summary>
        /// MsgID 39. The echo in block 0 is still read as the MsgID 30 option chain request.
        /// </summary>
        public override byte MsgID { get { return 39; } }
        public DS_RealtimeOptionChainResult() { }
        public DS_RealtimeOptionChainResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_RealtimeOptionChainGreeksResult : DS_LastQuoteOptionGreeksChainResult
    {
        /// <summary>
        /// Only the MsgID, 40, is set here; everything else is inherited.
        /// </summary>
        public override byte MsgID { get { return 40; } }
        public DS_RealtimeOptionChainGreeksResult() { }
        public DS_RealtimeOptionChainGreeksResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }

    [ComVisible(false)]
    public class DS_RealtimeGainersLosersResult : DS_LastGainersLosersResult
    {
        /// <summary>
        /// Only the MsgID, 41, is set here; everything else is inherited.
        /// </summary>
        public override byte MsgID { get { return 41; } }
        public DS_RealtimeGainersLosersResult() { }
        public DS_RealtimeGainersLosersResult(byte[] value, byte[] AES_key = null) : base(value, AES_key) { }
    }
    #endregion

    #region Limitation
    /// <summary>
    /// What the key may use and what this session used. Blocks: exchanges, functions, general
    /// parameters, history limitation; an empty block leaves its part null.
    /// </summary>
    [ComVisible(false)]
    public class DS_LimitationResult : QueryBase
    {
        public override byte MsgID { get { return 45; } }
        /// <summary>
        /// A constant key.
        /// </summary>
        public override string RefState { get { return "LIMITATION"; } }
        public List<DS_AllowedExchange> AllowedExchanges { get; set; }
        public List<DS_AllowedFunction> AllowedFunctions { get; set; }
        public DS_GeneralParams GeneralParams { get; set; }
        public DS_HistoryLimitation HistoryLimitation { get; set; }

        public DS_LimitationResult() { }

        public DS_LimitationResult(byte[] value, byte[] AES_key = null)
        {
            // Deflated, and the body must hold four blocks.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, true);
            if (body == null)
                return;

            var datas = Factory.GetBlockPackages(body);
            // With fewer than four blocks, all four parts stay null, even when the first blocks
            // are present.
            if (datas.Count < 4)
                return;
            // Each part is parsed only from a non-empty block. An empty block keeps the part null
            // rather than giving an empty list or a default object.
            if (datas[0].Length > 0)
                AllowedExchanges = Factory.GetBlockPackages(datas[0]).Select(itm => new DS_AllowedExchange(itm)).ToList();
            if (datas[1].Length > 0)
                AllowedFunctions = Factory.GetBlockPackages(datas[1]).Select(itm => new DS_AllowedFunction(itm)).ToList();
            if (datas[2].Length > 0)
                GeneralParams = new DS_GeneralParams(datas[2]);
            if (datas[3].Length > 0)
                HistoryLimitation = new DS_HistoryLimitation(datas[3]);
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            // Blocks in fixed order: exchanges, functions, general parameters, history limitation.
            // GetBytesBlock turns a null list into an empty array, and the reader's length check
            // maps that back to null.
            var results = BytesWriter.InsertBytes(Factory.GetBytesBlock(AllowedExchanges), new byte[0]);
            results = BytesWriter.InsertBytes(Factory.GetBytesBlock(AllowedFunctions), results);
            results = BytesWriter.InsertBytes(GeneralParams?.GetBytes(), results);
            results = BytesWriter.InsertBytes(HistoryLimitation?.GetBytes(), results);
            return Factory.CompletePacket(MsgID, results, AES_key, true);
        }
    }

    [ComVisible(false)]
    public class DS_AllowedExchange : QueryBase
    {
        public override byte MsgID { get { return 46; } }
        public override string RefState { get { return string.Empty; } }
        public string ExchangeName { get; set; }
        public int DataDelay { get; set; }
        public int AllowedInstruments { get; set; }
        public List<DS_StringType> UsedInstrumentsInThisSession { get; set; }

        public DS_AllowedExchange() { }

        public DS_AllowedExchange(byte[] value, byte[] AES_key = null)
        {
            // Block 0 is a simple packet of ExchangeName, DataDelay and AllowedInstruments. Block
            // 1 holds the used instruments.
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body == null)
                return;

            var datas = Factory.GetBlockPackages(body);
            // SimplesGetBody unwraps the scalar group that GetBytes wrapped with SimplesGetBytes.
            var buffer = new BytesReader(Factory.SimplesGetBody(datas[0]));
            ExchangeName = buffer.GetString();
            DataDelay = buffer.GetInt32();
            AllowedInstruments = buffer.GetInt32();
            // Each used instrument is a DS_StringType packet with MsgID 1, parsed with no key.
            UsedInstrumentsInThisSession = Factory.GetBlockPackages(datas[1]).Select(itm => new DS_StringType(itm)).ToList();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var buffer = new BytesWriter();
            buffer.SetData(ExchangeName);
            buffer.SetData(DataDelay);
            buffer.SetData(AllowedInstruments);
            // The same double wrap as DS_LastQuoteRequest: the scalars become one block inside
            // block 0, and the instrument strings form block 1.
            var data = BytesWriter.InsertBytes(Factory.SimplesGetBytes(buffer.GetBytes()), new byte[0]);
            data = BytesWriter.InsertBytes(Factory.GetBytesBlock(UsedInstrumentsInThisSession), data);
            return Factory.CompletePacket(MsgID, data, AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_AllowedFunction : QueryBase
    {
        public override byte MsgID { get { return 47; } }
        public override string RefState { get { return string.Empty; } }
        public string FunctionName { get; set; }
        public bool IsEnabled { get; set; }

        public DS_AllowedFunction() { }

        public DS_AllowedFunction(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                FunctionName = buffer.GetString();
                // A name string followed by one boolean.
                IsEnabled = buffer.GetBool();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(FunctionName);
            bytes.SetData(IsEnabled);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_GeneralParams : QueryBase
    {
        public override byte MsgID { get { return 48; } }
        public override string RefState { get { return string.Empty; } }
        /// <summary>
        /// Four Int32 limits, then Enabled, then ExpirationDate as invariant text.
        /// </summary>
        public int AllowedBandwidthPerHour { get; set; }
        public int AllowedBandwidthPerMonth { get; set; }
        public int AllowedCallsPerHour { get; set; }
        public int AllowedCallsPerMonth { get; set; }
        public bool Enabled { get; set; }
        public DateTime ExpirationDate { get; set; }

        public DS_GeneralParams() { }

        public DS_GeneralParams(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                AllowedBandwidthPerHour = buffer.GetInt32();
                AllowedBandwidthPerMonth = buffer.GetInt32();
                AllowedCallsPerHour = buffer.GetInt32();
                AllowedCallsPerMonth = buffer.GetInt32();
                Enabled = buffer.GetBool();
                // An expiration text that does not match the pattern becomes DateTime.MinValue.
                ExpirationDate = Factory.ParseDateSpec(buffer.GetString());
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(AllowedBandwidthPerHour);
            bytes.SetData(AllowedBandwidthPerMonth);
            bytes.SetData(AllowedCallsPerHour);
            bytes.SetData(AllowedCallsPerMonth);
            bytes.SetData(Enabled);
            // Same pattern as the reader, so the expiration keeps whole seconds only.
            bytes.SetData(ExpirationDate.ToString(@"M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// Which history periods the key may ask for, and how many records at most.
    /// </summary>
    [ComVisible(false)]
    public class DS_HistoryLimitation : QueryBase
    {
        /// <summary>
        /// MsgID 49: twenty-two flags followed by three Int32 maxima, all positional.
        /// </summary>
        public override byte MsgID { get { return 49; } }
        public override string RefState { get { return string.Empty; } }
        public bool TickEnabled { get; set; }
        public bool Minute_1Enabled { get; set; }
        public bool Minute_2Enabled { get; set; }
        public bool Minute_3Enabled { get; set; }
        public bool Minute_4Enabled { get; set; }
        public bool Minute_5Enabled { get; set; }
        public bool Minute_6Enabled { get; set; }
        public bool Minute_10Enabled { get; set; }
        public bool Minute_12Enabled { get; set; }
        public bool Minute_15Enabled { get; set; }
        public bool Minute_20Enabled { get; set; }
        public bool Minute_30Enabled { get; set; }
        public bool Hour_1Enabled { get; set; }
        public bool Hour_2Enabled { get; set; }
        public bool Hour_3Enabled { get; set; }
        public bool Hour_4Enabled { get; set; }
        public bool Hour_6Enabled { get; set; }
        public bool Hour_8Enabled { get; set; }
        public bool Hour_12Enabled { get; set; }
        public bool DayEnabled { get; set; }
        public bool WeekEnabled { get; set; }
        public bool MonthEnabled { get; set; }
        public int MaxTicks { get; set; }
        public int MaxIntraday { get; set; }
        public int MaxEOD { get; set; }

        public DS_HistoryLimitation() { }

        public DS_HistoryLimitation(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body == null)
                return;

            var buffer = new BytesReader(body);
            // The flags run: tick, minutes ascending, hours ascending, then day, week and month.
            // GetBytes uses the same order, so a new period must be added at the same place in
            // both.
            TickEnabled = buffer.GetBool();
            Minute_1Enabled = buffer.GetBool();
            Minute_2Enabled = buffer.GetBool();
            Minute_3Enabled = buffer.GetBool();
            Minute_4Enabled = buffer.GetBool();
            Minute_5Enabled = buffer.GetBool();
            Minute_6Enabled = buffer.GetBool();
            Minute_10Enabled = buffer.GetBool();
            Minute_12Enabled = buffer.GetBool();
            Minute_15Enabled = buffer.GetBool();
            Minute_20Enabled = buffer.GetBool();
            Minute_30Enabled = buffer.GetBool();
            Hour_1Enabled = buffer.GetBool();
            Hour_2Enabled = buffer.GetBool();
            Hour_3Enabled = buffer.GetBool();
            Hour_4Enabled = buffer.GetBool();
            Hour_6Enabled = buffer.GetBool();
            Hour_8Enabled = buffer.GetBool();
            Hour_12Enabled = buffer.GetBool();
            DayEnabled = buffer.GetBool();
            WeekEnabled = buffer.GetBool();
            MonthEnabled = buffer.GetBool();
            // The maxima follow the flags: ticks, intraday, end of day.
            MaxTicks = buffer.GetInt32();
            MaxIntraday = buffer.GetInt32();
            MaxEOD = buffer.GetInt32();
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(TickEnabled);
            bytes.SetData(Minute_1Enabled);
            bytes.SetData(Minute_2Enabled);
            bytes.SetData(Minute_3Enabled);
            bytes.SetData(Minute_4Enabled);
            bytes.SetData(Minute_5Enabled);
            bytes.SetData(Minute_6Enabled);
            bytes.SetData(Minute_10Enabled);
            bytes.SetData(Minute_12Enabled);
            bytes.SetData(Minute_15Enabled);
            bytes.SetData(Minute_20Enabled);
            bytes.SetData(Minute_30Enabled);
            bytes.SetData(Hour_1Enabled);
            bytes.SetData(Hour_2Enabled);
            bytes.SetData(Hour_3Enabled);
            bytes.SetData(Hour_4Enabled);
            bytes.SetData(Hour_6Enabled);
            bytes.SetData(Hour_8Enabled);
            bytes.SetData(Hour_12Enabled);
            bytes.SetData(DayEnabled);
            bytes.SetData(WeekEnabled);
            bytes.SetData(MonthEnabled);
            bytes.SetData(MaxTicks);
            bytes.SetData(MaxIntraday);
            bytes.SetData(MaxEOD);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }
    #endregion

    #region Exchange and market messages
    [ComVisible(false)]
    public class DS_LastExchangeMessagesResultItem : QueryBase
    {
        public override byte MsgID { get { return 51; } }
        /// <summary>
        /// Keyed by exchange alone, so every message of one exchange has the same key. For example,
        /// "ex" gives "EXCHANGEMESSAGE:EX".
        /// </summary>
        public override string RefState { get { return ("EXCHANGEMESSAGE:" + Exchange).ToUpper(); } }
        public string Exchange { get; set; }
        public string Message { get; set; }

        public DS_LastExchangeMessagesResultItem() { }

        public DS_LastExchangeMessagesResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                Message = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(Message);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    [ComVisible(false)]
    public class DS_LastMarketMessagesResultItem : QueryBase
    {
        public override byte MsgID { get { return 53; } }
        /// <summary>
        /// Keyed by exchange alone under "MARKETMESSAGE:". MarketType is not part of the key.
        /// </summary>
        public override string RefState { get { return ("MARKETMESSAGE:" + Exchange).ToUpper(); } }
        public string Exchange { get; set; }
        public string MarketType { get; set; }

        public DS_LastMarketMessagesResultItem() { }

        public DS_LastMarketMessagesResultItem(byte[] value, byte[] AES_key = null)
        {
            var body = Factory.GetPacketBody(MsgID, value, AES_key, false);
            if (body != null)
            {
                var buffer = new BytesReader(body);
                Exchange = buffer.GetString();
                // Exchange first, then the market type, matching GetBytes.
                MarketType = buffer.GetString();
            }
        }

        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytes = new BytesWriter();
            bytes.SetData(Exchange);
            bytes.SetData(MarketType);
            return Factory.CompletePacket(MsgID, bytes.GetBytes(), AES_key, false);
        }
    }

    /// <summary>
    /// Messages of one exchange, newest first.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastExchangeMessagesResult : DS_ItemsResult<DS_LastExchangeMessagesResultItem>
    {
        /// <summary>
        /// MsgID 50: a deflated list of MsgID 51 items. The items keep the order of their blocks.
        /// </summary>
        public override byte MsgID { get { return 50; } }
        public DS_LastExchangeMessagesResult() { }
        public DS_LastExchangeMessagesResult(byte[] value, byte[] AES_key = null) : base(value, AES_key, itm => new DS_LastExchangeMessagesResultItem(itm)) { }
    }

    /// <summary>
    /// Market status messages of one exchange, newest first.
    /// </summary>
    [ComVisible(false)]
    public class DS_LastMarketMessagesResult : DS_ItemsResult<DS_LastMarketMessagesResultItem>
    {
        /// <summary>
        /// MsgID 52: a deflated list of MsgID 53 items.
        /// </summary>
        public override byte MsgID { get { return 52; } }
        public DS_LastMarketMessagesResult() { }
        public DS_LastMarketMessagesResult(byte[] value, byte[] AES_key = null) : base(value, AES_key, itm => new DS_LastMarketMessagesResultItem(itm)) { }
    }
    #endregion
}
