using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace syraVik.DataStream
{
    /// <summary>
    /// Base of every message: the ID, the key, the binary encoding and the CSV output. A message
    /// that does not override GetCsvLines gets a header of its plain public properties and one row
    /// of their values.
    /// </summary>
    [ComVisible(false)]
    public abstract class QueryBase : IQuery
    {
        /// <summary>
        /// Culture of the CSV text. The wire always uses the invariant culture.
        /// </summary>
        protected CultureInfo _culture = CultureInfo.CurrentCulture;

        public abstract byte MsgID { get; }

        public abstract string RefState { get; }

        public abstract byte[] GetBytes(byte[] AES_key = null);

        public virtual string[] GetCsvLines()
        {
            var properties = GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 &&
                p.Name != nameof(MsgID) && p.Name != nameof(RefState) && IsPlain(p.PropertyType)).ToList();
            var values = properties.Select(p => p.GetValue(this)).Select(v => v is DateTime d
                ? d.ToString("M/d/yyyy h:mm:ss tt", _culture) : Convert.ToString(v, _culture));
            return new[] { string.Join(",", properties.Select(p => p.Name)), string.Join(",", values) };
        }

        /// <summary>
        /// One header taken from the first item, then the data rows of every item. No items give no
        /// lines.
        /// </summary>
        protected string[] GetCsvLines(IEnumerable<QueryBase> items)
        {
            var lines = new List<string>();
            foreach (var item in items ?? Enumerable.Empty<QueryBase>())
            {
                var itemLines = item.GetCsvLines();
                lines.AddRange(lines.Count == 0 ? itemLines : itemLines.Skip(1));
            }
            return lines.ToArray();
        }

        public string GetCsv()
        {
            return string.Join(Environment.NewLine, GetCsvLines());
        }

        /// <summary>
        /// Appending to a file that already holds lines writes the rows without a second header.
        /// </summary>
        public void SaveToCsv(string path, bool append)
        {
            IEnumerable<string> lines = GetCsvLines();
            if (append && File.Exists(path) && new FileInfo(path).Length > 0)
            {
                File.AppendAllLines(path, lines.Skip(1));
                return;
            }
            File.WriteAllLines(path, lines);
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime);
        }
    }
}
