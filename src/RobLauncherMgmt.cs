/*
 * Runs the launcher as a queue of work steps driven by the current form's timer. Install loads
 * settings, arguments and the version check, then queues the start-up steps. Each timer tick
 * either goes to the running step or, after a short idle gap, takes the next step from the queue.
 * When the queue is empty, the timer stops, the buttons are released, and any reserved game launch
 * is retried. A FileSystemWatcher over the launcher directory sends its events to a
 * WatcherProcess, whose state decides whether the game starts at once or needs a file check first.
 * Starting the patcher or the game clears the queue and exits the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RenroZo
{
    /// <summary>
    /// Single shared instance reached through Instance. Forms, the step queue and the watcher all
    /// live here, so every step and form works through this one object.
    /// </summary>
    public sealed class RobLauncherMgmt
    {
        /// <summary>
        /// Idle-tick threshold, compared with a strict greater-than. The next step is therefore
        /// taken on the second empty tick after a step clears itself, not the first.
        /// </summary>
        private const int NextToDoTickCount = 1;

        private static RobLauncherMgmt _instance;
        /// <summary>
        /// Form whose timer drives the queue. It is null until SetStartForm or SetMainForm runs.
        /// NextToDo, ClearLuancher, StartGame and IntegrityCheck call it without a null check, so a
        /// form must be set before any of them run.
        /// </summary>
        private IMainForm _curForm = null;
        /// <summary>
        /// Step now running. It stays set until ClearCurrentToDo nulls it, and only while it is
        /// null does OnTimeTick count idle ticks toward dequeuing the next step.
        /// </summary>
        private RobToDo _curToDo = null;
        private long _tickCount = 0;
        /// <summary>
        /// Consecutive ticks with no current step. It is reset whenever a step is running and
        /// whenever a step is dequeued.
        /// </summary>
        private long _betweenDelayTick = 0;
        private RobLauncher_MainForm _mainForm = null;
        private RobLauncher_StartForm _startForm = null;
        private FileSystemWatcher _watcher = null;
        /// <summary>
        /// Set when StartGame could not launch because the watcher was not OK. When the queue later
        /// runs empty, NextToDo calls StartGame again.
        /// </summary>
        private bool _reservationLaunchedGame = false;

        private ApplicationContext _appContext = new ApplicationContext();
        private RobProcessArgument _argument = new RobProcessArgument();
        private RobVersionCheck _versionCheck = new RobVersionCheck();
        private Queue<RobToDo> _queueToDo = new Queue<RobToDo>();
        private WatcherProcess _watcherProcess = new WatcherProcess();

        private RobLauncherMgmt()
        {
        }

        /// <summary>
        /// Lazy creation without locking, so the first access is expected to come from a single
        /// thread such as the UI thread.
        /// </summary>
        public static RobLauncherMgmt Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RobLauncherMgmt();
                }

                return _instance;
            }
        }

        public IMainForm MainForm
        {
            get { return _curForm; }
        }

        public ApplicationContext AppContext
        {
            get { return _appContext; }
        }

        public RobProcessArgument Argument
        {
            get { return _argument; }
        }

        public RobToDo CurToDo
        {
            get { return _curToDo; }
        }

        public RobVersionCheck VersionChecker
        {
            get { return _versionCheck; }
        }

        /// <summary>
        /// Stops at the first stage that fails and returns false without queuing anything. The
        /// string bundle must load first because the later stages may need its settings. On success
        /// it queues six steps in the order they will run; none of them starts until the form's
        /// timer ticks.
        /// </summary>
        public bool Install(string[] args)
        {
            if (!RobLauncherStringBundle.Instance.LoadDefaultData())
            {
                return false;
            }

            if (!_argument.SetArgument(args))
            {
                return false;
            }

            if (!_versionCheck.Check())
            {
                return false;
            }

            AddToDo(new RobToDo_Download_Resource());
            AddToDo(new RobToDo_StartPatcher());
            AddToDo(new RobToDo_Changed_MainForm());
            AddToDo(new RobToDo_Download_Banner());
            AddToDo(new RobToDo_Download_Game_ByChecked());
            AddToDo(new RobToDo_FileValidCheck());
            return true;
        }

        /// <summary>
        /// Only the first call does anything. It makes the start form the ApplicationContext main
        /// form and the current form, then starts that form's timer so queued steps begin.
        /// </summary>
        public void SetStartForm()
        {
            if (_startForm == null)
            {
                _startForm = new RobLauncher_StartForm();
                _appContext.MainForm = _startForm;
                _curForm = _startForm;

                if (false == MainForm.IsTimer())
                {
                    MainForm.OnStartTimer();
                }
            }
        }

        /// <summary>
        /// Only the first call does anything. The new form is shown and given to the
        /// ApplicationContext before the start form is cleared, so the context follows the new form
        /// rather than the one going away.
        /// </summary>
        public void SetMainForm()
        {
            if (_mainForm == null)
            {
                _mainForm = new RobLauncher_MainForm();
                _mainForm.Show();
                _appContext.MainForm = _mainForm;

                if (_startForm != null)
                {
                    _startForm.ChangedFormClear();
                    _startForm = null;
                }
            
                _curForm = _mainForm;
                // OnBindButtonList gets true whenever work is queued (here, in StartGame and in
                // IntegrityCheck) and false once the queue drains in NextToDo.
                MainForm.OnBindButtonList(true);

                if (false == MainForm.IsTimer())
                {
                    MainForm.OnStartTimer();
                }
            }
        }

        public void CreateForm()
        {
            SetStartForm();
        }

        /// <summary>
        /// External text lines are loaded before the resources are built, so both are in place once
        /// this returns.
        /// </summary>
        public void ResourceDownloadComplete()
        {
            RobLauncherStringBundle.Instance.AddExternalTextLine();
            RobLauncherResourceMgmt.Instance.BuildResource();
        }

        /// <summary>
        /// Uses the looked-up text as the message body with an empty caption.
        /// </summary>
        public void CloseApplication_ByError(StringIds id)
        {
            CloseApplication_ByError(RobLauncherStringBundle.GetString(id));
        }

        /// <summary>
        /// Uses the looked-up text as the caption and msg as the body. The timer is stopped first
        /// so that queued steps do not keep advancing behind the modal message box.
        /// </summary>
        public void CloseApplication_ByError(StringIds id, string msg)
        {
            if (null != MainForm && true == MainForm.IsTimer())
            {
                MainForm.OnStopTimer();
            }
            

            if (MessageBox.Show(msg, RobLauncherStringBundle.GetString(id), MessageBoxButtons.OK) == DialogResult.OK)
            {
                Application.Exit();
            }
        }

        public void CloseApplication_ByError(string msg)
        {
            if (null != MainForm && true == MainForm.IsTimer())
            {
                MainForm.OnStopTimer();                
            }

            if (MessageBox.Show(msg, string.Empty, MessageBoxButtons.OK) == DialogResult.OK)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Each queued step gets the shared version checker when it starts. With the queue empty,
        /// the work is finished: tick counters reset, buttons are released, progress shows 0 of 1
        /// with no text, and the status becomes done.
        /// </summary>
        public void NextToDo()
        {
            if (0 < _queueToDo.Count)
            {
                _curToDo = _queueToDo.Dequeue();
                _curToDo.Excute(_versionCheck);
            }
            else
            {
                if (true == MainForm.IsTimer())
                {
                    MainForm.OnStopTimer();
                }

                _tickCount = 0;
                _betweenDelayTick = 0;
                MainForm.OnBindButtonList(false);
                MainForm.OnProgressData(0, 1, string.Empty);
                MainForm.OnStatusCode(RobToDo.RunStatus.Status_Done);

                // A launch reserved by StartGame runs here. StartGame checks the watcher again, so
                // it can queue another file check and reserve once more.
                if (_reservationLaunchedGame)
                {
                    StartGame();
                }
            }
        }

        /// <summary>
        /// Releases and forgets the running step. Steps are expected to call this when they finish;
        /// until then OnTimeTick keeps forwarding ticks to them and the queue never advances.
        /// </summary>
        public void ClearCurrentToDo()
        {
            if (null != _curToDo)
            {
                _curToDo.Release();
                _curToDo = null;
            }
        }

        /// <summary>
        /// Worked trace: a step clears itself during tick t. At tick t+1 the idle count becomes 1,
        /// which is not above 1. At tick t+2 it becomes 2, so it resets and NextToDo runs. There is
        /// one empty tick between steps.
        /// </summary>
        public void OnTimeTick()
        {
            _tickCount++;

            if (null != _curToDo)
            {
                _betweenDelayTick = 0;
                _curToDo.OnTimeTick();
            }
            else
            {
                _betweenDelayTick++;
                if (NextToDoTickCount < _betweenDelayTick)
                {
                    _betweenDelayTick = 0;
                    NextToDo();
                }
            }
        }

        /// <summary>
        /// Stops the queue, starts the patcher from the launcher directory, and exits whether or
        /// not the start succeeded. In single-process mode the patcher gets no arguments.
        /// </summary>
        public void StartPatcher()
        {
            ClearLuancher();

            string patcherPath = Path.Combine(RobLauncherStringBundle.localDirectory, RobLauncherStringBundle.PatcherProcessName);

            if (RobLauncherStringBundle.SingleProcess)
            {
                Process.Start(patcherPath);
            }
            else
            {
                Process.Start(patcherPath, _argument.ArgumentPatcher);
            }

            Application.Exit();
        }

        /// <summary>
        /// If the watcher reports no unresolved file changes, the game is launched. Otherwise the
        /// watcher records are reset, a file validity check is queued on the now-empty queue, and
        /// the launch is reserved. NextToDo then calls back here when that check has run.
        /// </summary>
        public void StartGame()
        {
            ClearLuancher();

            if (true == IsWatcherOK())
            {
                LaunchedGame();
            }
            else
            {
                _watcherProcess.Clear();
                MainForm.OnBindButtonList(true);
                _reservationLaunchedGame = true;
                AddToDo(new RobToDo_FileValidCheck());

                if (false == MainForm.IsTimer())
                {
                    MainForm.OnStartTimer();
                }
            }
        }

        public void OpenDebugForm()
        {
            RobLauncher_DebugForm debugForm = new RobLauncher_DebugForm();
            debugForm.Show();
        }

        /// <summary>
        /// Adds to whatever is already queued rather than clearing it. The integrity check runs
        /// before the game download.
        /// </summary>
        public void IntegrityCheck()
        {
            MainForm.OnBindButtonList(true);
            AddToDo(new RobToDo_IntegrityCheck());
            AddToDo(new RobToDo_Download_Game());

            if (false == MainForm.IsTimer())
            {
                MainForm.OnStartTimer();
            }
        }

        /// <summary>
        /// The watcher is built once, over the launcher directory and all its subfolders. Later
        /// calls only switch event raising on or off.
        /// </summary>
        public void LinkedWatcher(bool is_active)
        {
            if (null == _watcher)
            {
                _watcher = new FileSystemWatcher();
                _watcher.Path = RobLauncherStringBundle.localDirectory;
                _watcher.NotifyFilter = NotifyFilters.FileName
                                                | NotifyFilters.DirectoryName
                                                | NotifyFilters.Size
                                                | NotifyFilters.LastWrite
                                                | NotifyFilters.CreationTime;

                _watcher.Filter = "*.*";
                _watcher.IncludeSubdirectories = true;

                _watcher.Created += new FileSystemEventHandler(WatcherChanged);
                _watcher.Changed += new FileSystemEventHandler(WatcherChanged);
                _watcher.Deleted += new FileSystemEventHandler(WatcherChanged);
                _watcher.Renamed += new RenamedEventHandler(WatcherRenamed);
            }

            // FileSystemWatcher raises its events on thread-pool threads when no
            // SynchronizingObject is set. The handlers below therefore reach _watcherProcess off
            // the UI thread.
            _watcher.EnableRaisingEvents = is_active;
        }

        public bool IsWatcherOK()
        {
            return _watcherProcess.IsOk();
        }

        public void RemoveWatcherCount(string name)
        {
            _watcherProcess.RemoveDelete(name);
        }

        public void RemoveAddWatcherCount(string name)
        {
            _watcherProcess.RemoveAdd(name);
        }

        #region Private.
        /// <summary>
        /// Returns whether a watcher existed. Unsubscribing with new delegate instances works
        /// because delegates compare equal by target and method.
        /// </summary>
        private bool ClearWatcher()
        {
            if (null != _watcher)
            {
                _watcher.EnableRaisingEvents = false;

                _watcher.Created -= new FileSystemEventHandler(WatcherChanged);
                _watcher.Changed -= new FileSystemEventHandler(WatcherChanged);
                _watcher.Deleted -= new FileSystemEventHandler(WatcherChanged);
                _watcher.Renamed -= new RenamedEventHandler(WatcherRenamed);

                _watcher = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// If no watcher existed, the application exits without starting the game. The process
        /// start result is checked, and the launcher exits only when a Process object comes back.
        /// </summary>
        private void LaunchedGame()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(RobLauncherStringBundle.localDirectory, RobLauncherStringBundle.GameProcessName));
            if (false == ClearWatcher())
            {
                Application.Exit();
                return;
            }

            if (RobLauncherStringBundle.SingleProcess)
            {
                if (null != Process.Start(directoryInfo.FullName))
                {
                    Application.Exit();
                }
            }
            else
            {
                // In multi-process mode the game gets the game token, a space, then the launcher's
                // own argument string.
                if (null != Process.Start(directoryInfo.FullName, string.Format("{0} {1}", RobLauncherStringBundle.GameToken, _argument.Argument)))
                {
                    Application.Exit();
                }
            }
        }

        public void WatcherSkipFolderName(string path)
        {
            _watcherProcess.AddSkipsFolderName(path);
        }
        #endregion

        #region Event
        private void WatcherChanged(object source, FileSystemEventArgs events)
        {
            _watcherProcess.AddChanged(events);
        }

        private void WatcherRenamed(object source, RenamedEventArgs events)
        {
            _watcherProcess.AddRenamed(events);
        }
        #endregion

        #region Event with MainForm
        /// <summary>
        /// Stops the timer and empties the queue. The running step, if any, is left as it is.
        /// </summary>
        private void ClearLuancher()
        {
            if (true == MainForm.IsTimer())
            {
                MainForm.OnStopTimer();
            }
            
            _tickCount = 0;
            _betweenDelayTick = 0;
            _queueToDo.Clear();
        }

        /// <summary>
        /// First in, first out: steps run in the order they are added.
        /// </summary>
        private void AddToDo(RobToDo robToDo)
        {
            _queueToDo.Enqueue(robToDo);
        }
        #endregion
    }
}
