using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Forms_Nimble;
using Xunit;

namespace NimbleStream.Tests
{
    /// <summary>
    /// Each worksheet function as Excel calls it: a formula entered into a cell, its table written
    /// from that cell, or its RTD value kept up to date.
    /// </summary>
    [Collection(AddIn.Collection)]
    public class ExcelTests
    {
        /// <summary>
        /// Flattens each expected cell to "row,column=text", so (2, 9, "432293") becomes
        /// "2,9=432293" and the theory data stays a plain string array.
        /// </summary>
        private static object[] Table(string formula, params (int Row, int Column, string Text)[] expected)
        {
            return new object[] { formula, expected.Select(e => e.Row + "," + e.Column + "=" + e.Text).ToArray() };
        }

        public static IEnumerable<object[]> Lookups()
        {
            yield return Table("=Nimble_GetExchanges()", (0, 0, "NFO"), (0, 1, "NSE"), (0, 2, "MCX"));
            yield return Table("=Nimble_GetInstrumentTypes(\"NFO\")", (0, 0, "FUTIDX"), (0, 1, "OPTIDX"));
            yield return Table("=Nimble_GetProducts(\"NSE\",\"EQ\")", (0, 0, "RELIANCE"), (0, 1, "SBIN"), (0, 2, "INFY"));
            yield return Table("=Nimble_GetExpiryDates(\"NFO\",\"FUTIDX\",\"NIFTY\")", (0, 0, "31OCT2024"), (0, 1, "28NOV2024"));
            yield return Table("=Nimble_GetStrikePrices(\"NFO\",\"OPTIDX\",\"NIFTY\",\"31OCT2024\",\"CE\")", (0, 0, "24900"), (0, 1, "25000"), (0, 2, "25100"));
            yield return Table("=Nimble_GetInstruments(\"MCX\")", (0, 0, "Identifier"), (1, 0, "CRUDEOIL-I"), (2, 0, "GOLD-I"), (2, 9, "432293"));
            yield return Table("=Nimble_GetExchangeSnapshot(\"NFO\",\"Minute\",5,\"FUTIDX\")", (0, 9, "Backadjusted Instrument Identifier"), (1, 1, "NIFTY-I"), (2, 1, "NIFTY-II"));
            yield return Table("=Nimble_GetHistory(\"NFO\",\"NIFTY-II\",\"Day\",1,2,FALSE)", (0, 0, "Last Trade Time"), (0, 7, "Quotation Lot"), (2, 7, "25"));
            yield return Table("=Nimble_GetLastQuote(\"NFO\",\"NIFTY-I\")", (0, 20, "Open Interest Change"), (1, 0, "NFO"), (1, 1, "NIFTY-I"));
            yield return Table("=Nimble_GetLastQuoteArray(\"NSE\",\"RELIANCE, INFY\")", (1, 1, "RELIANCE"), (2, 1, "INFY"), (2, 15, "1"));
            yield return Table("=Nimble_GetLastQuoteOptionChain(\"NFO\",\"NIFTY\",\"31OCT2024\",\"PE\",\"\")", (1, 1, "OPTIDX_NIFTY_31OCT2024_PE_24900"), (3, 1, "OPTIDX_NIFTY_31OCT2024_PE_25100"));
            yield return Table("=Nimble_ServerInfo()", (0, 0, "ServerID"));
            yield return Table("=Nimble_GetLastQuoteOptionGreeks(\"NFO\",\"52534\")", (0, 18, "DTR"), (1, 1, "52534"));
            yield return Table("=Nimble_GetLastQuoteArrayOptionGreeks(\"NFO\",\"52531, 52536\")", (1, 1, "52531"), (2, 1, "52536"));
            yield return Table("=Nimble_GetLastQuoteOptionGreeksChain(\"NFO\",\"NIFTY\",\"31OCT2024\",\"\",\"25000\")", (0, 36, "Open Interest Change"), (1, 1, "OPTIDX_NIFTY_31OCT2024_CE_25000"), (2, 1, "OPTIDX_NIFTY_31OCT2024_PE_25000"));
        }

        [Theory]
        [MemberData(nameof(Lookups))]
        public void LookupWritesItsTableFromTheCallingCell(string formula, string[] expected)
        {
            var cell = AddIn.Cell();
            AddIn.Excel.Enter(cell, formula);

            foreach (var item in expected)
            {
                // Splitting into at most three parts keeps any comma or equals sign that belongs
                // to the text: "1,1=A,B" gives "1", "1" and "A,B".
                var parts = item.Split(new[] { ',', '=' }, 3);
                var at = AddIn.Offset(cell, int.Parse(parts[0]), int.Parse(parts[1]));
                // Invariant conversion turns numbers written to the sheet back into the digits the
                // table lists.
                Assert.Equal(parts[2], Convert.ToString(AddIn.WaitForCell(at, v => v != null), System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public void StrikePricesOfAnotherExpiryAreAskedForOnTheirOwn()
        {
            var other = AddIn.Cell();
            var cell = AddIn.Cell();

            // The two lookups differ only in expiry. The test expects the second one's table to
            // arrive while the first one's cell is still empty, so an answer for one expiry is not
            // written to the other's cell.
            AddIn.Excel.Enter(other, "=Nimble_GetStrikePrices(\"NFO\",\"OPTIDX\",\"NIFTY\",\"28NOV2024\",\"CE\")");
            AddIn.Excel.Enter(cell, "=Nimble_GetStrikePrices(\"NFO\",\"OPTIDX\",\"NIFTY\",\"31OCT2024\",\"CE\")");

            Assert.Equal("24900", AddIn.WaitForCell(cell, v => v != null));
            Assert.Null(AddIn.Excel[other]);
        }

        [Fact]
        public void SnapshotAskedForFromACellWritesItsTable()
        {
            var cell = AddIn.Cell();
            // ExcelReference rows are zero-based, so the first block's "A1" becomes row 0 and
            // "A201" becomes row 200. Substring(1) works because AddIn.Cell used its default
            // one-letter column.
            var row = int.Parse(cell.Substring(1)) - 1;

            // Calls GetSnapshot directly with the calling reference. The header is expected on the
            // calling row and the first instrument one row below, both in the next column.
            AddIn.Call(AddIn.Client, "GetSnapshot", "MCX", "CRUDEOIL-I", syraVik.DataStream.PeriodicityType.MINUTE, 5, new ExcelDna.Integration.ExcelReference(row, row, 0, 0));

            Assert.Equal("CRUDEOIL-I", AddIn.WaitForCell(AddIn.Offset(cell, 1, 1), v => v != null));
            Assert.Equal("Instrument Identifier", AddIn.Excel[AddIn.Offset(cell, 0, 1)]);
        }

        [Fact]
        public void HistoryValuesAreCandlesOfTheRecordedTicks()
        {
            var cell = AddIn.Cell();
            // Asks for two-hour candles, at most three. Row 0 is the header and rows 1 to 3 are
            // the candles, so row 4 must stay empty and each candle time falls on an even hour.
            AddIn.Excel.Enter(cell, "=Nimble_GetHistory(\"MCX\",\"GOLD-I\",\"Hour\",2,3,FALSE)");

            var time = (DateTime)AddIn.WaitForCell(AddIn.Offset(cell, 3, 0), v => v != null);
            var high = (double)AddIn.Excel[AddIn.Offset(cell, 3, 2)];
            var low = (double)AddIn.Excel[AddIn.Offset(cell, 3, 3)];

            Assert.Null(AddIn.Excel[AddIn.Offset(cell, 4, 0)]);
            Assert.Equal(0, time.Hour % 2);
            Assert.True(high >= low);
        }

        public static IEnumerable<object[]> Subscriptions()
        {
            yield return new object[] { "=Nimble_SubscribeRealtime(\"NFO\",\"NIFTY-I\",\"LastTradePrice\")" };
            // The Replace moves this formula to MCX, where CRUDEOIL-I is listed.
            yield return new object[] { "=Nimble_SubscribeSnapshot(\"NFO\",\"CRUDEOIL-I\",\"Minute\",\"5\",\"Close\")".Replace("NFO", "MCX") };
            yield return new object[] { "=Nimble_SubscribeRealtimeGreeks(\"NFO\",\"52533\",\"Delta\")" };
            yield return new object[] { "=Nimble_GetLastExchangesMessage(\"NSE\")" };
        }

        [Theory]
        [MemberData(nameof(Subscriptions))]
        public void RtdShowsWaitingThenLiveValues(string formula)
        {
            var cell = AddIn.Cell();

            var first = AddIn.Excel.Enter(cell, formula);
            // Enter returns what the cell shows at once. The live value is awaited separately
            // because the RTD update arrives later.
            var live = AddIn.WaitForCell(cell, v => v != null && !"waiting...".Equals(v));

            Assert.Equal("waiting...", first);
            // The exchange-message subscription yields text rather than a number, so its value is
            // accepted by its prefix.
            Assert.True(live is double || (live as string ?? "").StartsWith("Trading in INFY"), "live value: " + live);
        }

        [Fact]
        public void RealtimeCellFollowsThePushes()
        {
            var cell = AddIn.Cell();
            AddIn.Excel.Enter(cell, "=Nimble_SubscribeRealtime(\"NSE\",\"SBIN\",\"LastTradeTime\")");

            // Two distinct timestamps show that the cell follows the pushes rather than keeping
            // its first value.
            var first = AddIn.WaitForCell(cell, v => v is DateTime);
            var later = AddIn.WaitForCell(cell, v => v is DateTime && !v.Equals(first));

            Assert.NotEqual(first, later);
        }

        [Fact]
        public void EmptyRequiredArgumentWritesErr()
        {
            var lookup = AddIn.Cell();
            var rtd = AddIn.Cell();

            AddIn.Excel.Enter(lookup, "=Nimble_GetLastQuote(,\"NIFTY-I\")");
            // The lookup's ERR is written later and so is awaited. The RTD formula shows ERR at
            // entry, and the test expects it to still read ERR afterwards.
            var shown = AddIn.Excel.Enter(rtd, "=Nimble_SubscribeRealtime(\"NFO\",\"\",\"LastTradePrice\")");

            Assert.Equal("ERR", AddIn.WaitForCell(lookup, v => v != null));
            Assert.Equal("ERR", shown);
            Assert.Equal("ERR", AddIn.Excel[rtd]);
        }

        [Fact]
        public void SubscriptionMadeBeforeItsWindowExistsStillSubscribes()
        {
            var cell = AddIn.Cell();
            var window = AddIn.Get(AddIn.Client, "_subscriptionsForm");
            object shown;

            // With the window field cleared, the subscription starts with no window. The finally
            // puts the window back so later tests in the collection find it, even if Enter throws.
            AddIn.Set(AddIn.Client, "_subscriptionsForm", null);
            try
            {
                shown = AddIn.Excel.Enter(cell, "=Nimble_SubscribeRealtime(\"NSE\",\"RELIANCE\",\"LastTradePrice\")");
            }
            finally
            {
                AddIn.Set(AddIn.Client, "_subscriptionsForm", window);
            }

            Assert.Equal("waiting...", shown);
            Assert.IsType<double>(AddIn.WaitForCell(cell, v => v is double));
        }

        [Fact]
        public void IdentifierWithOneUnderscoreIsListedOnItsOwn()
        {
            var cell = AddIn.Cell();

            var shown = AddIn.Excel.Enter(cell, "=Nimble_SubscribeRealtime(\"NFO\",\"NIFTY_I\",\"LastTradePrice\")");
            var window = (Subscriptions)AddIn.Get(AddIn.Client, "_subscriptionsForm");
            var tree = (TreeView)Ui.Field(window, "_tvSubscriptions");

            Assert.Equal("waiting...", shown);
            // Tree nodes are read on the window's own thread. The key is "Realtime_" plus the
            // whole identifier, underscore included.
            Assert.True(Ui.OnForm(window, () => tree.Nodes.ContainsKey("Realtime_NIFTY_I")));
        }

        [Fact]
        public void SnapshotAndGreeksCellsKeepUpdatingAfterAReconnect()
        {
            var snapshot = AddIn.Cell();
            var greeks = AddIn.Cell();
            AddIn.Excel.Enter(snapshot, "=Nimble_SubscribeSnapshot(\"MCX\",\"GOLD-I\",\"Minute\",\"1\",\"LastTradeTime\")");
            AddIn.Excel.Enter(greeks, "=Nimble_SubscribeRealtimeGreeks(\"NFO\",\"52536\",\"Timestamp\")");
            AddIn.WaitForCell(snapshot, v => v is DateTime);
            AddIn.WaitForCell(greeks, v => v is DateTime);

            // AddIn.Connect signs the client in again. The pause comes before the baseline is
            // read, and each cell must then move past that baseline.
            AddIn.Connect();
            Thread.Sleep(1000);
            var before = new[] { AddIn.Excel[snapshot], AddIn.Excel[greeks] };

            Assert.NotEqual(before[0], AddIn.WaitForCell(snapshot, v => !v.Equals(before[0])));
            Assert.NotEqual(before[1], AddIn.WaitForCell(greeks, v => !v.Equals(before[1])));
        }

        [Fact]
        public void AddInClosedAndOpenedAgainConnectsAgain()
        {
            // A new Main instance is closed and opened again, while the wait polls the client
            // captured when the add-in was first loaded.
            var addIn = new Main();
            var cell = AddIn.Cell();

            addIn.AutoClose();
            addIn.AutoOpen();
            Ui.WaitFor(() => Ui.Field(AddIn.Client, "_authenticated"), a => (bool)a);
            AddIn.Excel.Enter(cell, "=Nimble_GetExchanges()");

            Assert.Equal("NFO", AddIn.WaitForCell(cell, v => v != null));
        }

        [Theory]
        [InlineData("=Nimble_SubscribeRealtime(\"MCX\",\"GOLD-I\",\"LastTradeTime\")", "Realtime_GOLD-I")]
        [InlineData("=Nimble_SubscribeRealtimeGreeks(\"NFO\",\"52535\",\"Delta\")", "Greeks_52535")]
        public void UncheckedSubscriptionIsUnsubscribed(string formula, string nodeName)
        {
            var cell = AddIn.Cell();
            AddIn.Excel.Enter(cell, formula);
            // Waiting for a live value first makes sure the subscription exists, so its tree node
            // can be found.
            AddIn.WaitForCell(cell, v => v is DateTime || v is double);
            var window = (Subscriptions)AddIn.Get(AddIn.Client, "_subscriptionsForm");
            var tree = (TreeView)Ui.Field(window, "_tvSubscriptions");
            var node = Ui.OnForm(window, () => tree.Nodes.Find(nodeName, true).Single());

            // BeginInvoke is used because unchecking raises a question box on the window's thread.
            // A synchronous call would wait for that box to close, and the test closes the box
            // itself below.
            window.BeginInvoke(new MethodInvoker(() => node.Checked = false));
            var question = Ui.WaitForMessageBox("RT Data will be unsubscribed");
            Ui.OnForm(question, () => question.DialogResult = DialogResult.Yes);
            var gone = Ui.WaitFor(() => new[] { Ui.OnForm(window, () => tree.Nodes.Find(nodeName, true).Length) }, n => n[0] == 0);
            // The first pause lets pushes already in flight land. The value taken then must stay
            // the same through the second pause.
            Thread.Sleep(700);
            var stopped = AddIn.Excel[cell];
            Thread.Sleep(1200);

            Assert.Equal(0, gone[0]);
            Assert.Equal(stopped, AddIn.Excel[cell]);
        }
    }
}
