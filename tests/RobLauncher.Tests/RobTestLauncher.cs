/*
 * Builds, per test, a throwaway launcher install: a temp root holding install and server folders
 * and a record file, a settings file pointing at a local HTTP server on a free port, and a copy of
 * the launcher assembly. A WinForms timer answers each message box and logs it into Boxes, so code
 * that blocks on a box keeps running. Restart puts the three launcher classes' statics back to
 * their first values and reroots them at the install folder. Tests then drive Start or
 * StartInstalled, pumping messages with Pump until a condition holds, and Dispose closes forms,
 * the server and the folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RenroZo.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenroZo.Tests
{
    /// <summary>
    /// A fresh install folder in a temporary folder, beside a stand-in patch server, with the
    /// launcher's singletons and cached settings reset. Every message box is answered OK and its
    /// caption and text are kept in Boxes.
    /// </summary>
    public sealed class RobTestLauncher : IDisposable
    {
        public const string Token = "TOKEN42";
        /// <summary>
        /// Non-public statics, the only kind snapshotted and reset here.
        /// </summary>
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic;
        /// <summary>
        /// Taken once when this type is first used, before any test changes them. Readonly fields
        /// and constants are left out because they cannot be set back.
        /// </summary>
        private static readonly Dictionary<FieldInfo, object> _initialStatics = new[] { typeof(RobLauncherStringBundle), typeof(RobLauncherMgmt), typeof(RobLauncherResourceMgmt) }
            .SelectMany(type => type.GetFields(Statics)).Where(field => false == field.IsInitOnly && false == field.IsLiteral).ToDictionary(field => field, field => field.GetValue(null));

        public readonly string InstallFolder;
        public readonly string ServerFolder;
        public readonly string RecordPath;
        /// <summary>
        /// Entries are "caption|text" in the order the timer found the boxes.
        /// </summary>
        public readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// A GUID in "N" format keeps each fixture's root unique.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "rob_test_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A Forms timer ticks on this thread, including inside a modal box's own message loop,
        /// which is when it has to answer.
        /// </summary>
        private readonly System.Windows.Forms.Timer _boxTimer = new System.Windows.Forms.Timer();
        private HttpListener _listener;

        /// <summary>
        /// The settings name the server's url and banner, then the given lines.
        /// </summary>
        public RobTestLauncher(params string[] settingLines)
        {
            InstallFolder = Path.Combine(_root, "install");
            ServerFolder = Path.Combine(_root, "server");
            RecordPath = Path.Combine(_root, "record.txt");
            Directory.CreateDirectory(InstallFolder);
            Environment.SetEnvironmentVariable(RobStandIn.RecordVariable, RecordPath);
            // Work posted through this context returns to this thread and runs when Pump calls
            // DoEvents.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // en-US fixes which section of the external text file is chosen.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

            // Port 0 makes the system pick a free port. The listener is stopped again so the HTTP
            // server can take that port.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)portFinder.LocalEndpoint).Port);
            portFinder.Stop();
            // Url and banner come first, so extra lines that repeat a key override them.
            File.WriteAllLines(Path.Combine(InstallFolder, "rob_launcher_data.lst"), new[] { "url=" + url, "banner=" + url + "banner/" }.Concat(settingLines));
            // The version check compares this copy against the launcher list.
            File.Copy(typeof(RobLauncherMgmt).Assembly.Location, Path.Combine(InstallFolder, RobLauncherStringBundle.LauncherProcessName));

            _boxTimer.Interval = 50;
            _boxTimer.Tick += delegate
            {
                // OpenForms is copied first because answering a box closes it and changes the
                // collection.
                foreach (Form box in new ArrayList(Application.OpenForms).OfType<Form>().Where(form => form.GetType().Name == "MessageBoxForm"))
                {
                    Boxes.Add(box.Text + "|" + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    // Setting DialogResult on a modal form closes it.
                    box.DialogResult = DialogResult.OK;
                }
            };
            _boxTimer.Start();

            // Restart must come before LoadDefaultData so the settings are read from the install
            // folder.
            Restart();
            RobLauncherStringBundle.Instance.LoadDefaultData();
            RobPatchServer.Publish(ServerFolder, 1);
            _listener = RobPatchServer.Serve(ServerFolder);
        }

        /// <summary>
        /// Drops the launcher's state as a new process would, keeping both folders. The quit that
        /// Application.Exit left is taken, or the next message box would close at once.
        /// </summary>
        public void Restart()
        {
            CloseLauncher();
            Application.DoEvents();
            // Restores every snapshotted static, including singleton instances, so the next
            // Instance call builds anew.
            foreach (var pair in _initialStatics)
            {
                pair.Key.SetValue(null, pair.Value);
            }
            // Set after the restore, which would otherwise put the initial directory back.
            typeof(RobLauncherStringBundle).GetField("_localDirectory", Statics).SetValue(null, InstallFolder);
            RobLauncherStringBundle.BuildCultureInfo();
        }

        /// <summary>
        /// Install and CreateForm, as Program.Main joins them; false when Install refused.
        /// </summary>
        public bool Start(params string[] args)
        {
            if (false == RobLauncherMgmt.Instance.Install(args))
            {
                return false;
            }
            RobLauncherMgmt.Instance.CreateForm();
            return true;
        }

        /// <summary>
        /// A first start on the fresh folder, up to the patcher, then a second start that runs
        /// every step in the main window.
        /// </summary>
        public RobLauncher_MainForm StartInstalled(params string[] args)
        {
            // The first start only gets as far as launching the patcher, recorded as the first
            // Record line.
            Start(args);
            Pump(() => Record.Length > 0);
            Restart();
            Start(args);
            Pump(IsReady);
            return (RobLauncher_MainForm)RobLauncherMgmt.Instance.MainForm;
        }

        public string[] Record
        {
            // An empty array stands in until the first launch writes the file.
            get { return File.Exists(RecordPath) ? File.ReadAllLines(RecordPath) : new string[0]; }
        }

        /// <summary>
        /// The main window is up and its queue has run out.
        /// </summary>
        public static bool IsReady()
        {
            IMainForm form = RobLauncherMgmt.Instance.MainForm;
            // All three must hold: the main form type, its queue timer stopped, and the button
            // enabled.
            return form is RobLauncher_MainForm && false == form.IsTimer() && Button((Form)form, "GAME START").Enabled;
        }

        public static Button Button(Form form, string text)
        {
            // First throws when no button has that text.
            return form.Controls.OfType<Button>().First(button => button.Text == text);
        }

        public static void Pump(Func<bool> until)
        {
            // After 60 seconds a failed assertion ends the test rather than letting it hang.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (false == until())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            CloseLauncher();
            _boxTimer.Stop();
            _listener.Close();
            Environment.SetEnvironmentVariable(RobStandIn.RecordVariable, null);
            try
            {
                // An IOException, such as from a file still in use, leaves the folder behind
                // instead of failing the test.
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        private static void CloseLauncher()
        {
            // Read straight from the field; when no instance exists there is nothing to close.
            RobLauncherMgmt launcher = (RobLauncherMgmt)typeof(RobLauncherMgmt).GetField("_instance", Statics).GetValue(null);
            if (null == launcher)
            {
                return;
            }
            if (null != launcher.MainForm)
            {
                // The queue timer is stopped before closing so no further step starts.
                launcher.MainForm.OnStopTimer();
            }
            FileSystemWatcher watcher = (FileSystemWatcher)typeof(RobLauncherMgmt).GetField("_watcher", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(launcher);
            if (null != watcher)
            {
                // The watcher is disabled so later deletes in the folder raise no events.
                watcher.EnableRaisingEvents = false;
            }
            // Message boxes are left for the timer to answer.
            foreach (Form form in new ArrayList(Application.OpenForms).OfType<Form>().Where(form => form.GetType().Name != "MessageBoxForm"))
            {
                form.Close();
            }
        }
    }
}
