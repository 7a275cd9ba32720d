using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DrariNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrariNix.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port, points the program's CYBEREL.config at it, and
    /// runs the program on one UI thread, where a timer plays the steps on the open forms.
    /// </summary>
    static class Harness
    {
        static readonly BlockingCollection<Action> UiQueue = new BlockingCollection<Action>();
        static readonly int Port;
        static readonly string StandIn, Database;
        static Process _server;
        // An exception that a pressed button's handler let out, which would crash the program.
        static Exception _crash;

        static Harness()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            StandIn = Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "SqlServer", "bin", bin.Parent.Name, "net10.0", "SqlServer.dll");
            Database = Path.Combine(Path.GetTempPath(), "drarinix-tests-" + Port + ".db");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Login).Assembly.Location), "CYBEREL.config"),
                "<ConfigInfo><Server>localhost," + Port + "</Server><ConfigDatabase>DrariNix</ConfigDatabase></ConfigInfo>");

            new Thread(() => { foreach (Action action in UiQueue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            AppDomain.CurrentDomain.DomainUnload += delegate { StopServer(); };
            AppDomain.CurrentDomain.ProcessExit += delegate { StopServer(); };
        }

        public static void StopServer()
        {
            if (_server != null)
            {
                _server.Kill();
                _server.WaitForExit();
                _server = null;
                File.Delete(Database);
            }
            SqlHelper.Dispose();
            SqlConnection.ClearAllPools();
        }

        public static void FreshDatabase()
        {
            StopServer();
            _server = Process.Start(new ProcessStartInfo("dotnet", "\"" + StandIn + "\" " + Port + " \"" + Database + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The stand-in writes its first line once it listens.
            _server.StandardOutput.ReadLine();
        }

        public static DataTable Rows(string worker)
        {
            return SqlHelper.Query("SELECT * FROM VTbProdProcpol WHERE RefVPrWorker = @Worker ORDER BY ID", new[] { new SqlParameter("@Worker", worker) });
        }

        public static void OnUi(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            UiQueue.Add(() => { try { body(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs the program's entry point; each step is tried every 100 ms until it returns true.
        /// Past the deadline the top form is closed on each tick, and the test fails at the step that
        /// waited.
        /// </summary>
        public static void Run(params Func<bool>[] steps)
        {
            OnUi(() =>
            {
                int next = 0;
                Exception error = null;
                DateTime deadline = DateTime.Now.AddSeconds(60);
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    try
                    {
                        if (_crash != null)
                            throw _crash;
                        if (next < steps.Length && steps[next]())
                            next++;
                    }
                    catch (Exception ex) { error = ex; deadline = DateTime.MinValue; _crash = null; }
                    if (DateTime.Now > deadline && Top() != null)
                        Top().Close();
                };
                timer.Start();
                typeof(Login).Assembly.EntryPoint.Invoke(null, null);
                timer.Dispose();
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
                Assert.True(next == steps.Length, "The program ended at step " + next);
            });
        }

        static Form Top()
        {
            return Application.OpenForms.Count == 0 ? null : Application.OpenForms[Application.OpenForms.Count - 1];
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Acts on the top form once it is a T and visible; act returns false to wait.
        /// </summary>
        public static Func<bool> On<T>(Func<T, bool> act) where T : Form
        {
            return () => Top() is T form && form.Visible && act(form);
        }

        // Clicks and keys are queued, so a dialog that they open runs outside the timer's tick.
        public static Func<bool> Press<T>(string text) where T : Form
        {
            return On<T>(form => { Button button = All(form).OfType<Button>().First(b => b.Text == text); form.BeginInvoke(new Action(() => { try { button.PerformClick(); } catch (Exception e) { _crash = e; } })); return true; });
        }

        public static Func<bool> Key<T>(Keys key) where T : Form
        {
            MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            return On<T>(form => { form.BeginInvoke(new Action(() => onKeyDown.Invoke(form, new object[] { new KeyEventArgs(key) }))); return true; });
        }

        public static Func<bool> Type<T>(string text) where T : Form
        {
            return On<T>(form => { All(form).OfType<TextBox>().First().Text = text; return true; });
        }

        public static Func<bool> Shows<T>(string text) where T : Form
        {
            return On<T>(form => All(form).Any(c => c.Text.Contains(text)));
        }

        public static Func<bool> Pause(int milliseconds)
        {
            DateTime? until = null;
            return () => DateTime.Now >= (until ?? (until = DateTime.Now.AddMilliseconds(milliseconds)));
        }
    }
}
