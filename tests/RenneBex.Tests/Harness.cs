using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenneBex.Tests
{
    /// <summary>
    /// The portal stand-in from stubs/, started once for the test run, and the settings that
    /// point the program at it.
    /// </summary>
    internal static class Portal
    {
        internal static string Url;
        internal const string Email = "tester@example.com";
        private static Process stub;

        static Portal()
        {
            Properties.Settings.Default.username = Email;
            Restart();
        }

        /// <summary>
        /// A fresh stand-in, which publishes today's ticks from the middle of the day again, one
        /// a second.
        /// </summary>
        internal static void Restart()
        {
            if (stub != null)
            {
                stub.Kill();
            }
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "portal.py")))
            {
                root = Path.GetDirectoryName(root);
            }
            stub = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "portal.py") + "\" --port 0 --tick-seconds 1 --exit-with-stdin")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            });
            Url = "http://127.0.0.1:" + stub.StandardOutput.ReadLine().Split(' ')[1] + "/datafeed/";
            Properties.Settings.Default["portal"] = Url;
        }

        internal static string Get(string page)
        {
            return io.FeedTransfer.GetText(Url + page);
        }
    }

    /// <summary>
    /// One UI thread with a message loop, as the program has; forms are made and used on it.
    /// </summary>
    internal static class Ui
    {
        private static Control marshal;

        static Ui()
        {
            // The UI thread must not touch this class's statics while this constructor runs.
            ManualResetEvent ready = new ManualResetEvent(false);
            Control created = new Control();
            Thread thread = new Thread(() =>
            {
                created.CreateControl();
                IntPtr handle = created.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            marshal = created;
        }

        internal static T Run<T>(Func<T> action)
        {
            return (T)marshal.Invoke(action);
        }

        internal static void Run(Action action)
        {
            marshal.Invoke(action);
        }

        internal static void Wait(Func<bool> condition, int seconds, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what);
                Thread.Sleep(200);
            }
        }

        internal static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        internal static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        internal static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        internal static string Text(Control control)
        {
            return Run(() => control.Text);
        }

        /// <summary>
        /// Answers the next folder dialog with the given folder, as a user choosing it would.
        /// </summary>
        internal static void ChooseFolderInNextDialog(string folder)
        {
            System.Windows.Forms.Timer timer = Run(() => new System.Windows.Forms.Timer { Interval = 200 });
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    FieldInfo owner = open.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
                    FolderBrowserDialog dialog = owner == null ? null : owner.GetValue(open) as FolderBrowserDialog;
                    if (dialog != null)
                    {
                        timer.Stop();
                        typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, folder);
                        open.DialogResult = DialogResult.OK;
                        return;
                    }
                }
            };
            Run(() => timer.Start());
        }
    }

    /// <summary>
    /// A feed window constructed behind the sign-in, as the sign-in form opens it, over a data
    /// folder of its own.
    /// </summary>
    internal sealed class Feed : IDisposable
    {
        internal readonly LoginForm Login;
        internal readonly DataFeedForm Form;
        internal readonly string Folder;

        internal Feed(string folder = null, string checksum = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "rennebex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Registry.SetValue(@"HKEY_CURRENT_USER\IFTSAVEPATH", "SAVEPATHIFT", Folder);
            string portal = Portal.Url;
            Login = Ui.Run(() => new LoginForm());
            Form = Ui.Run(() =>
            {
                DataFeedForm form = new DataFeedForm("Người Thử", Login, 1893456000, checksum ?? Guid.NewGuid().ToString("N"), LoginForm.version);
                form.Show();
                return form;
            });
        }

        internal void Click(string button)
        {
            Ui.Run(() => Ui.Control<Button>(Form, button).PerformClick());
        }

        internal string Status
        {
            get { return Ui.Text(Ui.Control<Label>(Form, "statusLB")); }
        }

        /// <summary>Logs out as a stop signal and waits for the running generation to end.</summary>
        public void Dispose()
        {
            Form.checksum = "";
            Thread start = Ui.Field<Thread>(Form, "startThread");
            if (start != null)
            {
                start.Join();
            }
            Ui.Run(() => { Form.Hide(); Login.Hide(); });
        }
    }
}
