// Does Excel's part for the NimbleExcel add-in: loads it, enters the formulas given on the command
// line into cells, waits, and prints what the cells, the RTD topics and the add-in's windows hold.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;

internal static class Program
{
    /// <summary>
    /// ExcelHost.exe [seconds] A1=formula [B2=formula ...]
    /// </summary>
    private static void Main(string[] args)
    {
        var seconds = args.Length > 0 && int.TryParse(args[0], out var s) ? s : 5;
        var excel = ExcelApplication.Instance;
        excel.Open(typeof(Main).Assembly);
        foreach (var entry in args.Where(a => a.Contains("=")))
        {
            var at = entry.IndexOf('=');
            excel.Enter(entry.Substring(0, at), entry.Substring(at + 1));
        }

        Thread.Sleep(seconds * 1000);
        Console.Write(excel.Print());
        Console.WriteLine("Windows: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text)));
        Environment.Exit(0);
    }
}
