using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace NimbleStream.Tests
{
    /// <summary>
    /// One Windows Forms thread with a message loop for every test; Run executes on it.
    /// </summary>
    public static class Ui
    {
        private static readonly SynchronizationContext Context;

        static Ui()
        {
            // The loop thread must not touch this class's statics before the constructor ends.
            SynchronizationContext context = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    context = new WindowsFormsSynchronizationContext();
                    SynchronizationContext.SetSynchronizationContext(context);
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
            Context = context;
        }

        public static T Run<T>(Func<T> action)
        {
            T result = default(T);
            Exception error = null;
            Context.Send(_ =>
            {
                try { result = action(); }
                catch (Exception ex) { error = ex; }
            }, null);
            if (error != null)
                throw new TargetInvocationException(error);
            return result;
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        public static void Post(Action action)
        {
            Context.Post(_ => action(), null);
        }

        /// <summary>
        /// Polls on the test thread until the condition, read on the UI thread, holds.
        /// </summary>
        public static T WaitFor<T>(Func<T> read, Func<T, bool> done, int milliseconds = 10000) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var value = Run(read);
                if (done(value) || watch.ElapsedMilliseconds > milliseconds)
                    return value;
                Thread.Sleep(50);
            }
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }
}
