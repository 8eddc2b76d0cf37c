// Stand-in for Excel itself: one sheet of cells, formulas that call the add-in's worksheet
// functions, the macro queue, RTD servers and topics, and the status bar.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ExcelDna.Integration.Rtd;

namespace ExcelDna.Integration
{
    public class ExcelApplication
    {
        public static readonly ExcelApplication Instance = new ExcelApplication();

        [ThreadStatic]
        internal static ExcelReference Caller;

        private readonly object _locker = new object();
        private readonly Dictionary<(int Row, int Column), object> _cells = new Dictionary<(int, int), object>();
        private readonly Dictionary<(int Row, int Column), Topic> _links = new Dictionary<(int, int), Topic>();
        private readonly Dictionary<string, Topic> _topics = new Dictionary<string, Topic>();
        private readonly Dictionary<string, ExcelRtdServer> _servers = new Dictionary<string, ExcelRtdServer>();
        private readonly Dictionary<string, MethodInfo> _functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Assembly> _addIns = new List<Assembly>();
        private readonly BlockingCollection<Action> _macros = new BlockingCollection<Action>();

        private ExcelApplication()
        {
            // An add-in's windows each run on a thread of their own, so Xlib is told before its first
            // call; and Excel's own window exists before any add-in opens one, so an add-in's forms
            // are never the first of the process (Mono's drawing library sets itself up on it).
            XInitThreads();
            new System.Windows.Forms.Form().Dispose();
            new Thread(() => { foreach (var macro in _macros.GetConsumingEnumerable()) Guard(macro); }) { IsBackground = true, Name = "Excel macros" }.Start();
        }

        public string StatusBar { get; set; }

        [DllImport("libX11.so.6")]
        private static extern int XInitThreads();

        internal Func<object, object> UnhandledExceptionHandler { get; set; }

        /// <summary>
        /// Loads an add-in: runs AutoOpen of its IExcelAddIn classes and registers its worksheet
        /// functions (public static methods marked ExcelFunction).
        /// </summary>
        public void Open(Assembly addIn)
        {
            _addIns.Add(addIn);
            foreach (var method in addIn.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)).Where(m => m.IsDefined(typeof(ExcelFunctionAttribute))))
                _functions[method.Name] = method;
            foreach (var type in addIn.GetTypes().Where(t => typeof(IExcelAddIn).IsAssignableFrom(t) && !t.IsAbstract))
                ((IExcelAddIn)Activator.CreateInstance(type)).AutoOpen();
        }

        /// <summary>
        /// Enters a formula such as =Nimble_GetLastQuote("NFO","NIFTY-I") into a cell ("A1"),
        /// calculates it and returns what the cell shows at once; an argument left out reaches the
        /// function as "", 0 or false.
        /// </summary>
        public object Enter(string cell, string formula)
        {
            var (row, column) = Address(cell);
            var match = Regex.Match(formula.Trim(), @"^=?\s*(\w+)\s*\((.*)\)\s*$");
            if (!match.Success || !_functions.TryGetValue(match.Groups[1].Value, out var function))
            {
                SetCell(row, column, ExcelError.ExcelErrorName);
                return ExcelError.ExcelErrorName;
            }
            var texts = Arguments(match.Groups[2].Value);
            var parameters = function.GetParameters();
            var arguments = parameters.Select((p, i) => Convert(i < texts.Count ? texts[i] : "", p.ParameterType)).ToArray();

            lock (_locker)
                _links.Remove((row, column));
            Caller = new ExcelReference(row, row, column, column);
            try
            {
                var result = function.Invoke(null, arguments);
                if (function.ReturnType != typeof(void))
                    SetCell(row, column, result);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                var shown = UnhandledExceptionHandler != null ? UnhandledExceptionHandler(ex.InnerException) : ExcelError.ExcelErrorValue;
                SetCell(row, column, shown);
                return shown;
            }
            finally
            {
                Caller = null;
            }
        }

        /// <summary>
        /// What a cell shows: its value, or the latest value of the RTD topic its formula reads.
        /// </summary>
        public object this[string cell] => Value(Address(cell));

        private object Value((int Row, int Column) key)
        {
            lock (_locker)
            {
                if (_links.TryGetValue(key, out var topic))
                    return topic.Value;
                return _cells.TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// The used cells a row a line ("A3: x | y"), then the topics and the status bar.
        /// </summary>
        public string Print()
        {
            var text = new StringBuilder();
            lock (_locker)
            {
                var used = _cells.Keys.Concat(_links.Keys).Distinct().ToList();
                foreach (var row in used.Select(c => c.Row).Distinct().OrderBy(r => r))
                {
                    var columns = used.Where(c => c.Row == row).Select(c => c.Column).OrderBy(c => c).ToList();
                    var first = columns.First();
                    var values = Enumerable.Range(first, columns.Last() - first + 1).Select(c => Show(Value((row, c))));
                    text.AppendLine(Name(row, first) + ": " + string.Join(" | ", values));
                }
                foreach (var topic in _topics)
                    text.AppendLine("RTD(" + topic.Key + ") = " + Show(topic.Value.Value));
            }
            text.AppendLine("Status bar: " + StatusBar);
            return text.ToString();
        }

        internal void SetCell(int row, int column, object value)
        {
            lock (_locker)
                _cells[(row, column)] = value;
        }

        internal void QueueMacro(Action action)
        {
            _macros.Add(action);
        }

        /// <summary>
        /// Starts the RTD server named progId once, connects the topic once for each distinct list
        /// of arguments, links the calling cell to it and returns its current value.
        /// </summary>
        internal object Rtd(string progId, string[] arguments)
        {
            var key = string.Join(", ", arguments);
            Topic topic;
            bool isNew;
            lock (_locker)
            {
                isNew = !_topics.TryGetValue(key, out topic);
                if (isNew)
                    _topics[key] = topic = new Topic();
                if (Caller != null)
                    _links[(Caller.RowFirst, Caller.ColumnFirst)] = topic;
            }
            if (isNew)
            {
                var value = Server(progId).Connect(topic, arguments.ToList());
                if (!topic.Updated)
                    topic.Value = value;
            }
            return topic.Value;
        }

        private ExcelRtdServer Server(string progId)
        {
            lock (_servers)
            {
                if (!_servers.TryGetValue(progId, out var server))
                {
                    var type = _addIns.SelectMany(a => a.GetTypes()).First(t => typeof(ExcelRtdServer).IsAssignableFrom(t) && (t.Name == progId || t.FullName == progId));
                    _servers[progId] = server = (ExcelRtdServer)Activator.CreateInstance(type);
                    server.Start();
                }
                return server;
            }
        }

        private void Guard(Action macro)
        {
            try
            {
                macro();
            }
            catch (Exception ex)
            {
                StatusBar = ex.Message;
            }
        }

        /// <summary>
        /// Splits the arguments at commas outside quotes and drops the quotes.
        /// </summary>
        private static List<string> Arguments(string text)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in text)
            {
                if (c == '"')
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    result.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            if (result.Count > 0 || current.ToString().Trim().Length > 0)
                result.Add(current.ToString().Trim());
            return result;
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
                return text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var b) && b != 0);
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number);
            return System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
        }

        private static (int Row, int Column) Address(string cell)
        {
            var match = Regex.Match(cell.Trim().ToUpperInvariant(), @"^([A-Z]+)(\d+)$");
            if (!match.Success)
                throw new ArgumentException("Not a cell address: " + cell);
            var column = match.Groups[1].Value.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1;
            return (int.Parse(match.Groups[2].Value) - 1, column);
        }

        private static string Name(int row, int column)
        {
            var letters = "";
            for (var c = column + 1; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + (row + 1);
        }

        private static string Show(object value)
        {
            return value is ExcelError error ? "#" + (error == ExcelError.ExcelErrorNA ? "N/A" : error.ToString().Substring("ExcelError".Length).ToUpperInvariant())
                : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
