using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace TELTANOR.Tests.WindowsForms
{
    /// <summary>
    /// The tests of the Windows Forms controls (017) and of the Custom Sender add-in (020): they run while no other test does.
    /// </summary>
    [Xunit.CollectionDefinition("Windows Forms", DisableParallelization = true)]
    public class WindowsFormsCollection
    {
    }

    /// <summary>
    /// Runs Windows Forms code on one UI thread for all tests, whatever their collection (Mono's Windows Forms does not
    /// take two UI threads at once), and types into controls as the keyboard does (WM_CHAR through the control's own
    /// message handling).
    /// </summary>
    public static class Ui
    {
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(60);
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs the action on the UI thread and rethrows what it threw, or what the form's events threw. A window that
        /// the action leaves open is closed; one still open once an event failed or the time is up is closed as well,
        /// so that its modal loop ends and the next test finds the thread free.
        /// </summary>
        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    var deadline = DateTime.UtcNow + timeout;
                    ThreadExceptionEventHandler onError = (s, e) => { error = error ?? e.Exception; CloseAll(); };
                    using (var watchdog = new System.Windows.Forms.Timer { Interval = 500 })
                    {
                        watchdog.Tick += (s, e) =>
                        {
                            if (DateTime.UtcNow < deadline) return;
                            error = error ?? new TimeoutException("UI action timed out");
                            CloseAll();
                        };
                        Application.ThreadException += onError;
                        watchdog.Start();
                        try { action(); }
                        catch (Exception e) { error = error ?? e; }
                        finally { Application.ThreadException -= onError; CloseAll(); done.Set(); }
                    }
                });
                Assert(done.Wait(timeout + timeout), "UI action timed out");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void CloseAll()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                form.Close();
        }

        /// <summary>Shows a form holding the control, runs the action, then closes the form.</summary>
        public static void OnForm<T>(Func<T> create, Action<T, Form> action, Form form = null) where T : Control
        {
            Run(() =>
            {
                using (var f = form ?? new Form { Width = 640, Height = 480 })
                {
                    T control = create();
                    f.Controls.Add(control);
                    f.Show();
                    Application.DoEvents();
                    action(control, f);
                    Application.DoEvents();
                    f.Close();
                }
            });
        }

        static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Types the text into the focused control.</summary>
        public static void Type(Control control, string text)
        {
            control.Focus();
            foreach (char c in text)
            {
                var args = new object[] { Message.Create(control.Handle, 0x102, (IntPtr)c, IntPtr.Zero) };
                wndProc.Invoke(control, args);
            }
            Application.DoEvents();
        }

        static void Assert(bool condition, string message)
        {
            if (!condition) throw new TimeoutException(message);
        }
    }
}
