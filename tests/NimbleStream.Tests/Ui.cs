using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace NimbleStream.Tests
{
    /// <summary>
    /// One Windows Forms thread with a message loop for every test; Run executes on it. Calls go
    /// through a control of that thread: Mono's WindowsFormsSynchronizationContext shares one
    /// control between all threads, made on whichever thread came first.
    /// </summary>
    public static class Ui
    {
        private static readonly Control Loop;

        [DllImport("libX11.so.6")]
        private static extern int XInitThreads();

        static Ui()
        {
            // The add-in's windows run on threads of their own beside this one.
            XInitThreads();
            // The loop thread must not touch this class's statics before the constructor ends.
            Control loop = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    loop = new Control();
                    loop.CreateControl();
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
            Loop = loop;
        }

        public static T Run<T>(Func<T> action)
        {
            T result = default(T);
            Exception error = null;
            Loop.Invoke(new MethodInvoker(() =>
            {
                try { result = action(); }
                catch (Exception ex) { error = ex; }
            }));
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
            Loop.BeginInvoke(action);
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

        /// <summary>Waits for an open form that passes and is not one of those already seen.</summary>
        public static T WaitForForm<T>(Func<T, bool> match, params Form[] seen) where T : Form
        {
            return WaitFor(() => OpenForms<T>().FirstOrDefault(f => !seen.Contains(f) && f.IsHandleCreated && !f.IsDisposed && match(f)), f => f != null);
        }

        /// <summary>The open forms of a type; the add-in's threads may be opening others meanwhile.</summary>
        public static T[] OpenForms<T>()
        {
            while (true)
            {
                try { return Application.OpenForms.OfType<T>().ToArray(); }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Runs the action on the form's own thread; a form that closes meanwhile fails the test
        /// instead of hanging it.
        /// </summary>
        public static TResult OnForm<TResult>(Control control, Func<TResult> action)
        {
            var call = control.BeginInvoke(action);
            if (!call.AsyncWaitHandle.WaitOne(10000))
                throw new TimeoutException("The window's thread did not answer.");
            return (TResult)control.EndInvoke(call);
        }

        public static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
        }

        public static Form WaitForMessageBox(string text)
        {
            return WaitForForm<Form>(f => f.GetType().Name == "MessageBoxForm" && MessageText(f).Contains(text));
        }
    }
}
