/*
 * Runs a WinForms test bench for the data-stream client. The user picks an API function from the
 * combo box, UpdateParameters builds one ctlParameter editor per declared parameter, and Run
 * checks those editors and passes their values, together with the shared _client, to
 * ApiObject.ApplyFunction. Replies arrive later as events on _client, which InitClient subscribes.
 * Each handler formats its reply as tab-separated text and hands it to UpdateLog, which moves the
 * write onto the UI thread. Load fills the function list before it creates the client, and a
 * "Disconnect" call replaces the client with a new subscribed instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NimbleStreamWinFormExample.FuncObjects;
using nimbleStreamClient;
using syraVik.DataStream;

namespace NimbleStreamWinFormExample
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// This nested type has the same name as a type in syraVik.DataStream. Inside frmMain,
        /// the unqualified name resolves to this nested class.
        /// </summary>
        public class DS_LastQuoteOptionGreeksResult
        {
            public string Exchange { get; set; }
            public string Token { get; set; }
            public long Timestamp { get; set; }
            public float IV { get; set; }
            public float Delta { get; set; }
            public float Theta { get; set; }
            public float Vega { get; set; }
            public float Gamma { get; set; }
            public float IVVwap { get; set; }
        }
        /// <summary>
        /// InitializeComponent also wires cbxFunction's SelectedIndexChanged, btnRun's Click and
        /// the form's Load handler, so all of these are in place before frmMain_Load runs.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Row cap shared by the list handlers. A list longer than this prints its first 10 rows
        /// and then a note with the total; a list of exactly 10 prints all 10 rows and no note.
        /// </summary>
        private const int _maxArray = 10;

        #region class fields

        /// <summary>
        /// Source of the function list shown in the combo box. Functions are executed through the
        /// static ApiObject.ApplyFunction, not through this instance.
        /// </summary>
        private readonly ApiObject _functions = new ApiObject();
        /// <summary>
        /// Stays null until frmMain_Load calls InitClient, and is replaced by a new instance after
        /// every "Disconnect". Always read the field at the moment of use rather than caching it.
        /// </summary>
        private Client _client;
        #endregion

        #region private members
        /// <summary>
        /// Called once from frmMain_Load. Each combo item is an ApiFunction object, so the
        /// selection can be cast back in UpdateParameters and RunFunction.
        /// </summary>
        private void FillFunctionsBox()
        {
            var functions = _functions.GetFunctions();
            // DisplayMember is set before the items are added, so the list shows each function's
            // Name property instead of its ToString text.
            cbxFunction.DisplayMember = "Name";
            cbxFunction.Items.AddRange(functions.ToArray());
            // Setting the index raises SelectedIndexChanged, which fills the parameter panel for
            // the first function. If GetFunctions returns an empty list, index 0 is out of range
            // and this line throws.
            cbxFunction.SelectedIndex = 0;
        }
        /// <summary>
        /// Rebuilds the parameter editors, description and signature label for the current combo
        /// selection. Editors are added in the order of fun.Parameters, and GetParameters reads
        /// them back in that same order.
        /// </summary>
        private void UpdateParameters()
        {
            // Old editors are removed first so that the editors of one function never mix with
            // those of another.
            pnlParameters.Controls.Clear();
            var fun = cbxFunction.SelectedItem as ApiFunction;
            // Both fields are blanked first, so a selection that is not an ApiFunction leaves them
            // empty rather than showing the previous function's text.
            txtDescription.Text = string.Empty;
            lblFunction.Text = string.Empty;
            if (fun != null)
            {
                txtDescription.Text = fun.Description;
                lblFunction.Text = fun.ExtName;
                // A function whose Parameters is null gets no editors; the panel stays empty and
                // GetParameters will return an empty list.
                if (fun.Parameters != null)
                    foreach (var parameter in fun.Parameters)
                        pnlParameters.Controls.Add(new ctlParameter(parameter));
            }
        }
        /// <summary>
        /// Returns false as soon as one editor's Check fails and skips the editors after it. An
        /// empty panel returns true.
        /// </summary>
        private bool CheckParametersValue()
        {
            var allIsValid = true;
            // The explicit cast in the foreach requires that pnlParameters holds only ctlParameter
            // controls. Any other control type added to the panel would throw InvalidCastException
            // here and in GetParameters.
            foreach (ctlParameter ctlParam in pnlParameters.Controls)
            {
                if (!ctlParam.Check())
                {
                    allIsValid = false;
                    break;
                }
            }
            return allIsValid;
        }
        /// <summary>
        /// Collects each editor's Value in panel order, which matches the order of the selected
        /// function's Parameters list.
        /// </summary>
        private List<Parameter> GetParameters()
        {
            var result = new List<Parameter>();
            foreach (ctlParameter ctlParam in pnlParameters.Controls)
                result.Add(ctlParam.Value);
            return result;
        }
        #endregion

        #region AvailableServicesSample members
        /// <summary>
        /// Creates a new Client and subscribes every reply handler of this form to it. Any earlier
        /// client is unhooked first, so events it raises afterward no longer reach these handlers.
        /// </summary>
        private void InitClient()
        {
            // On the first call from frmMain_Load the field is still null, so there is nothing to
            // unhook.
            if (_client != null)
            {
                _client.BeginConnect -= client_BeginConnect;
                _client.ConnectFailed -= client_ConnectFailed;
                _client.Reconnecting -= client_Reconnecting;
                _client.ConnectComple -= client_ConnectComple;
                _client.AuthenticateResult -= client_AuthenticateResult;
                _client.RequestErrorResult -= client_RequestErrorResult;
                _client.RequestAcceptResult -= client_RequestAcceptResult;

                _client.ExchangesResult -= client_ExchangesResult;
                _client.HistoryOHLCResult -= client_HistoryOHLCResult;
                _client.HistoryTickResult -= client_HistoryTickResult;

                _client.InstrumentsResult -= client_InstrumentsResult;
                _client.InstrumentsOnSearchResult -= client_InstrumentsOnSearch;

                _client.LastQuoteResult -= client_LastQuoteResult;
                _client.LastQuoteShortResult -= client_LastQuoteShortResult;
                _client.LastQuoteArrayResult -= client_LastQuoteArrayResult;

                _client.RealtimeResult -= client_RealtimeResult;
                _client.RealtimeSnapshotResult -= client_RealtimeSnapshotResult;

                _client.LimitationResult -= client_LimitationResult;
                _client.ServerInfoResult -= client_ServerInfoResult;
                _client.LastQuoteOptionChainResult -= ClientOnLastQuoteOptionChainResult;

                _client.LastQuoteOptionGreeksResult -= client_LastQuoteOptionGreeksResult;
                _client.HistoryGreeksResult -= client_HistoryGreeksResult;

                _client.LastGainersLosersResult -= client_LastGainersLosersResult;
                _client.RealtimeGainersLosersResult -= client_RealtimeGainersLosersResult;

                _client.RealtimeGreeksResult -= client_RealtimeGreeksResult;
                _client.RealtimeOptionChainResult -= client_RealtimeOptionChainResult;
                _client.RealtimeOptionChainGreeksResult -= client_RealtimeOptionChainGreeksResult;

                _client.LastQuoteArrayOptionGreeksResult -= client_LastQuoteArrayOptionGreeksResult;
                _client.LastQuoteArrayShortResult -= client_LastQuoteArrayShortResult;
                _client.LastQuoteArrayShortWithCloseResult -= client_LastQuoteArrayShortWithCloseResult;
                _client.LastQuoteShortResult -= client_LastQuoteShortResult;
                _client.LastQuoteShortWithCloseResult -= client_LastQuoteShortWithCloseResult;

                _client.InstrumentTypesResult -= client_InstrumentTypesResult;
                _client.ProductsResult -= client_ProductsResult;
                _client.StrikePricesResult -= client_StrikePricesResult;
                _client.ExpiryDatesResult -= client_ExpiryDatesResult;
                _client.LastQuoteOptionGreeksChainResult -= client_LastQuoteOptionGreeksChainResult;
                _client.SnapshotResult -= client_SnapshotResult;
                _client.ExchangeSnapshotResult -= client_ExchangeSnapshotResult;
            }

            // The new instance replaces the old one in the field. From here on, RunFunction passes
            // this client to ApplyFunction.
            _client = new Client(false);
            _client.BeginConnect += new EventHandler<EventArgs>(client_BeginConnect);
            _client.ConnectFailed += new EventHandler<EventArgs>(client_ConnectFailed);
            _client.Reconnecting += new EventHandler<EventArgs>(client_Reconnecting);
            _client.ConnectComple += new EventHandler<EventArgs>(client_ConnectComple);
            _client.AuthenticateResult += new Client.AuthenticateResultHandler(client_AuthenticateResult);
            _client.RequestErrorResult += new Client.RequestErrorResultHandler(client_RequestErrorResult);
            _client.RequestAcceptResult += new Client.RequestAcceptResultHandler(client_RequestAcceptResult);

            _client.ExchangesResult += new Client.ExchangesResultHandler(client_ExchangesResult);
            _client.HistoryOHLCResult += new Client.HistoryOHLCResultHandler(client_HistoryOHLCResult);
            _client.HistoryTickResult += new Client.HistoryTickResultHandler(client_HistoryTickResult);

            _client.InstrumentsResult += new Client.InstrumentsResultHandler(client_InstrumentsResult);
            _client.InstrumentsOnSearchResult += new Client.InstrumentsOnSearchResultHandler(client_InstrumentsOnSearch);
            
            _client.LastQuoteResult += new Client.LastQuoteResultHandler(client_LastQuoteResult);
            _client.LastQuoteShortResult += new Client.LastQuoteShortResultHandler(client_LastQuoteShortResult);
            _client.LastQuoteArrayResult += new Client.LastQuoteArrayResultHandler(client_LastQuoteArrayResult);

            _client.RealtimeResult += new Client.RealtimeResultHandler(client_RealtimeResult);
            _client.RealtimeSnapshotResult += new Client.RealtimeSnapshotResultHandler(client_RealtimeSnapshotResult);

            _client.LimitationResult += new Client.LimitationResultHandler(client_LimitationResult);
            _client.ServerInfoResult += new Client.ServerInfoResultHandler(client_ServerInfoResult);
            // From here on, method-group conversion is used. It creates the same delegates as the
            // explicit new Client.XxxHandler(...) form above.
            _client.LastQuoteOptionChainResult += ClientOnLastQuoteOptionChainResult;

            _client.LastQuoteOptionGreeksResult += client_LastQuoteOptionGreeksResult;
            _client.HistoryGreeksResult += client_HistoryGreeksResult;

            _client.LastGainersLosersResult += client_LastGainersLosersResult;
            _client.RealtimeGainersLosersResult += client_RealtimeGainersLosersResult;

            _client.RealtimeGreeksResult += client_RealtimeGreeksResult;
            _client.RealtimeOptionChainResult += client_RealtimeOptionChainResult;
            _client.RealtimeOptionChainGreeksResult += client_RealtimeOptionChainGreeksResult;

            _client.LastQuoteArrayOptionGreeksResult += client_LastQuoteArrayOptionGreeksResult;
            _client.LastQuoteArrayShortResult += client_LastQuoteArrayShortResult;
            _client.LastQuoteArrayShortWithCloseResult += client_LastQuoteArrayShortWithCloseResult;
            _client.LastQuoteShortWithCloseResult += client_LastQuoteShortWithCloseResult;

            _client.InstrumentTypesResult += client_InstrumentTypesResult;
            _client.ProductsResult += client_ProductsResult;
            _client.StrikePricesResult += client_StrikePricesResult;
            _client.ExpiryDatesResult += client_ExpiryDatesResult;

            _client.LastQuoteOptionGreeksChainResult += client_LastQuoteOptionGreeksChainResult;
            _client.SnapshotResult += client_SnapshotResult;
            _client.ExchangeSnapshotResult += client_ExchangeSnapshotResult;
        }

        /// <summary>
        /// Logs only how many entries the chain holds, not their contents. The count is computed
        /// with LINQ Count().
        /// </summary>
        private void client_LastQuoteOptionGreeksChainResult(object sender, DS_LastQuoteOptionGreeksChainResult value)
        {
            UpdateLog("received LastQuoteOptionGreeksChainResult", true);
            // Passing true gives the count line its own timestamp, so this reply writes two
            // stamped lines.
            UpdateLog(value.Result.Count().ToString(), true);
        }

        /// <summary>
        /// Prints every expiry value with no row cap, unlike the capped list handlers.
        /// </summary>
        private void client_ExpiryDatesResult(object sender, DS_ExpiryDatesResult value)
        {
            UpdateLog("received ExpiryDatesResult", true);
            UpdateLog("\tExpiryDates\t", false);
            // Rows are built into one string and logged with a single UpdateLog call. That costs
            // one cross-thread Invoke and one separating newline for the whole block.
            var rows = string.Empty;
            foreach (var p in value.Result)
            {
                // Each row ends in \r\n, so the block finishes with a line break. An empty Result
                // still logs an empty string, which adds one blank separator line.
                rows += string.Format("\t{0}\t\t\r\n", p.Value);
            }
            UpdateLog(rows, false);
        }
        /// <summary>
        /// Appends one entry to txtResults from any thread. The second argument chooses whether the
        /// entry starts with DateTime.Now and a tab.
        /// </summary>
        private void UpdateLog(string value, bool showTimeStamp = true)
        {
            // Skips logging while the form is being disposed, so replies that arrive during
            // shutdown are dropped.
            if (Disposing) return;
            // Client events may fire on a worker thread. Invoke re-runs this same method on the UI
            // thread and blocks the caller until the append is finished.
            if (InvokeRequired)
                Invoke(new MethodInvoker(() => UpdateLog(value, showTimeStamp)));
            else
            {
                // Add newline if there is some data in the box
                if (!string.IsNullOrEmpty(txtResults.Text)) txtResults.AppendText("\r\n");

                // A line break is added only between entries, never before the first. Example:
                // with the box holding "A", logging "B" with a timestamp produces "A\r\n<now>\tB".
                if (showTimeStamp) txtResults.AppendText($"{DateTime.Now}\t{value}");
                else txtResults.AppendText(value ?? "");
                // Set cursor at the end of txtResults
                txtResults.SelectionStart = txtResults.TextLength;
                // Moving the caret to the end and scrolling to it keeps the newest entry in view.
                txtResults.ScrollToCaret();
            }
        }

        /// <summary>
        /// Does nothing when no ApiFunction is selected or when any parameter editor fails its
        /// Check.
        /// </summary>
        private void RunFunction()
        {
            var func = cbxFunction.SelectedItem as ApiFunction;
            if (func != null)
                if (CheckParametersValue())
                {
                    // Parameter values are read only after validation has passed.
                    var parameters = GetParameters();
                    // The call only sends the request. Results come back later through the events
                    // subscribed in InitClient, not as a return value here.
                    ApiObject.ApplyFunction(_client, func, parameters);
                    // The name comparison is exact and case-sensitive. After "Disconnect" the
                    // client is rebuilt, so any later request goes to a fresh, freshly subscribed
                    // instance.
                    if (func.Name == "Disconnect") InitClient();
                }
        }
        /// <summary>
        /// Prints every strike value one per line, with no row cap.
        /// </summary>
        private void client_StrikePricesResult(object sender, DS_StrikePricesResult value)
        {
            UpdateLog("received StrikePricesResult", true);
            UpdateLog("\tStrikes\t", false);
            var rows = string.Empty;
            foreach (var p in value.Result)
            {
                rows += string.Format("\t{0}\t\t\r\n", p.Value);
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Prints every product value one per line, with no row cap.
        /// </summary>
        private void client_ProductsResult(object sender, DS_ProductsResult value)
        {
            UpdateLog("received ProductsResult", true);
            UpdateLog("\tProduct\t", false);
            var rows = string.Empty;
            foreach (var p in value.Result)
            {
                rows += string.Format("\t{0}\t\t\r\n", p.Value);
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Prints every instrument type uncapped, one per line, like the product handler.
        /// </summary>
        private void client_InstrumentTypesResult(object sender, DS_InstrumentTypesResult value)
        {
            UpdateLog("received InstrumentTypesResult", true);
            UpdateLog("\tInstrumentType\t", false);
            var rows = string.Empty;
            foreach (var p in value.Result)
                rows += string.Format("\t{0}\t\t\r\n", p.Value);
            UpdateLog(rows, false);
        }

        /// <summary>
        /// One candle a requested instrument, in the realtime snapshot handler's columns.
        /// </summary>
        private void client_SnapshotResult(object sender, DS_SnapshotResult value)
        {
            UpdateLog("received SnapshotResult", true);
            UpdateLog("\tExch.\tInstr.\tLTT\tOpen\tHigh\tLow\tClose\tQty\tOp.In.", false);
            var rows = string.Empty;
            // Every element is printed; this handler has no _maxArray cap.
            foreach (var v in value.Result)
                rows += $"\t{v.Exchange}\t{v.InstrumentIdentifier}\t{v.LastTradeTime}\t{v.Open}\t{v.High}\t{v.Low}\t{v.Close}\t{v.TradedQty}\t{v.OpenInterest}\r\n";
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Only the first group (the newest period) is printed, capped at _maxArray rows.
        /// </summary>
        private void client_ExchangeSnapshotResult(object sender, DS_ExchangeSnapshotResult value)
        {
            // The column header is logged even when the reply holds no groups.
            UpdateLog("received ExchangeSnapshotResult", true);
            UpdateLog("\tExch.\tInstr.\tLTT\tOpen\tHigh\tLow\tClose\tQty\tOp.In.", false);
            // FirstOrDefault returns null for an empty Result, and the check below then stops the
            // handler after the header.
            var group = value.Result.FirstOrDefault();
            if (group == null)
                return;
            // Only group.Result is walked; any groups after the first are not read.
            var rows = string.Empty;
            var count = 0;
            foreach (var v in group.Result)
            {
                count++;
                // The count is incremented before the test, so the 11th element triggers the note
                // and the loop stops. Example: with 25 elements, 10 rows are written followed by
                // "...Reflected 10 elementd. Total count 25...".
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, group.Result.Count);
                    break;
                }
                rows += $"\t{v.Exchange}\t{v.InstrumentIdentifier}\t{v.LastTradeTime}\t{v.Open}\t{v.High}\t{v.Low}\t{v.Close}\t{v.TradedQty}\t{v.OpenInterest}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Single-quote reply: one header line and one data line, both without timestamps.
        /// </summary>
        private void client_LastQuoteShortWithCloseResult(object sender, DS_LastQuoteShortWithCloseResult value)
        {
            UpdateLog("received LastQuoteShortWithCloseResult", true);
            UpdateLog("\tInstrumentIdentifier\tLastTradeTime\tBuyPrice\tClose\tLastTradePrice\tSellPrice", false);
            UpdateLog($"\t{value.InstrumentIdentifier}\t{value.LastTradeTime}\t{value.BuyPrice}\t{value.Close}\t{value.LastTradePrice}\t{value.SellPrice}", false);
        }

        /// <summary>
        /// Array form of the short-with-close quote. The header uses the same columns as the
        /// single-quote handler, and rows are capped at _maxArray.
        /// </summary>
        private void client_LastQuoteArrayShortWithCloseResult(object sender, DS_LastQuoteArrayShortWithCloseResult value)
        {
            UpdateLog("received LastQuoteArrayShortWithCloseResult", true);
            UpdateLog("\tInstrumentIdentifier\tLastTradeTime\tBuyPrice\tClose\tLastTradePrice\tSellPrice", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var p in value.Result)
            {
                count++;
                // This uses the same cap logic as the other list handlers: 10 rows, then on the
                // 11th element a note whose total comes from a LINQ Count() over the full Result.
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count());
                    break;
                }
                rows += $"\t{p.InstrumentIdentifier}\t{p.LastTradeTime}\t{p.BuyPrice}\t{p.Close}\t{p.LastTradePrice}\t{p.SellPrice}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// The doubled tabs in the header and in each row keep this handler's columns aligned with
        /// each other.
        /// </summary>
        private void client_LastQuoteArrayShortResult(object sender, DS_LastQuoteArrayShortResult value)
        {
            UpdateLog("received LastQuoteArrayShortResult", true);
            // The header carries two tabs after InstrumentIdentifier, matching the \t\t in the row
            // format below.
            UpdateLog("\tInstrumentIdentifier\t\tLastTradeTime\tBuyPrice\tLastTradePrice\tSellPrice", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var p in value.Result)
            {
                count++;
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count());
                    break;
                }
                rows += $"\t{p.InstrumentIdentifier}\t\t{p.LastTradeTime}\t{p.BuyPrice}\t{p.LastTradePrice}\t\t{p.SellPrice}\r\n";
            }
            UpdateLog(rows, false);

        }

        /// <summary>
        /// Prints every chain entry with six columns and no row cap.
        /// </summary>
        private void client_RealtimeOptionChainGreeksResult(object sender, DS_RealtimeOptionChainGreeksResult value)
        {
            UpdateLog("received RealtimeOptionChainGreeksResult", true);
            UpdateLog("\tExchange\tInstrumentIdentifier\tLastTradeTime\tAverageTradedPrice\tBuyPrice\tBuyQty", false);
            var rows = string.Empty;
            foreach (var p in value.Result)
            {
                rows += $"\t{p.Exchange}\t{p.InstrumentIdentifier}\t{p.LastTradeTime}\t{p.AverageTradedPrice}\t{p.BuyPrice}\t{p.BuyQty}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Prints exchange, token, timestamp, IV and delta for every element, with no row cap.
        /// </summary>
        private void client_LastQuoteArrayOptionGreeksResult(object sender, DS_LastQuoteArrayOptionGreeksResult value)
        {
            UpdateLog("received LastQuoteArrayOptionGreeksResult", true);
            UpdateLog("\tExchange\tToken\tTimestamp\tIV\tDelta", false);
            var rows = string.Empty;
            foreach (var p in value.Result)
            {
                rows += $"\t{p.Exchange}\t{p.Token}\t{p.Timestamp}\t{p.IV}\t{p.Delta}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Same columns and layout as the greeks chain handler above; all entries are printed.
        /// </summary>
        private void client_RealtimeOptionChainResult(object sender, DS_RealtimeOptionChainResult value)
        {
            UpdateLog("received RealtimeOptionChainResult", true);
            UpdateLog("\tExchange\tInstrumentIdentifier\tLastTradeTime\tAverageTradedPrice\tBuyPrice\tBuyQty", false);
            var rows = string.Empty;
            foreach (var v in value.Result)
            {
                rows += $"\t{v.Exchange}\t{v.InstrumentIdentifier}\t{v.LastTradeTime}\t{v.AverageTradedPrice}\t{v.BuyPrice}\t{v.BuyQty}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// A single greeks update is printed as one header line and one data line.
        /// </summary>
        private void client_RealtimeGreeksResult(object sender, DS_RealtimeGreeksResult value)
        {
            UpdateLog("received RealtimeGreeksResult", true);
            UpdateLog("\tExchange\tToken\tTimestamp\tIV\tDelta", false);
            UpdateLog($"\t{value.Exchange}\t{value.Token}\t{value.Timestamp}\t{value.IV}\t{value.Delta}", false);
        }

        /// <summary>
        /// Rows are grouped by exchange, and the exchanges appear in the order they first occur in
        /// Result. The column header is printed once for the whole reply.
        /// </summary>
        private void client_RealtimeGainersLosersResult(object sender, DS_RealtimeGainersLosersResult value)
        {
            UpdateLog("received RealtimeGainersLosersResult", true);
            // The header is comma-separated, but the data rows below are tab-only.
            UpdateLog("\tExchange,\tInstrumentIdentifier,\tLastTradeTime,\tServerTime,\tAverageTradedPrice,\tBuyPrice,\tBuyQty,\tClose,\tHigh,\tLow,\tLastTradePrice,\tLastTradeQty,\tOpen", false);
            var builder = new StringBuilder();
            // Get tables for Exchange
            var exchanges = value.Result.Select(r => r.Exchange).Distinct();
            // Each exchange pass re-filters the full Result. A reply with k exchanges and n rows
            // therefore makes k scans of n rows.
            foreach (var exchange in exchanges)
            {
                UpdateLog($@"Results for Exchange: {exchange}", false);
                // ReSharper disable once LoopCanBePartlyConvertedToQuery
                foreach (var result in value.Result.Where(r => r.Exchange == exchange))
                {
                    // One StringBuilder is reused across rows, so it must be cleared before each
                    // row is formatted.
                    builder.Clear();
                    builder.AppendFormat("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}",
                                        result.Exchange,
                                        result.InstrumentIdentifier,
                                        result.LastTradeTime,
                                        result.ServerTime,
                                        result.AverageTradedPrice,
                                        result.BuyPrice,
                                        result.BuyQty,
                                        result.Close,
                                        result.High,
                                        result.Low,
                                        result.LastTradePrice,
                                        result.LastTradeQty,
                                        result.Open);
                    // Each row gets its own UpdateLog call, so each row costs its own cross-thread
                    // Invoke.
                    UpdateLog(builder.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Same grouping as the realtime gainers/losers handler, except that the column header is
        /// repeated under each exchange heading.
        /// </summary>
        private void client_LastGainersLosersResult(object sender, DS_LastGainersLosersResult value)
        {
            UpdateLog("received LastGainersLosersResult", true);
            var builder = new StringBuilder();
            // Get tables for Exchange
            var exchanges = value.Result.Select(r => r.Exchange).Distinct();
            foreach (var exchange in exchanges)
            {
                UpdateLog($@"Results for Exchange: {exchange}", false);
                // The header sits inside the loop, so it is printed once per distinct exchange.
                UpdateLog("\tExchange,\tInstrumentIdentifier,\tLastTradeTime,\tServerTime,\tAverageTradedPrice,\tBuyPrice,\tBuyQty,\tClose,\tHigh,\tLow,\tLastTradePrice,\tLastTradeQty,\tOpen", false);
                // ReSharper disable once LoopCanBePartlyConvertedToQuery
                foreach (var result in value.Result.Where(r => r.Exchange == exchange))
                {
                    builder.Clear();
                    builder.AppendFormat("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}",
                                        result.Exchange,
                                        result.InstrumentIdentifier,
                                        result.LastTradeTime,
                                        result.ServerTime,
                                        result.AverageTradedPrice,
                                        result.BuyPrice,
                                        result.BuyQty,
                                        result.Close,
                                        result.High,
                                        result.Low,
                                        result.LastTradePrice,
                                        result.LastTradeQty,
                                        result.Open);
                    UpdateLog(builder.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Logs a stamped "received" line followed by a second stamped line holding only the
        /// element count of Result.
        /// </summary>
        private void ClientOnLastQuoteOptionChainResult(object sender, DS_LastQuoteOptionChainResult value)
        {
            UpdateLog("received OptionChain", true);
            UpdateLog(value.Result.Count().ToString(), true);
        }

        /// <summary>
        /// The server ID is concatenated directly onto the label and tab.
        /// </summary>
        private void client_ServerInfoResult(object sender, DS_ServerInfoResult value)
        {
            UpdateLog("received ServerInfoResult", true);
            UpdateLog("\tServerID\t" + value.ServerID, false);
        }

        /// <summary>
        /// One realtime tick is printed as a header line and one data line.
        /// </summary>
        private void client_RealtimeResult(object sender, DS_RealtimeResult value)
        {
            UpdateLog("received RealtimeResult", true);
            UpdateLog("\tInstrumentIdentifier\tLastTradeTime\tLastTradePrice\tLastTradeQty", false);
            UpdateLog($"\t{value.InstrumentIdentifier}\t{value.LastTradeTime}\t{value.LastTradePrice}\t{value.LastTradeQty}", false);
        }

        /// <summary>
        /// Periodicity comes first here, ahead of the columns that the snapshot handlers share.
        /// </summary>
        private void client_RealtimeSnapshotResult(object sender, DS_RealtimeSnapshotResult value)
        {
            UpdateLog("received RealtimeSnapshotResult", true);
            UpdateLog("\tPeriodicity\tExch.\tInstr.\tLTT\tOpen\tHigh\tLow\tClose\tQty\tOp.In.", false);
            UpdateLog($"\t{value.Periodicity}\t{value.Exchange}\t{value.InstrumentIdentifier}\t{value.LastTradeTime}\t{value.Open}\t{value.High}\t{value.Low}\t{value.Close}\t{value.TradedQty}\t{value.OpenInterest}", false);
        }

        /// <summary>
        /// Dumps each section of the limitation reply that is present. Each section is checked for
        /// null separately, so a partial reply prints only the sections it carries.
        /// </summary>
        private void client_LimitationResult(object sender, DS_LimitationResult value)
        {
            UpdateLog("received LimitationResult", true);
            UpdateLog("More detailes in DS_LimitationResult object", false);
            // Inside each exchange entry, UsedInstrumentsInThisSession is read without its own
            // null test.
            if (value.AllowedExchanges != null)
            {
                UpdateLog("=AllowedExchanges=", false);
                foreach (var exc in value.AllowedExchanges)
                {
                    UpdateLog(string.Format("\t{0}: {1}", "ExchangeName", exc.ExchangeName), false);
                    UpdateLog(string.Format("\t{0}: {1}", "DataDelay", exc.DataDelay), false);
                    UpdateLog(string.Format("\t{0}: {1}", "AllowedInstruments", exc.AllowedInstruments), false);
                    // Logging "\r\n" yields a blank line in addition to the separator newline
                    // UpdateLog adds, visually separating entries.
                    UpdateLog("\r\n", false);
                    // The "UsedInstrumentsInThisSession" heading is printed only when the
                    // collection has at least one element.
                    if (exc.UsedInstrumentsInThisSession.Count > 0)
                    {
                        UpdateLog(string.Format("\t{0}:", "UsedInstrumentsInThisSession"), false);
                        foreach (var ins in exc.UsedInstrumentsInThisSession)
                            UpdateLog(string.Format("\t\t{0}", ins.Value), false);
                    }
                }
            }
            // Every allowed function is listed with its enabled flag, each entry followed by a
            // blank line.
            if (value.AllowedFunctions != null)
            {
                UpdateLog("=AllowedFunctions=", false);
                foreach (var fun in value.AllowedFunctions)
                {
                    UpdateLog(string.Format("\t{0}: {1}", "FunctionName", fun.FunctionName), false);
                    UpdateLog(string.Format("\t{0}: {1}", "IsEnabled", fun.IsEnabled), false);
                    UpdateLog("\r\n", false);
                }
            }
            // The trailing \r\n on ExpirationDate adds a blank line after this section.
            if (value.GeneralParams != null)
            {
                UpdateLog("=GeneralParams=", false);

                UpdateLog(string.Format("\t{0}: {1}", "AllowedBandwidthPerHour", value.GeneralParams.AllowedBandwidthPerHour), false);
                UpdateLog(string.Format("\t{0}: {1}", "AllowedBandwidthPerMonth", value.GeneralParams.AllowedBandwidthPerMonth), false);
                UpdateLog(string.Format("\t{0}: {1}", "AllowedCallsPerHour", value.GeneralParams.AllowedCallsPerHour), false);
                UpdateLog(string.Format("\t{0}: {1}", "AllowedCallsPerMonth", value.GeneralParams.AllowedCallsPerMonth), false);
                UpdateLog(string.Format("\t{0}: {1}", "Enabled", value.GeneralParams.Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}\r\n", "ExpirationDate", value.GeneralParams.ExpirationDate), false);
            }
            // Each history flag is written as its own UpdateLog call, in the order listed below.
            if (value.HistoryLimitation != null)
            {
                UpdateLog("=HistoryLimitation=", false);

                UpdateLog(string.Format("\t{0}: {1}", "DayEnabled", value.HistoryLimitation.DayEnabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_12Enabled", value.HistoryLimitation.Hour_12Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_1Enabled", value.HistoryLimitation.Hour_1Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_2Enabled", value.HistoryLimitation.Hour_2Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_3Enabled", value.HistoryLimitation.Hour_3Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_4Enabled", value.HistoryLimitation.Hour_4Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_6Enabled", value.HistoryLimitation.Hour_6Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Hour_8Enabled", value.HistoryLimitation.Hour_8Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "MaxEOD", value.HistoryLimitation.MaxEOD), false);
                UpdateLog(string.Format("\t{0}: {1}", "MaxIntraday", value.HistoryLimitation.MaxIntraday), false);
                UpdateLog(string.Format("\t{0}: {1}", "MaxTicks", value.HistoryLimitation.MaxTicks), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_10Enabled", value.HistoryLimitation.Minute_10Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_12Enabled", value.HistoryLimitation.Minute_12Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_15Enabled", value.HistoryLimitation.Minute_15Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_1Enabled", value.HistoryLimitation.Minute_1Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_20Enabled", value.HistoryLimitation.Minute_20Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_2Enabled", value.HistoryLimitation.Minute_2Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_30Enabled", value.HistoryLimitation.Minute_30Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_3Enabled", value.HistoryLimitation.Minute_3Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_4Enabled", value.HistoryLimitation.Minute_4Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_5Enabled", value.HistoryLimitation.Minute_5Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "Minute_6Enabled", value.HistoryLimitation.Minute_6Enabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "MonthEnabled", value.HistoryLimitation.MonthEnabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "TickEnabled", value.HistoryLimitation.TickEnabled), false);
                UpdateLog(string.Format("\t{0}: {1}", "WeekEnabled", value.HistoryLimitation.WeekEnabled), false);
            }
        }

        /// <summary>
        /// Single last-quote reply: one header line and one data line.
        /// </summary>
        private void client_LastQuoteResult(object sender, DS_LastQuoteResult value)
        {
            UpdateLog("received LastQuoteResult", true);
            UpdateLog("\tInstrumentIdentifier\tLastTradeTime\tLastTradePrice\tLastTradeQty", false);
            UpdateLog($"\t{value.InstrumentIdentifier}\t{value.LastTradeTime}\t{value.LastTradePrice}\t{value.LastTradeQty}", false);
        }

        /// <summary>
        /// The column order here is time, last price, buy, sell, which differs from the with-close
        /// variant.
        /// </summary>
        private void client_LastQuoteShortResult(object sender, DS_LastQuoteShortResult value)
        {
            UpdateLog("received LastQuoteShortResult", true);
            UpdateLog("\tInstrumentIdentifier\tLastTradeTime\tLastTradePrice\tBuyPrice\tSellPrice", false);
            UpdateLog($"\t{value.InstrumentIdentifier}\t{value.LastTradeTime}\t{value.LastTradePrice}\t{value.BuyPrice}\t{value.SellPrice}", false);
        }

        /// <summary>
        /// Capped list: at most _maxArray rows, then a note with the full LINQ Count() of Result.
        /// </summary>
        private void client_LastQuoteArrayResult(object sender, DS_LastQuoteArrayResult value)
        {
            UpdateLog("received LastQuoteArrayResult", true);
            UpdateLog("\tInstrumentIdentifier\tLastTradeTime\tLastTradePrice\tLastTradeQty", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var p in value.Result)
            {
                count++;
                // With exactly 10 elements this test never passes, so all 10 rows print and no
                // note is added.
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count());
                    break;
                }
                rows += $"\t{p.InstrumentIdentifier}\t{p.LastTradeTime}\t{p.LastTradePrice}\t{p.LastTradeQty}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Instrument list capped at _maxArray rows. The total in the note comes from the Count
        /// property of Result.
        /// </summary>
        private void client_InstrumentsResult(object sender, DS_InstrumentsResult value)
        {
            UpdateLog("received InstrumentsResult", true);
            UpdateLog("\tIdentifier\tName\tProduct\tExpiry", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var instr in value.Result)
            {
                count++;
                if (count > _maxArray)
                {
                    // The note starts with \r\n, leaving a blank line after the tenth row's own
                    // \r\n.
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count);
                    break;
                }
                rows += string.Format("\t{0}\t{1}\t{2}\t{3}\r\n", instr.Identifier, instr.Name, instr.Product, instr.Expiry);
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Same layout and cap as client_InstrumentsResult, applied to search results.
        /// </summary>
        private void client_InstrumentsOnSearch(object sender, DS_InstrumentsOnSearchResult value)
        {
            UpdateLog("received InstrumentsOnSearchResult", true);
            UpdateLog("\tIdentifier\tName\tProduct\tExpiry", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var instr in value.Result)
            {
                count++;
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count);
                    break;
                }
                rows += $"\t{instr.Identifier}\t{instr.Name}\t{instr.Product}\t{instr.Expiry}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Prints the request's exchange and instrument, then up to _maxArray rows of greeks.
        /// </summary>
        private void client_HistoryGreeksResult(object sender, DS_HistoryGreeksResult value, string requestId)
        {
            UpdateLog("received HistoryGreeksResult", true);
            // The embedded \r\n puts exchange and instrument on separate lines within a single log
            // entry.
            UpdateLog($"\tExchange: {value.Request.Exchange}\r\n\tInstrument: {value.Request.InstrumentIdentifier}", false);
            UpdateLog("\tGamma\tZomma\tCharm\tIVVwap", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var row in value.Result)
            {
                count++;
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count);
                    break;
                }
                // Only Gamma, Zomma, Charm and IVVwap are printed, matching the header above.
                rows += $"\t{row.Gamma}\t{row.Zomma}\t{row.Charm}\t{row.IVVwap}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// The userComment passed with the event is repeated in the last column of every printed
        /// row.
        /// </summary>
        private void client_HistoryTickResult(object sender, DS_HistoryTickResult value, string userComment)
        {
            UpdateLog("received HistoryTickResult", true);
            UpdateLog($"\tExchange: {value.Request.Exchange}\r\n\tInstrument: {value.Request.InstrumentIdentifier}", false);
            UpdateLog("\tTimeStamp\tClose\tVolume\tComment", false);
            var rows = string.Empty;
            var count = 0;
            foreach (var rec in value.Result)
            {
                count++;
                if (count > _maxArray)
                {
                    rows += string.Format("\r\n...Reflected {0} elementd. Total count {1}...", _maxArray, value.Result.Count);
                    break;
                }
                // Each tick row shows the trade time, last trade price and traded quantity under
                // the header's TimeStamp, Close and Volume labels.
                rows += $"\t{rec.LastTradeTime}\t{rec.LastTradePrice}\t{rec.TradedQty}\t{userComment}\r\n";
            }
            UpdateLog(rows, false);
        }

        /// <summary>
        /// Unlike the other handlers, this one writes no timestamp. The "Received" title, the
        /// request lines and the header are joined into one entry.
        /// </summary>
        private void client_HistoryOHLCResult(object sender, DS_HistoryOHLCResult value, string userComment)
        {
            // string.Join inserts \r\n between its three parts, so the title, request details and
            // header land on separate lines within one log call.
            var messageStr = string.Join("\r\n", "Received HistoryOHLCResult",
                "\tExchange: " + value.Request.Exchange + "\r\n\tInstrument: " + value.Request.InstrumentIdentifier,
                "\tTimeStamp\tOpen\tHigh\tLow\tClose\tVolume\tComment");
            // showTimeStamp is false, so this entry carries no time prefix.
            UpdateLog(messageStr, false);

            var rows = new StringBuilder();
            var count = 0;
            foreach (var rec in value.Result)
            {
                count++;
                if (count > _maxArray)
                {
                    // This note spells "elements"; the other handlers print "elementd", so
                    // searches over the log text must allow for both.
                    rows.Append($"\r\n...Reflected {_maxArray} elements. Total count {value.Result.Count}...");
                    break;
                }

                rows.Append($"\t{rec.LastTradeTime}\t{rec.Open}\t{rec.High}\t{rec.Low}\t{rec.Close}\t{rec.TradedQty}\t{userComment}\r\n");
            }
            // The whole candle block is written in one UpdateLog call after the loop.
            UpdateLog(rows.ToString(), false);
        }

        /// <summary>
        /// Each exchange is logged as its own line, with no header row and no cap.
        /// </summary>
        private void client_ExchangesResult(object sender, DS_ExchangesResult value)
        {
            UpdateLog("received ExchangesResult", true);
            // Each value is passed straight to UpdateLog, which writes an empty string for a null
            // value.
            foreach (var ex in value.Result)
                UpdateLog(ex.Value, false);
        }

        /// <summary>
        /// The parameter type is fully qualified so it refers to the library's reply type, which
        /// the event delegate expects, rather than the nested class of the same name.
        /// </summary>
        private void client_LastQuoteOptionGreeksResult(object sender, syraVik.DataStream.DS_LastQuoteOptionGreeksResult value)
        {
            UpdateLog("received LastQuoteOptionGreeksResult", true);
            UpdateLog($"\tExchange: {value.Exchange}\tToken: {value.Token}\tTimestamp: {value.Timestamp}\tIV: {value.IV}\tDelta: {value.Delta}\tTheta: {value.Theta}\tVega: {value.Vega}\tIVVwap: {value.IVVwap}", false);
        }

        /// <summary>
        /// PaketID lets an acceptance be matched to the request that triggered it.
        /// </summary>
        private void client_RequestAcceptResult(object sender, DS_RequestAcceptResult value)
        {
            UpdateLog($"Request [{value.PaketID}] accepted", true);
        }

        /// <summary>
        /// The error is logged with the request's PaketID and the server's message.
        /// </summary>
        private void client_RequestErrorResult(object sender, DS_RequestError value)
        {
            UpdateLog($"Server returned error for last request [{value.PaketID}]: {value.Message}", true);
        }

        /// <summary>
        /// Complete decides between the success text and the failure text; the server's Message is
        /// shown only on failure.
        /// </summary>
        private void client_AuthenticateResult(object sender, DS_AuthenticateResult value)
        {
            if (value.Complete)
                UpdateLog("Authentication complete. Now you can make data requests", true);
            else
                UpdateLog("Authentication failed with message: " + value.Message, true);
        }

        /// <summary>
        /// The logged text tells the user that Authenticate is the next step after the connection
        /// completes.
        /// </summary>
        private void client_ConnectComple(object sender, EventArgs e)
        {
            UpdateLog("Connection Complete. Ready to accept 'Authenticate' request", true);
        }

        private void client_Reconnecting(object sender, EventArgs e)
        {
            UpdateLog("Connection was broken. Reconnecting to server", true);
        }

        /// <summary>
        /// Only a fixed message is logged; no error details come with these EventArgs.
        /// </summary>
        private void client_ConnectFailed(object sender, EventArgs e)
        {
            UpdateLog("Connect Failed. Check connection IP and PORT.", true);
        }

        private void client_BeginConnect(object sender, EventArgs e)
        {
            UpdateLog("Connection Started.", true);
        }
        #endregion

        #region class controls events
        /// <summary>
        /// The function list is filled before the client exists, and its first item's editors are
        /// built right away through SelectedIndexChanged.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Must run first. Its SelectedIndex assignment depends on the combo box handlers that
            // InitializeComponent wired in the constructor.
            FillFunctionsBox();

            // Creates and subscribes the first client, so a Run click after load always finds a
            // non-null _client.
            InitClient();
            UpdateLog("Init Complete", true);
        }

        /// <summary>
        /// All validation and dispatch happen in RunFunction; this handler only forwards the click.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            RunFunction();
        }

        /// <summary>
        /// Rebuilds the parameter editors each time the selection changes, including the first
        /// selection made by FillFunctionsBox.
        /// </summary>
        private void cbxFunction_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateParameters();
        }
        #endregion
    }
}
