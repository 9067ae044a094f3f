using System;
using System.Threading;
using System.Windows.Forms;

namespace Zenvitor.Tests
{
    /// <summary>
    /// One thread, with a message loop, for every window the tests open. Under Mono, WinForms
    /// posts every continuation of its synchronization context to the first thread that made a
    /// control in the process, so a window on any later thread never gets them (a worker dialog
    /// that closes itself from a continuation then stays open).
    /// </summary>
    public static class UiThread
    {
        private static readonly Lazy<Control> Invoker = new Lazy<Control>(() =>
        {
            Control control = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    control = new Control();
                    control.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true, Name = "UiThread" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            return control;
        });

        /// <summary>
        /// Started when the test assembly loads, before any test makes a control.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            GC.KeepAlive(Invoker.Value);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; its exception is thrown here.
        /// </summary>
        public static void Run(Action action, TimeSpan timeout)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Invoker.Value.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            }));
            if (!done.Wait(timeout))
            {
                throw new TimeoutException("the UI thread did not finish in " + timeout);
            }
            if (error != null)
            {
                throw new InvalidOperationException("failed on the UI thread", error);
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler's module initializer attribute, which net48 does not declare.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
