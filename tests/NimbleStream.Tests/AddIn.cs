using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;
using Helpers;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("NimbleStream.Tests.AddInLast", "NimbleStream.Tests")]

namespace NimbleStream.Tests
{
    /// <summary>
    /// The add-in as the Excel stand-in loads it once a process, against the stand-in server. Its
    /// worksheet functions run behind the licence check, which the stand-in server never passes:
    /// so the test puts the client into the state a successful access answer leaves.
    /// </summary>
    public static class AddIn
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        public const string Collection = "Excel add-in";
        public static readonly StandInServer Server = new StandInServer();
        public static readonly ExcelApplication Excel = ExcelApplication.Instance;
        public static readonly object Client;
        private static int _nextRow;

        static AddIn()
        {
            // Every window of the add-in holds a pool thread while it is open, as in Excel; the
            // test runner's own work shares the pool, so it must not have to grow slowly.
            ThreadPool.SetMinThreads(64, 64);
            Excel.Open(typeof(Main).Assembly);
            Client = typeof(Main).GetProperty("ClientLayer", Members).GetValue(null);
            // The add-in's first windows are made on two threads at once; let them settle first.
            Ui.WaitForForm<Forms_Nimble.Subscriptions>(f => f.Visible);
            Ui.WaitForForm<Forms_Nimble.DiagnosticMessage>(f => f.Visible);
            Licensed(Client);
            Connect();
        }

        /// <summary>Connects the add-in's client again and waits for it to sign in.</summary>
        public static void Connect()
        {
            // Read through Ui alone: the UI thread must not wait for this class's constructor.
            var client = Client;
            Call(client, "Connect");
            Ui.WaitFor(() => Ui.Field(client, "_authenticated"), a => (bool)a);
        }

        public static void Licensed(object client)
        {
            var license = License(client);
            license.EndPoint = "127.0.0.1:" + Server.Port;
            license.ApiKey = StandInServer.Key;
            Set(client, "_initialized", true);
        }

        public static LicenseInfo License(object client) { return (LicenseInfo)Get(client, "_license"); }

        public static object Get(object owner, string name) { return owner.GetType().GetField(name, Members).GetValue(owner); }

        public static void Set(object owner, string name, object value) { owner.GetType().GetField(name, Members).SetValue(owner, value); }

        public static object Call(object owner, string name, params object[] arguments) { return owner.GetType().GetMethod(name, Members).Invoke(owner, arguments); }

        /// <summary>The first column of a block of rows no other test writes to.</summary>
        public static string Cell(string column = "A")
        {
            return column + (Interlocked.Add(ref _nextRow, 200) - 199);
        }

        public static string Offset(string cell, int rows, int columns)
        {
            var letters = new string(cell.TakeWhile(char.IsLetter).ToArray());
            var column = letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) + columns;
            var name = "";
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name + (int.Parse(cell.Substring(letters.Length)) + rows);
        }

        /// <summary>Waits until the cell holds a value that passes, and returns it.</summary>
        public static object WaitForCell(string cell, Func<object, bool> done)
        {
            return Ui.WaitFor(() => new[] { Excel[cell] }, v => done(v[0]))[0];
        }
    }

    /// <summary>
    /// Runs the add-in's tests after all others. Its windows stay open on threads of their own,
    /// and Mono then lets those threads take X events that frmMain's text box waits for when it
    /// scrolls.
    /// </summary>
    public class AddInLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == AddIn.Collection);
        }
    }
}
