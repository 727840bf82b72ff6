using Chromium.Remote;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.Desktop
{
    /// <summary>Tests that share the service host, the settings files or the UI thread run one at a time; the shell is theirs.</summary>
    [CollectionDefinition("Desktop", DisableParallelization = true)]
    public class DesktopCollection : ICollectionFixture<Shell>
    {
    }

    /// <summary>
    /// A loopback HTTP server that the service host setting (WebAPI.ServiceHost) points at while it runs.
    /// The handler gets each request and its body and returns the reply (UTF-8); null replies 404 and
    /// an exception replies 500. Requests lists "METHOD path?query" of every request.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackServer(Func<HttpListenerRequest, byte[], string> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseAddress = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            BaseData.WebAPI.ServiceHost = BaseAddress;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    lock (Requests) Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                    string reply;
                    try { reply = handler(context.Request, body.ToArray()); context.Response.StatusCode = reply == null ? 404 : 200; }
                    catch (Exception ex) { reply = ex.Message; context.Response.StatusCode = 500; }
                    byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public string BaseAddress { get; }

        public List<string> Requests { get; } = new List<string>();

        public void Dispose() => listener.Close();
    }

    /// <summary>One STA thread running a WinForms message loop; forms are made and driven on it.</summary>
    public static class Ui
    {
        private static readonly Control host = Start();

        private static Control Start()
        {
            // Mono's file dialogs open in the folder of their last use, or on the desktop when that is gone, and save
            // nowhere while that folder does not exist (no ~/Desktop here): the desktop is a folder that is there.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.GetTempPath());
            // Each main window shown starts the client's pipe server, which on Mono fails and retries for ever on a pool
            // thread: enough pool threads that the work of later windows does not queue behind them.
            ThreadPool.SetMinThreads(100, 100);
            Control control = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        /// <summary>
        /// Runs the call on the UI thread and returns its result; its exception is thrown here. A call that holds the UI
        /// thread for a minute (e.g. waiting on a window made on another thread) fails, and so does every call after it.
        /// </summary>
        public static T Run<T>(Func<T> call)
        {
            Exception error = null;
            T result = default(T);
            Action run = () => { try { result = call(); } catch (Exception ex) { error = ex; } };
            if (!host.InvokeRequired) run();
            else if (blocked || (blocked = !host.BeginInvoke(run).AsyncWaitHandle.WaitOne(60000))) throw new TimeoutException("The UI thread is blocked");
            if (unanswered != null) error = error ?? new InvalidOperationException("Ui.Answer closed: " + unanswered);
            unanswered = null;
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static void Run(Action call) => Run(() => { call(); return 0; });

        /// <summary>The scripts sent to the window's page that start so.</summary>
        public static string[] Sent(Form f, string start) => ((NetDimension.NanUI.Formium)f).ExecutedScripts.Where(s => s.StartsWith(start)).ToArray();

        /// <summary>A page array of the texts.</summary>
        public static CfrV8Value Arr(params string[] items)
        {
            var arr = CfrV8Value.CreateArray(items.Length);
            for (int i = 0; i < items.Length; i++) arr.SetValue(i, items[i]);
            return arr;
        }

        /// <summary>A page object of the named values.</summary>
        public static CfrV8Value Obj(params (string, CfrV8Value)[] items)
        {
            var obj = CfrV8Value.CreateObject(null);
            Array.ForEach(items, i => obj.SetValue(i.Item1, i.Item2, 0));
            return obj;
        }

        /// <summary>Waits while the UI thread works until the condition (checked on it) holds; false after the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Answers the next modal dialog with the button (call on the UI thread): retypes its name box and presses the
        /// button. An OK/Cancel prompt over it (overwrite?) is confirmed; another (e.g. "... does not exist") closes both
        /// and the next Run throws its text; the answer gives up after 10 s, so it never blocks.
        /// </summary>
        public static void Answer(string button, Func<string, string> type = null)
        {
            var (timer, end) = (new System.Windows.Forms.Timer { Interval = 50 }, DateTime.Now.AddSeconds(10));
            Form dialog = null;
            timer.Tick += (s, e) =>
            {
                var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                var press = top?.Controls.OfType<Button>().FirstOrDefault(b => b.Text == button);
                if (dialog == null && press != null)
                {
                    dialog = top;
                    var name = top.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    string path = type?.Invoke(name.Text);
                    top.BeginInvoke((Action)(() =>
                    {
                        if (path != null) name.Text = path;
                        press.PerformClick();
                    }));
                }
                else if (dialog == null ? DateTime.Now > end : !dialog.Visible || top == null) timer.Dispose();
                else if (top != dialog && top.Controls.OfType<Button>().Any(b => b.Text == "Cancel")) top.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                else if (top != dialog || DateTime.Now > end || unanswered != null)
                {
                    unanswered = unanswered ?? (top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(top) ?? "unanswered " + button);
                    top.Close();
                }
            };
            timer.Start();
        }

        private static object unanswered;
        private static bool blocked;
    }

    /// <summary>The shell: a folder first on PATH with `xdg-open` and scripts for started programs; each run logs "name arguments". As a fixture (of the Desktop collection, or of a class) it removes the folder when the last fixture ends.</summary>
    public sealed class Shell : IDisposable
    {
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName + "/";

        /// <summary>The body of a script that logs its runs.</summary>
        public static readonly string Logging = "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> " + Dir + "log\n";

        static Shell()
        {
            Environment.SetEnvironmentVariable("PATH", Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            Script("xdg-open");
        }

        /// <summary>Makes an executable file that runs the body (one that logs its runs if none); returns its path.</summary>
        public static string Script(string name, string body = null)
        {
            File.WriteAllText(Dir + name, body ?? Logging);
            Process.Start("chmod", "+x " + Dir + name).WaitForExit();
            return Dir + name;
        }

        /// <summary>Waits until the line was logged once more than it had been when it was last waited for.</summary>
        public static bool Ran(string line)
        {
            taken.TryGetValue(line, out int before);
            bool ran = Ui.WaitFor(() => File.Exists(Dir + "log") && File.ReadAllLines(Dir + "log").Count(l => l == line) > before);
            taken[line] = before + 1;
            return ran;
        }

        private static readonly Dictionary<string, int> taken = new Dictionary<string, int>();

        private static int fixtures;

        public Shell() => fixtures++;

        public void Dispose()
        {
            if (--fixtures == 0) Directory.Delete(Dir, true);
        }
    }

    /// <summary>Fixture databases of the old client.</summary>
    public static class Database
    {
        /// <summary>Runs the statements on the database file, @path standing for the path.</summary>
        public static void Execute(string file, string sql, string path)
        {
            using (var connection = new SqliteConnection("Data Source=" + file))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@path", path);
                command.ExecuteNonQuery();
            }
        }
    }
}
