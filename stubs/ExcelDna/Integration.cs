// Stand-in for Excel-DNA's integration API, with only the members the add-in calls. What Excel
// itself does for them (the calling cell, the cells, the macro queue, RTD) is done by
// ExcelApplication in this folder.
using System;

namespace ExcelDna.Integration
{
    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Description { get; set; }
        public bool IsVolatile { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ExcelArgumentAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public enum ExcelError
    {
        ExcelErrorNull = 0,
        ExcelErrorDiv0 = 7,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNum = 36,
        ExcelErrorNA = 42
    }

    public static class ExcelErrorUtil
    {
        /// <summary>The error as the value an RTD server hands back; the sheet shows it as #N/A and the like.</summary>
        public static object ToComError(ExcelError error)
        {
            return error;
        }
    }

    /// <summary>
    /// A rectangle of cells of the sheet, rows and columns counted from 0.
    /// </summary>
    public class ExcelReference
    {
        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast)
        {
            RowFirst = rowFirst;
            RowLast = rowLast;
            ColumnFirst = columnFirst;
            ColumnLast = columnLast;
        }

        public int RowFirst { get; }
        public int RowLast { get; }
        public int ColumnFirst { get; }
        public int ColumnLast { get; }

        /// <summary>
        /// A 2-D array fills the rectangle from its top-left cell; any other value fills every cell.
        /// </summary>
        public bool SetValue(object value)
        {
            var values = value as object[,];
            for (var row = RowFirst; row <= RowLast; row++)
                for (var column = ColumnFirst; column <= ColumnLast; column++)
                {
                    if (values == null)
                        ExcelApplication.Instance.SetCell(row, column, value);
                    else if (row - RowFirst < values.GetLength(0) && column - ColumnFirst < values.GetLength(1))
                        ExcelApplication.Instance.SetCell(row, column, values[row - RowFirst, column - ColumnFirst]);
                }
            return true;
        }
    }

    public static class XlCall
    {
        public const int xlfCaller = 89;

        /// <summary>Only xlfCaller is served: the cell whose formula is being calculated.</summary>
        public static object Excel(int xlFunction, params object[] parameters)
        {
            if (xlFunction != xlfCaller)
                throw new NotSupportedException("Only xlfCaller is served by the stand-in.");
            return ExcelApplication.Caller;
        }

        public static object RTD(string progId, string server, params string[] topics)
        {
            return ExcelApplication.Instance.Rtd(progId, topics);
        }
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>Runs the action later, in order, on the host's macro thread.</summary>
        public static void QueueAsMacro(Action action)
        {
            ExcelApplication.Instance.QueueMacro(action);
        }
    }

    public static class ExcelDnaUtil
    {
        public static object Application { get { return ExcelApplication.Instance; } }
    }

    public static class ExcelIntegration
    {
        public static void RegisterUnhandledExceptionHandler(Func<object, object> handler)
        {
            ExcelApplication.Instance.UnhandledExceptionHandler = handler;
        }
    }
}

namespace ExcelDna.Integration.Rtd
{
    /// <summary>
    /// One RTD topic: the value its cells show until the server updates it.
    /// </summary>
    public class Topic
    {
        internal object Value;
        internal bool Updated;

        public void UpdateValue(object value)
        {
            Value = value;
            Updated = true;
        }
    }

    /// <summary>
    /// Base of an RTD server; the host starts it once and connects each distinct topic.
    /// </summary>
    public abstract class ExcelRtdServer
    {
        protected virtual bool ServerStart() { return true; }

        protected virtual void ServerTerminate() { }

        protected abstract object ConnectData(Topic topic, System.Collections.Generic.IList<string> topicInfo, ref bool newValues);

        protected virtual void DisconnectData(Topic topic) { }

        internal bool Start() { return ServerStart(); }

        internal object Connect(Topic topic, System.Collections.Generic.IList<string> topicInfo)
        {
            var newValues = true;
            return ConnectData(topic, topicInfo, ref newValues);
        }
    }
}

namespace ExcelDna.IntelliSense
{
    /// <summary>
    /// In-cell argument tips need Excel's own window, which the stand-in has not: nothing to do.
    /// </summary>
    public static class IntelliSenseServer
    {
        public static void Register()
        {
        }
    }
}
