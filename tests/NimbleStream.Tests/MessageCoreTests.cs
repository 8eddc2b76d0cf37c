/*
 * Checks the message classes' serialization without a server. Most tests build a message, turn it
 * into bytes with GetBytes and read it back through the byte-array constructor, then compare
 * fields, text forms or RefState. Further tests cover optional AES encryption, packets that don't
 * match the message type, CSV export, and the RSA helper's key generation and chunked encryption.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using syraVik.DataStream;
using Xunit;

namespace NimbleStream.Tests
{
    public class MessageCoreTests
    {
        /// <summary>
        /// A fixed time with whole seconds, used both as a field value and as the expected value in
        /// round trips.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2024, 10, 25, 14, 5, 7);

        [Fact]
        public void PlainMessageRoundTripsEveryField()
        {
            var sent = new DS_ApplicationAccessResult
            {
                UserName = "Asha", UserEmail = "asha@example.com", PhoneNumber = "+91 98",
                Premium = true, Activated = false, Enabled = true,
                StreamAPIEndpoint = "127.0.0.1:4525", StreamAPIKey = "key", LicenseExpiration = Time, ErrorMessage = null
            };

            var got = new DS_ApplicationAccessResult(sent.GetBytes());

            // ToString is compared as a whole, so every field must survive, and the null message
            // must stay null rather than become empty.
            Assert.Equal(sent.ToString(), got.ToString());
            Assert.Null(got.ErrorMessage);
        }

        [Fact]
        public void AesKeyIsNeededToReadTheMessageBack()
        {
            // A 32-byte key, which AES takes as a 256-bit key. The same key must be passed to read
            // the bytes back.
            var key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            var sent = new DS_RegisterApplicationRequest { UserName = "Asha", UserEmail = "a@b.c", PhoneNumber = "1", AppID = "A", BrokerName = "B", AppName = "N" };
            var bytes = sent.GetBytes(key);

            var got = new DS_RegisterApplicationRequest(bytes, key);

            Assert.Equal(new[] { "Asha", "a@b.c", "1", "A", "B", "N" }, new[] { got.UserName, got.UserEmail, got.PhoneNumber, got.AppID, got.BrokerName, got.AppName });
            Assert.DoesNotContain("Asha", System.Text.Encoding.UTF8.GetString(bytes));
            // A reversed key must throw rather than return wrong fields.
            Assert.ThrowsAny<Exception>(() => new DS_RegisterApplicationRequest(bytes, key.Reverse().ToArray()));
        }

        [Fact]
        public void CompressedNestedAnswerKeepsItsRequestAndItems()
        {
            var sent = new DS_LastGainersLosersResult
            {
                Request = new DS_LastGainersLosersRequest { Exchange = "nfo", Count = 3 },
                Result = new[] { new DS_LastQuoteResult { Exchange = "NFO", InstrumentIdentifier = "NIFTY-I", LastTradePrice = 25012.5, ServerTime = Time } }
            };

            var got = new DS_LastGainersLosersResult(sent.GetBytes());

            // The request's exchange was sent in lower case, and the expected RefState holds it in
            // upper case.
            Assert.Equal("GAINERSLOSERSLASTREALTIME:NFO30", got.Request.RefState);
            var quote = Assert.Single(got.Result);
            Assert.Equal(("NIFTY-I", 25012.5, Time), (quote.InstrumentIdentifier, quote.LastTradePrice, quote.ServerTime));
            // A packet with an empty body reads back as an empty Result, not null.
            Assert.Empty(new DS_LastGainersLosersResult(Factory.CompletePacket(110, new byte[0], null, true)).Result);
        }

        [Fact]
        public void HistoryAnswerRoundTripsRequestWindowAndCandles()
        {
            var request = new DS_HistoryRequest { Exchange = "NFO", InstrumentIdentifier = "NIFTY-I", Periodicity = HistoryType.Minute, Period = 5, Max = 10, From = Time, To = null, UserTag = "req-1" };
            var sent = new DS_HistoryOHLCResult
            {
                Request = request,
                Result = new List<DS_HistoryOHLCResultItem> { new DS_HistoryOHLCResultItem { LastTradeTime = Time, Open = 1, High = 3, Low = 0.5, Close = 2, TradedQty = 7 } }
            };

            var got = new DS_HistoryOHLCResult(sent.GetBytes());

            // From, an unset To and the user tag travel inside the answer along with the request,
            // so the answer's RefState matches the request's.
            Assert.Equal(request.RefState, got.RefState);
            Assert.Equal((Time, (DateTime?)null, "req-1"), (got.Request.From.Value, got.Request.To, got.Request.UserTag));
            Assert.Equal((Time, 3.0, 7), (got.Result[0].LastTradeTime, got.Result[0].High, got.Result[0].TradedQty));
        }

        [Fact]
        public void SnapshotAnswerKeepsReferenceItemsAndRequestBlocks()
        {
            var request = new DS_SnapshotRequest { Exchange = "NFO", Periodicity = PeriodicityType.MINUTE, Period = 0, Instruments = new List<DS_StringType> { new DS_StringType("NIFTY-I") }, IsShortIdentifiers = true };
            var sent = new DS_SnapshotResult
            {
                RequestRef = new DS_StringType(request.RefState),
                Request = request,
                Result = new List<DS_SnapshotResultItem> { new DS_SnapshotResultItem { Exchange = "NFO", InstrumentIdentifier = "NIFTY-I", Close = 25010, LastTradeTime = Time } }
            };

            var got = new DS_SnapshotResult(sent.GetBytes());

            Assert.Equal("SNAPSHOT:NFOMINUTE1LM0NIFTY-ITRUE", got.RefState);
            // Period 0 was sent, yet the test expects the read-back request to report period 1.
            Assert.Equal(1, got.Request.Period);
            Assert.True(got.Request.IsShortIdentifiers);
            Assert.Equal((25010.0, Time), (got.Result[0].Close, got.Result[0].LastTradeTime));
        }

        [Fact]
        public void PacketOfAnotherMsgIdLeavesDefaults()
        {
            var other = new DS_DeactivateApplicationResult { Message = "x" }.GetBytes();

            // A packet of another message type, empty bytes or null each leave the fields at their
            // defaults instead of throwing, and RefState falls back to an empty string.
            Assert.Null(new DS_RegisterApplicationResult(other).Message);
            var history = new DS_HistoryTickResult(other);
            Assert.Null(history.Request);
            Assert.Null(history.Result);
            Assert.Equal(string.Empty, history.RefState);
            Assert.Null(new DS_LastQuoteOptionGreeksChainResult(new byte[0]).Result);
            Assert.Equal(DateTime.MinValue, new DS_OptionGreeksChainWithQuoteResult(null).LastTradeTime);
        }

        [Fact]
        public void CsvLinesHaveHeaderAndOneRowAnItem()
        {
            var result = new DS_HistoryOHLCResult
            {
                Result = new List<DS_HistoryOHLCResultItem>
                {
                    new DS_HistoryOHLCResultItem { LastTradeTime = Time, Open = 1, Close = 2 },
                    new DS_HistoryOHLCResultItem { LastTradeTime = Time.AddMinutes(1), Open = 2, Close = 3 }
                }
            };
            var row = new DS_OptionGreeksChainWithQuoteResult { Exchange = "NFO", InstrumentIdentifier = "X", AverageTradedPrice = 3.14159, BuyPrice = 12.5, Close = 7.0 };

            var lines = result.GetCsvLines();
            var rowValues = row.GetCsvLines()[1].Split(',');

            // Expects the header plus one line for each of the two candles. The second line ends
            // with zeros for lot, quantity, open interest, high and low around its open of 2 and
            // close of 3.
            Assert.Equal(3, lines.Length);
            Assert.Equal("LastTradeTime,QuotationLot,TradedQty,OpenInterest,Open,High,Low,Close", lines[0]);
            Assert.EndsWith(",0,0,0,2,0,0,3", lines[2]);
            // The expected text shows 3.14159 cut to two decimals, 12.5 unchanged and 7.0 written
            // as "7".
            Assert.Equal(new[] { "3.14", "12.5" }, rowValues.Skip(3).Take(2));
            Assert.Equal("7", rowValues[6]);
            // GetCsv is expected to be the same lines joined with the platform's line separator.
            Assert.Equal(string.Join(Environment.NewLine, lines), result.GetCsv());
        }

        [Fact]
        public void DefaultCsvListsPlainPropertiesAndAppendSkipsTheHeader()
        {
            var message = new DS_DeactivateApplicationRequest { UserEmail = "a@b.c", AppName = "NimbleExcel" };
            var path = Path.GetTempFileName();
            try
            {
                // The first save writes the header and the row; the append adds the row alone,
                // which gives three lines.
                message.SaveToCsv(path, false);
                message.SaveToCsv(path, true);

                Assert.Equal(new[] { "UserEmail,AppName", "a@b.c,NimbleExcel", "a@b.c,NimbleExcel" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RsaManagerGeneratesKeysAndEncryptsInChunks()
        {
            var manager = new RSAManager();
            RSAManager.RSAKeys keys = null;
            using (var done = new ManualResetEventSlim())
            {
                // Key generation finishes on an event, and the wait is bounded at two minutes.
                manager.GenerateKeyComplete += (s, k) => { keys = k; done.Set(); };
                manager.GenerateKey();
                Assert.True(done.Wait(TimeSpan.FromMinutes(2)));
            }
            var data = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();

            var encrypted = RSAManager.RsaEncryption(keys.PublicKey, data);

            // The 500 bytes come back as three 256-byte blocks, the block size of a 2048-bit RSA
            // key, so the data is encrypted as three chunks.
            Assert.Equal(3 * 256, encrypted.Length);
            Assert.Equal(data, RSAManager.RsaDecryption(keys.PrivateKey, encrypted));
            // A string that isn't a key gives an empty array rather than an exception.
            Assert.Empty(RSAManager.RsaEncryption("not a key", data));
        }
    }
}
