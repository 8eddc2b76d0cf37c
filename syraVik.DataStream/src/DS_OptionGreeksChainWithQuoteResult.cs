/*
 * Defines message 28, one option row that combines a last quote with greeks and related measures.
 * The byte constructor reads a fixed sequence: two strings, a time string, then doubles, Int32
 * values and a bool in a set order. GetBytes writes that exact sequence back, uncompressed.
 * GetCsvLines gives a header line and one value line whose column order is independent of the wire
 * order. RefState builds the row's key from Exchange, InstrumentIdentifier and Delay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    [ComVisible(false)]
    public class DS_OptionGreeksChainWithQuoteResult : QueryBase
    {
        #region Properties

        public override byte MsgID
        {
            get { return 28; }
        }

        public override string RefState
        {
            // For example, Exchange "abc", InstrumentIdentifier "xyz" and Delay 0 give
            // "OPTIONGREEKSCHAINLASTREALTIME:ABCXYZLM0". Nothing separates the exchange from the
            // identifier.
            get { return ("OPTIONGREEKSCHAINLASTREALTIME:" + this.Exchange + this.InstrumentIdentifier + "LM" + Delay).ToUpper(); }
        }

        /// <summary>
        /// Delay is carried on the wire right after PreOpen, but it does not appear in the CSV
        /// output.
        /// </summary>
        public int Delay { get; set; }

        public string Exchange { get; set; }

        public string InstrumentIdentifier { get; set; }

        /// <summary>
        /// LastTradeTime travels as text. Factory.ParseDateSpec reads it, and GetBytes writes it
        /// with an invariant month/day/year, 12-hour pattern.
        /// </summary>
        public DateTime LastTradeTime { get; set; }

        public double BuyPrice { get; set; }

        public double LastTradePrice { get; set; }

        public double SellPrice { get; set; }

        public double AverageTradedPrice { get; set; }

        /// <summary>
        /// The Int32 properties are read with GetInt32 and the doubles with GetDouble. Changing a
        /// property's type means changing both the reader call and what GetBytes writes.
        /// </summary>
        public Int32 BuyQty { get; set; }

        public double Close { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public Int32 LastTradeQty { get; set; }

        public double Open { get; set; }

        public Int32 OpenInterest { get; set; }

        public double QuotationLot { get; set; }

        public Int32 SellQty { get; set; }

        public Int32 TotalQtyTraded { get; set; }

        public double Value { get; set; }

        public bool PreOpen { get; set; }

        public double PriceChange { get; set; }

        public double PriceChangePercentage { get; set; }

        public Int32 OpenInterestChange { get; set; }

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
        #endregion

        public DS_OptionGreeksChainWithQuoteResult()
        {
        }

        /// <summary>
        /// The AES_key parameter is accepted to match the other message constructors.
        /// </summary>
        public DS_OptionGreeksChainWithQuoteResult(byte[] value, byte[] AES_key = null)
        {
            
            // The body is fetched without compression, unlike the chain packet that wraps these
            // rows. A null body leaves every number at zero and every string null.
            var body = Factory.GetPacketBody(this.MsgID, value);
            if (body == null)
                return;
            

            // From here on, each call consumes the next field in order. Inserting or removing a
            // read shifts every field after it.
            var bytesReader = new BytesReader(body);

            this.Exchange = bytesReader.GetString();

            this.InstrumentIdentifier = bytesReader.GetString();

            // The time string is third in the body, coming after Exchange and
            // InstrumentIdentifier.
            this.LastTradeTime = Factory.ParseDateSpec(bytesReader.GetString());

            this.AverageTradedPrice = bytesReader.GetDouble();

            this.BuyPrice = bytesReader.GetDouble();

            this.BuyQty = bytesReader.GetInt32();

            this.Close = bytesReader.GetDouble();

            this.High = bytesReader.GetDouble();

            this.Low = bytesReader.GetDouble();

            this.LastTradePrice = bytesReader.GetDouble();

            this.LastTradeQty = bytesReader.GetInt32();

            this.Open = bytesReader.GetDouble();

            this.OpenInterest = bytesReader.GetInt32();

            this.QuotationLot = bytesReader.GetDouble();

            this.SellPrice = bytesReader.GetDouble();

            this.SellQty = bytesReader.GetInt32();

            this.TotalQtyTraded = bytesReader.GetInt32();

            this.Value = bytesReader.GetDouble();

            // PreOpen is the only bool in the layout, and Delay follows it. This pair sits between
            // Value and PriceChange, and GetBytes mirrors that position.
            this.PreOpen = bytesReader.GetBool();

            this.Delay = bytesReader.GetInt32();

            this.PriceChange = bytesReader.GetDouble();

            this.PriceChangePercentage = bytesReader.GetDouble();

            this.OpenInterestChange = bytesReader.GetInt32();

            this.IV = bytesReader.GetDouble();

            this.Delta = bytesReader.GetDouble();

            this.Theta = bytesReader.GetDouble();

            this.Vega = bytesReader.GetDouble();

            this.Gamma = bytesReader.GetDouble();

            this.IVVwap = bytesReader.GetDouble();

            this.Vanna = bytesReader.GetDouble();

            this.Charm = bytesReader.GetDouble();

            this.Speed = bytesReader.GetDouble();

            this.Zomma = bytesReader.GetDouble();

            this.Color = bytesReader.GetDouble();

            this.Volga = bytesReader.GetDouble();

            this.Veta = bytesReader.GetDouble();

            this.ThetaGammaRatio = bytesReader.GetDouble();

            this.ThetaVegaRatio = bytesReader.GetDouble();

            this.DTR = bytesReader.GetDouble();
        }

        #region public methods
        /// <summary>
        /// The write order here is the contract with the constructor above. High, Low and
        /// LastTradePrice stay in wire order even though the CSV lists them differently.
        /// </summary>
        public override byte[] GetBytes(byte[] AES_key = null)
        {
            var bytesWriter = new BytesWriter();
            bytesWriter.SetData(this.Exchange);
            bytesWriter.SetData(this.InstrumentIdentifier);
            // InvariantCulture fixes the AM/PM designator and the separators, so ParseDateSpec
            // sees the same text on any machine.
            bytesWriter.SetData(this.LastTradeTime.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture));

            bytesWriter.SetData(this.AverageTradedPrice);

            bytesWriter.SetData(this.BuyPrice);

            bytesWriter.SetData(this.BuyQty);

            bytesWriter.SetData(this.Close);

            bytesWriter.SetData(this.High);

            bytesWriter.SetData(this.Low);

            bytesWriter.SetData(this.LastTradePrice);

            bytesWriter.SetData(this.LastTradeQty);

            bytesWriter.SetData(this.Open);

            bytesWriter.SetData(this.OpenInterest);

            bytesWriter.SetData(this.QuotationLot);

            bytesWriter.SetData(this.SellPrice);

            bytesWriter.SetData(this.SellQty);

            bytesWriter.SetData(this.TotalQtyTraded);

            bytesWriter.SetData(this.Value);

            bytesWriter.SetData(this.PreOpen);

            bytesWriter.SetData(this.Delay);

            bytesWriter.SetData(this.PriceChange);

            bytesWriter.SetData(this.PriceChangePercentage);

            bytesWriter.SetData(this.OpenInterestChange);

            bytesWriter.SetData(this.IV);
            bytesWriter.SetData(this.Delta);
            bytesWriter.SetData(this.Theta);
            bytesWriter.SetData(this.Vega);
            bytesWriter.SetData(this.Gamma);
            bytesWriter.SetData(this.IVVwap);
            bytesWriter.SetData(this.Vanna);
            bytesWriter.SetData(this.Charm);
            bytesWriter.SetData(this.Speed);
            bytesWriter.SetData(this.Zomma);
            bytesWriter.SetData(this.Color);
            bytesWriter.SetData(this.Volga);
            bytesWriter.SetData(this.Veta);
            bytesWriter.SetData(this.ThetaGammaRatio);
            bytesWriter.SetData(this.ThetaVegaRatio);
            bytesWriter.SetData(this.DTR);

            // CompletePacket is called with only the id and the body, so the result is
            // uncompressed, matching how the constructor reads it.
            return Factory.CompletePacket(this.MsgID, bytesWriter.GetBytes());
        }



        /// <summary>
        /// "0.##" keeps at most two decimals and drops trailing zeros: 3.14159 becomes "3.14" and
        /// 2.0 becomes "2".
        /// </summary>
        const string _numFormat = "0.##";
        /// <summary>
        /// Returns two lines: a header with 38 column names and a single value line. Delay and
        /// MsgID are not included.
        /// </summary>
        public override string[] GetCsvLines()
        {
            var lines = new List<string>();
            // The header order must match the value array below column for column. Both list 38
            // entries, and LastTradePrice and LastTradeQty come before Low.
            lines.Add(string.Join(",", new string[] {"Exchange",
            "InstrumentIdentifier",
            "LastTradeTime",
            "AverageTradedPrice",
            "BuyPrice",
            "BuyQty",
            "Close",
            "High",
            "LastTradePrice",
            "LastTradeQty",
            "Low",
            "Open",
            "OpenInterest",
            "PreOpen",
            "QuotationLot",
            "SellPrice",
            "SellQty",
            "TotalQtyTraded",
            "Value",
            "PriceChange",
            "PriceChangePercentage",
            "OpenInterestChange",
            "IV",
            "Delta",
            "Theta",
            "Vega",
            "Gamma",
            "IVVwap",
            "Vanna",
            "Charm",
            "Speed",
            "Zomma",
            "Color",
            "Volga",
            "Veta",
            "ThetaGammaRatio",
            "ThetaVegaRatio",
            "DTR"
            }));

            // The time uses _culture, while the doubles are formatted with _numFormat under the
            // current thread culture. Int32 columns go through string.Join's own ToString, and
            // PreOpen is lower-cased to "true" or "false".
            lines.Add(string.Join(",", new object[] {this.Exchange,
                this.InstrumentIdentifier,
                this.LastTradeTime.ToString("M/d/yyyy h:mm:ss tt", _culture),

                this.AverageTradedPrice.ToString(_numFormat),
                this.BuyPrice.ToString(_numFormat),
                this.BuyQty,
                this.Close.ToString(_numFormat),
                this.High.ToString(_numFormat),
                this.LastTradePrice.ToString(_numFormat),
                this.LastTradeQty,
                this.Low.ToString(_numFormat),
                this.Open.ToString(_numFormat),
                this.OpenInterest,
                this.PreOpen.ToString().ToLower(),
                this.QuotationLot.ToString(_numFormat),
                this.SellPrice.ToString(_numFormat),
                this.SellQty,
                this.TotalQtyTraded,
                this.Value.ToString(_numFormat),
                this.PriceChange.ToString(_numFormat),
                this.PriceChangePercentage.ToString(_numFormat),
                this.OpenInterestChange,
                this.IV.ToString(_numFormat),
                this.Delta.ToString(_numFormat),
                this.Theta.ToString(_numFormat),
                this.Vega.ToString(_numFormat),
                this.Gamma.ToString(_numFormat),
                this.IVVwap.ToString(_numFormat),
                this.Vanna.ToString(_numFormat),
                this.Charm.ToString(_numFormat),
                this.Speed.ToString(_numFormat),
                this.Zomma.ToString(_numFormat),
                this.Color.ToString(_numFormat),
                this.Volga.ToString(_numFormat),
                this.Veta.ToString(_numFormat),
                this.ThetaGammaRatio.ToString(_numFormat),
                this.ThetaVegaRatio.ToString(_numFormat),
                this.DTR.ToString(_numFormat)
                }));
            // One header plus one row, for a total of two lines.
            return lines.ToArray();
        }

        #endregion
    }
}
