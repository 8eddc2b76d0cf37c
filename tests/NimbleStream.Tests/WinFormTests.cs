/*
 * Drives frmMain through its private controls, read by reflection through Ui. MainForm picks a
 * function in cbxFunction, types values into the ctlParameter text boxes and clicks btnRun. It
 * then polls txtResults until the text added since the click holds every expected string.
 * ConnectedForm is the class fixture: it starts a server and a form, connects and authenticates
 * once, and all WinFormTests tests share that form and its growing log. Tests that need a fresh or
 * unconnected form create their own MainForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NimbleStreamWinFormExample;
using NimbleStreamWinFormExample.FuncObjects;
using Xunit;

namespace NimbleStream.Tests
{
    /// <summary>
    /// frmMain as the program shows it, driven through its own controls: choose the function,
    /// type into its parameter boxes, press Run, read the Results box.
    /// </summary>
    public sealed class MainForm : IDisposable
    {
        public readonly frmMain Form;

        public MainForm()
        {
            // Created and shown on the Ui loop thread so the form's handle and message handling
            // belong to that thread.
            Form = Ui.Run(() => { var form = new frmMain(); form.Show(); return form; });
        }

        /// <summary>
        /// Reads a private field by name. A wrong name makes GetField return null, and the GetValue
        /// call then throws.
        /// </summary>
        public T Control<T>(string name) { return (T)Ui.Field(Form, name); }

        public string Log { get { return Ui.Run(() => Control<TextBox>("txtResults").Text); } }

        /// <summary>
        /// Touches controls directly, so callers must invoke it on the UI thread.
        /// </summary>
        public void Choose(string function, params string[] settings)
        {
            var combo = Control<ComboBox>("cbxFunction");
            // First throws if no listed function has exactly this name.
            combo.SelectedItem = combo.Items.Cast<ApiFunction>().First(f => f.Name == function);
            foreach (var setting in settings)
            {
                // Splits only at the first '=', so the value may itself contain '='. "host=" gives
                // an empty value.
                var parts = setting.Split(new[] { '=' }, 2);
                // Matches the first parameter box whose name starts with the key,
                // case-sensitively. For example, "from" finds "from (MM-dd-yyyy HH:mm:ss)". Later
                // settings for the same box overwrite earlier ones.
                var box = Control<FlowLayoutPanel>("pnlParameters").Controls.Cast<ctlParameter>().First(c => c.Value.Name.StartsWith(parts[0]));
                ((TextBox)Ui.Field(box, "txtValue")).Text = parts[1];
            }
        }

        /// <summary>
        /// Runs the function and returns what it added to the Results box once every expected text
        /// is there, or after the wait.
        /// </summary>
        public string Run(string function, string[] expected, params string[] settings)
        {
            // Records the current log length so only the text this call adds is returned and
            // checked.
            var start = Log.Length;
            Ui.Run(() =>
            {
                Choose(function, settings);
                Control<Button>("btnRun").PerformClick();
            });
            // WaitFor also returns after its timeout. The text returned then lacks some expected
            // strings, and the caller's assertions report what is missing.
            return Ui.WaitFor(() => Control<TextBox>("txtResults").Text.Substring(start), text => expected.All(text.Contains));
        }

        public void Dispose()
        {
            Ui.Run(() => Form.Close());
        }
    }

    /// <summary>
    /// Field initializers run in order: the server starts before the form exists, and the
    /// constructor then uses its port.
    /// </summary>
    public sealed class ConnectedForm : IDisposable
    {
        public readonly StandInServer Server = new StandInServer();
        public readonly MainForm Form = new MainForm();

        public ConnectedForm()
        {
            // Connect must finish before Authenticate is sent; each Run waits for its log line
            // before the next starts.
            Form.Run("ConnectAsync", new[] { "Connection Complete" }, "host=127.0.0.1", "port=" + Server.Port);
            Form.Run("Authenticate", new[] { "Authentication complete" }, "password=" + StandInServer.Key);
        }

        public void Dispose()
        {
            // Closes the form before stopping the server it is connected to.
            Form.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one ConnectedForm for the whole class, so tests share its connection and log
    /// and must only read the text they add.
    /// </summary>
    public class WinFormTests : IClassFixture<ConnectedForm>
    {
        private readonly ConnectedForm _fixture;

        public WinFormTests(ConnectedForm fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Each case gives the function, the strings its answer must add to the log, and any
        /// parameter settings; boxes not set keep the values the form fills in. Tabs around a value
        /// such as "\tNIFTY\t" require a whole field, not just a substring.
        /// </summary>
        public static IEnumerable<object[]> Lookups()
        {
            yield return Case("GetExchanges", new[] { "received ExchangesResult", "NFO", "NSE", "MCX" });
            yield return Case("GetInstrumentTypes", new[] { "received InstrumentTypesResult", "FUTIDX", "OPTIDX" });
            yield return Case("GetProducts", new[] { "received ProductsResult", "\tNIFTY\t" });
            yield return Case("GetExpiryDates", new[] { "received ExpiryDatesResult", "31OCT2024", "28NOV2024" });
            yield return Case("GetStrikePrices", new[] { "received StrikePricesResult", "24900", "25000", "25100" });
            yield return Case("GetInstruments", new[] { "received InstrumentsResult", "CRUDEOIL-I\tCRUDE OIL NOV FUT\tCRUDEOIL\t19NOV2024" });
            yield return Case("GetInstrumentsOnSearch", new[] { "received InstrumentsOnSearchResult", "GOLD-I" }, "Search=gold");
            yield return Case("GetServerInfo", new[] { "\tServerID\tDataFeedServer@" });
            yield return Case("GetLimitation", new[] { "ExchangeName: NFO", "AllowedInstruments: 8", "FunctionName: GetHistory", "AllowedCallsPerHour: 3000", "MaxEOD: 2000" });
            yield return Case("GetLastQuote", new[] { "received LastQuoteResult", "\tNIFTY-I\t" });
            yield return Case("GetLastQuoteShort", new[] { "received LastQuoteShortResult", "\tINFY-EQ\t" }, "instrumentIdentifier=INFY-EQ", "exchange=NSE", "isShortidentifier=true");
            yield return Case("GetLastQuoteShortWithClose", new[] { "received LastQuoteShortWithCloseResult", "\tNIFTY-II\t" }, "instrumentIdentifier=NIFTY-II");
            yield return Case("GetLastQuoteArray", new[] { "received LastQuoteArrayResult", "\tNIFTY-I\t", "\tNIFTY-II\t" });
            yield return Case("GetLastQuoteArrayShort", new[] { "received LastQuoteArrayShortResult", "\tRELIANCE\t\t", "\tSBIN\t\t" }, "exchange=NSE", "instrumentIdentifier=RELIANCE,SBIN");
            yield return Case("GetLastQuoteArrayShortWithClose", new[] { "received LastQuoteArrayShortWithCloseResult", "\tNIFTY-II\t" });
            yield return Case("GetSnapshot", new[] { "received SnapshotResult", "\tNFO\tNIFTY-I\t", "\tNFO\tNIFTY-II\t" });
            yield return Case("GetExchangeSnapshot", new[] { "received ExchangeSnapshotResult", "\tNFO\tNIFTY-I\t", "\tNFO\tNIFTY-II\t" });
            yield return Case("GetLastQuoteOptionChain", new[] { "received OptionChain", "\t6" });
            yield return Case("GetLastQuoteOptionGreeks", new[] { "Token: 52534\tTimestamp:" });
            yield return Case("GetLastQuoteArrayOptionGreeks", new[] { "received LastQuoteArrayOptionGreeksResult", "\tNFO\t52533\t", "\tNFO\t52534\t" }, "Tokens=52533,52534");
            yield return Case("GetLastQuoteOptionGreeksChain", new[] { "received LastQuoteOptionGreeksChainResult", "\t2" });
            yield return Case("GetTopGainersLosers", new[] { "received LastGainersLosersResult", "Results for Exchange: NFO" });
            yield return Case("GetHistoryGreeks", new[] { "received HistoryGreeksResult", "Instrument: NIFTY31OCT2425000CE", "\t0.0" });
        }

        /// <summary>
        /// Packs one MemberData row; settings is an empty array when none are given.
        /// </summary>
        private static object[] Case(string function, string[] expected, params string[] settings)
        {
            return new object[] { function, expected, settings };
        }

        [Theory]
        [MemberData(nameof(Lookups))]
        public void FunctionLogsItsAnswer(string function, string[] expected, string[] settings)
        {
            var added = _fixture.Form.Run(function, expected, settings);

            Assert.All(expected, text => Assert.Contains(text, added));
            // A server error line in the added text fails the case even if the expected strings
            // also appear.
            Assert.DoesNotContain("returned error", added);
        }

        [Fact]
        public void EachAnswerIsLoggedOnce()
        {
            var form = _fixture.Form;
            var start = form.Log.Length;
            form.Run("GetLastQuoteShort", new[] { "received LastQuoteShortResult" }, "instrumentIdentifier=INFY-EQ", "exchange=NSE", "isShortidentifier=true");
            form.Run("GetExchanges", new[] { "received ExchangesResult" });

            // The second request gives time for a repeated first answer to arrive. The log is
            // split on '\n', so each line still ends in '\r', and exactly one line may end with
            // the first answer's text.
            Assert.Single(form.Log.Substring(start).Split('\n'), line => line.EndsWith("received LastQuoteShortResult\r"));
        }

        [Fact]
        public void GetHistoryGivesCandlesWithTheRequestIdAndTicksUpToMax()
        {
            var candles = _fixture.Form.Run("GetHistory", new[] { "\treq-7\r\n" }, "requestId=req-7");
            // Tick periodicity with max=3, over a range from two days ago to tomorrow, formatted
            // the way the date boxes expect.
            var ticks = _fixture.Form.Run("GetHistory", new[] { "received HistoryTickResult", "\tall\r\n" }, "periodicity=Tick", "max=3", "requestId=all",
                "from=" + DateTime.Today.AddDays(-2).ToString("MM-dd-yyyy HH:mm:ss"), "to=" + DateTime.Today.AddDays(1).ToString("MM-dd-yyyy HH:mm:ss"));

            Assert.Contains("Received HistoryOHLCResult", candles);
            Assert.Contains("Instrument: NIFTY-I", candles);
            // Each tick row ends with the request ID, so counting lines that end in "\tall\r"
            // counts rows; max=3 must yield exactly 3.
            Assert.Equal(3, ticks.Split('\n').Count(line => line.EndsWith("\tall\r")));
        }

        /// <summary>
        /// The first entry after the expected texts is the name of the unsubscribe parameter. Its
        /// case differs between functions because box names are matched case-sensitively.
        /// </summary>
        public static IEnumerable<object[]> Subscriptions()
        {
            yield return Case("SubscribeRealtime", new[] { "received RealtimeResult", "\tNIFTY-I\t" }, "unsubscribe");
            yield return Case("SubscribeSnapshot", new[] { "received RealtimeSnapshotResult", "\tMINUTE\tNFO\tNIFTY-I\t" }, "unsubscribe");
            yield return Case("SubscribeRealtimeGreeks", new[] { "received RealtimeGreeksResult", "\tNFO\t52534\t" }, "Unsubscribe", "Token=52534");
            yield return Case("SubscribeOptionChain", new[] { "received RealtimeOptionChainResult", "OPTIDX_NIFTY_31OCT2024_CE_24900" }, "Unsubscribe");
            yield return Case("SubscribeOptionChainGreeks", new[] { "received RealtimeOptionChainGreeksResult", "OPTIDX_NIFTY_31OCT2024_PE_25100" }, "Unsubscribe");
            yield return Case("SubscribeTopGainersLosers", new[] { "received RealtimeGainersLosersResult", "Results for Exchange: NFO" }, "Unsubscribe");
        }

        [Theory]
        [MemberData(nameof(Subscriptions))]
        public void SubscriptionPushesUntilUnsubscribed(string function, string[] expected, string[] flagAndSettings)
        {
            var flag = flagAndSettings[0];
            var settings = flagAndSettings.Skip(1).ToArray();

            // flag=False subscribes and waits for the first push; the same settings with flag=True
            // then unsubscribe.
            var pushed = _fixture.Form.Run(function, expected, settings.Concat(new[] { flag + "=False" }).ToArray());
            var stopped = _fixture.Form.Run(function, new[] { "Request [35] accepted" }, settings.Concat(new[] { flag + "=True" }).ToArray());
            // Lets any pushes still on their way reach the log before the tail after the last
            // acceptance line is read.
            Thread.Sleep(1200);
            var form = _fixture.Form;
            var tail = form.Log.Substring(form.Log.LastIndexOf("Request [35] accepted", StringComparison.Ordinal));

            Assert.All(expected, text => Assert.Contains(text, pushed));
            Assert.Contains("Request [35] accepted", stopped);
            // expected[0] is the "received …" line of the push, so it must not appear after the
            // unsubscribe was accepted.
            Assert.DoesNotContain(expected[0], tail);
        }

        [Fact]
        public void ServerRefusalIsLogged()
        {
            var added = _fixture.Form.Run("GetLastQuote", new[] { "returned error" }, "instrumentIdentifier=NOSUCH");

            // The whole refusal line must appear, including the instrument and exchange named in
            // the server's message.
            Assert.Contains("Server returned error for last request [22]: Instrument(s) 'NOSUCH' not found on NFO.", added);
        }

        [Fact]
        public void ChoosingAFunctionShowsItsDescriptionSignatureAndBoxes()
        {
            // A separate, unconnected form, so choosing a function here leaves the shared fixture
            // form untouched.
            using (var form = new MainForm())
            {
                var shown = Ui.Run(() =>
                {
                    // Choose is called without settings, so the boxes show the function's own
                    // parameter list.
                    form.Choose("GetExchangeSnapshot");
                    var boxes = form.Control<FlowLayoutPanel>("pnlParameters").Controls.Cast<ctlParameter>().Select(c => c.Value.Name);
                    return new[] { form.Control<Label>("lblFunction").Text, form.Control<TextBox>("txtDescription").Text, string.Join(",", boxes) };
                });

                Assert.StartsWith("GetExchangeSnapshots(exchange, periodicity", shown[0]);
                Assert.Contains("'ExchangeSnapshotResult' event", shown[1]);
                // Box names in order, with the date boxes' names carrying their expected format.
                Assert.Equal("exchange,periodicity,period,instrumentType,from (MM-dd-yyyy HH:mm:ss),to (MM-dd-yyyy HH:mm:ss),userTag", shown[2]);
            }
        }

        [Fact]
        public void ConnectAuthenticateAndDisconnectAreLogged()
        {
            // A second form with its own connection to the fixture's server, so disconnecting does
            // not affect the other tests.
            using (var form = new MainForm())
            {
                // A freshly freed port has nothing listening, so the connect attempt fails and
                // logs so.
                var failed = form.Run("ConnectAsync", new[] { "Connect Failed" }, "host=127.0.0.1", "port=" + StandInServer.FreePort());
                var connected = form.Run("ConnectAsync", new[] { "Connection Complete" }, "host=127.0.0.1", "port=" + _fixture.Server.Port);
                var refused = form.Run("Authenticate", new[] { "Authentication failed" }, "password=wrong");
                var complete = form.Run("Authenticate", new[] { "Authentication complete" }, "password=" + StandInServer.Key);
                var answered = form.Run("GetExchanges", new[] { "received ExchangesResult" });
                // An empty expected list passes WaitFor at once, since All over no items is true.
                form.Run("Disconnect", new string[0]);
                Thread.Sleep(300);
                // No answer arrives after Disconnect, so this waits the full WaitFor timeout and
                // returns the empty added text.
                var afterDisconnect = form.Run("GetExchanges", new[] { "received ExchangesResult" });

                Assert.Contains("Connection Started.", failed);
                Assert.Contains("Connect Failed. Check connection IP and PORT.", failed);
                Assert.Contains("Connection Complete. Ready to accept 'Authenticate' request", connected);
                Assert.Contains("Authentication failed with message: Invalid access key.", refused);
                Assert.Contains("Authentication complete. Now you can make data requests", complete);
                Assert.Contains("received ExchangesResult", answered);
                Assert.Equal(string.Empty, afterDisconnect);
            }
        }

        [Theory]
        [InlineData("port=abc", "System.Int32, suitable value is '4525'")]
        [InlineData("host=", "System.String, suitable value is 'datafeed.example'")]
        public void BadParameterShowsTheValidationMessageAndSendsNothing(string setting, string shown)
        {
            using (var form = new MainForm())
            {
                // Posted, not Run: the click opens a modal message box, and waiting on the UI call
                // would block until the box closed.
                Ui.Post(() =>
                {
                    // The bad setting comes last, so it overwrites the valid host or port typed
                    // just before it.
                    form.Choose("ConnectAsync", "host=127.0.0.1", "port=4525", setting);
                    form.Control<Button>("btnRun").PerformClick();
                });
                var box = Ui.WaitForMessageBox("Parameter type is");
                var message = Ui.MessageText(box);
                // The box is closed on its own thread; OnForm turns a thread that never answers
                // into a timeout instead of a hang.
                Ui.OnForm(box, () => box.DialogResult = DialogResult.OK);
                Thread.Sleep(300);

                Assert.Contains("Parameter can't be empty\r\nParameter type is " + shown, message);
                // After the validation box, no connection attempt may have been logged.
                Assert.DoesNotContain("Connection Started.", form.Log);
            }
        }
    }
}
