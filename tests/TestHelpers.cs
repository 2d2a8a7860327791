using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SurferBuddy.Tests
{
    /// <summary>
    /// What the tests share: the window thread's context, waits that pump the window's messages,
    /// members reached by name, dialogs answered from within their modal loops, a free port, and
    /// stand-ins for commands on PATH.
    /// </summary>
    internal static class TestHelpers
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The window thread's context, as Application.Run gives the program: what is posted to it
        /// (a worker's completion, the code after an await, the web views' events) runs on this
        /// thread among its messages. Mono's own context posts to the thread that made the first one.
        /// </summary>
        internal sealed class ThisThread : SynchronizationContext
        {
            private readonly Control control = new Control();

            public ThisThread()
            {
                IntPtr handle = control.Handle;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                control.BeginInvoke(callback, state);
            }
        }

        /// <summary>Gives this thread ThisThread; controls made afterwards do not put Mono's back.</summary>
        internal static void UseThisThread()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new ThisThread());
        }

        /// <summary>The next tests get the runner's context back, and Mono's as before.</summary>
        internal static void GiveContextBack(SynchronizationContext runner)
        {
            WindowsFormsSynchronizationContext.AutoInstall = true;
            SynchronizationContext.SetSynchronizationContext(runner);
        }

        /// <summary>Pumps the window's messages until the condition holds or the time is up; tells whether it holds.</summary>
        internal static bool WaitFor(Func<bool> condition, double seconds = 60)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Pumps the window's messages until the condition holds (60 s at most).</summary>
        internal static void Until(Func<bool> condition)
        {
            Assert.True(WaitFor(condition));
        }

        internal static void Wait(Task task)
        {
            Until(() => task.IsCompleted);
        }

        internal static void Pump(int milliseconds)
        {
            WaitFor(() => false, milliseconds / 1000.0);
        }

        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Members).GetValue(owner);
        }

        /// <summary>Calls the owner's method of that name that takes as many arguments.</summary>
        internal static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethods(Members).First(method => method.Name == name && method.GetParameters().Length == args.Length).Invoke(owner, args);
        }

        /// <summary>
        /// Runs act on the first shown form of type T that fits, from within its modal loop, once it
        /// shows. Returns the timer that looks for it.
        /// </summary>
        internal static System.Windows.Forms.Timer OnDialog<T>(Action<T> act, Func<T, bool> fits = null) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible && (fits == null || fits(form)));
                if (dialog != null)
                {
                    timer.Dispose();
                    act(dialog);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>Answers the next message box with the answer given and returns its caption.</summary>
        internal static Func<string> Answer(DialogResult answer)
        {
            string text = null;
            OnDialog<Form>(box =>
            {
                text = box.Text;
                box.DialogResult = answer;
            }, box => box.GetType().Name.Contains("MessageBox"));
            return () => text;
        }

        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Stand-ins for the named commands, in a new folder put first on PATH: each writes the
        /// arguments of each call as a line of its NAME.txt beside it. Returns the folder.
        /// </summary>
        internal static string FakeTools(params string[] names)
        {
            string folder = LibraryTests.NewFolder();
            foreach (string name in names)
            {
                string script = Path.Combine(folder, name);
                File.WriteAllText(script, "#!/bin/sh\necho \"$@\" >> \"$0.txt\"\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            }
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            return folder;
        }
    }
}
