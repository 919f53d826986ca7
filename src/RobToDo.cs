/*
 * Implements the launcher's update tasks as small state machines that share a pattern. Excute
 * prepares data from a RobVersionCheck, repeated OnTimeTick calls advance a Step value with most
 * steps doing one unit of work per tick, and Finish hands control back through ClearCurrentToDo.
 * Download tasks fetch one file at a time with an async WebClient whose completion handler queues
 * the saved path; later ticks extract the queued archives with ZipSupport. RobToDo_FileValidCheck
 * decides by path and SHA-256 checksum which local files to delete and which to fetch, then reuses
 * the game download steps. RobToDo_IntegrityCheck instead fills the game CompareVersion's update
 * queue from checksums.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace RenroZo
{
    #region [ RobToDo ]

    public abstract class RobToDo
    {
        /// <summary>
        /// Status codes passed to the main form's OnStatusCode to label the current phase.
        /// </summary>
        public enum RunStatus
        {
            Status_Check,               // 검사하는 중입니다.
            Status_Download,            // 최신버전 다운로드 중
            Status_Setup,               // 설치중입니다.
            Status_Done,                // 완료
            Status_CheckValidFile,      // 파일 검사 중 입니다.
        }

        /// <summary>
        /// Phases of the per-tick state machines. Download is the first member, so a new task's
        /// _curStep starts at Download without being set.
        /// </summary>
        protected enum Step
        {
            Download,
            UnZip,
            Finish,
            CheckSumCheck,
            DeleteFiles,
        }

        public RobToDo() { }

        public abstract void Excute(RobVersionCheck checker);

        public virtual void Release() { }
        public virtual void OnTimeTick() { }
        /// <summary>
        /// Clears the manager's current task. Subclasses may add conditions before calling it, as
        /// RobToDo_FileValidCheck does.
        /// </summary>
        protected virtual void Finish() { RobLauncherMgmt.Instance.ClearCurrentToDo(); }
    }

    #endregion

    #region [ Download Game ]

    /// <summary>
    /// Downloads every name in the game update queue into the local directory, then extracts each
    /// downloaded file except the update list itself.
    /// </summary>
    public class RobToDo_Download_Game : RobToDo
    {
        private string _cutPath = string.Empty;
        private string _webPath = string.Empty;
        private string _locPath = string.Empty;

        /// <summary>
        /// One client serves all downloads. IsBusy is checked before each start, so only one
        /// transfer runs at a time.
        /// </summary>
        protected WebClient _web = new WebClient();
        protected Step _curStep;
        /// <summary>
        /// Protected so RobToDo_FileValidCheck can fill the queue itself and reuse the Download,
        /// UnZip and Finish steps.
        /// </summary>
        protected Queue<string> _downloadList;

        private int _maxDownCount;
        /// <summary>
        /// Paths of finished downloads in completion order; WcDownloadFileCompleted fills it and
        /// the UnZip step drains it.
        /// </summary>
        private Queue<string> _releaseZipList = new Queue<string>();
        private int _maxUnZipCount;

        public RobToDo_Download_Game() : base() { }

        /// <summary>
        /// Call only after the task stops ticking, because the Download step reads _web, which is
        /// null afterward.
        /// </summary>
        public override void Release()
        {
            base.Release();

            _web.Dispose();
            _web = null;
        }

        /// <summary>
        /// Copies the game CompareVersion's ListToBeUpdated into a new queue, so dequeuing here
        /// leaves the original untouched. The checker argument is not used. A null ListToBeUpdated
        /// makes the Queue constructor throw.
        /// </summary>
        override public void Excute(RobVersionCheck checker)
        {
            _downloadList = new Queue<string>(RobLauncherMgmt.Instance.VersionChecker.CompareGame.ListToBeUpdated);
            ReadyDownload();
        }

        /// <summary>
        /// Download: while the client is idle, starts the next file and passes the local path as
        /// the user token, so the completion handler knows which file finished. The task moves to
        /// UnZip only when the queue is empty and the client is idle, which means the last transfer
        /// has ended before extraction starts.
        /// </summary>
        override public void OnTimeTick()
        {
            base.OnTimeTick();

            switch (_curStep)
            {
                case RobToDo.Step.Download:
                    if (false == _web.IsBusy)
                    {
                        if (0 < _downloadList.Count)
                        {
                            _cutPath = _downloadList.Dequeue();
                            _webPath = Path.Combine(RobLauncherStringBundle.WebAdressGameUpdatePath, _cutPath);
                            _locPath = Path.Combine(RobLauncherStringBundle.localDirectory, _cutPath);

                            try
                            {
                                string dir = Path.GetDirectoryName(_locPath);
                                if (false == Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                    RobLauncherMgmt.Instance.WatcherSkipFolderName(dir);
                                }

                                _web.DownloadFileAsync(new Uri(_webPath), _locPath, _locPath);
                            }
                            catch (Exception error)
                            {
                                RobLauncherStringBundle.AddError("Game download Fail Exception : " + error.Message);
                                RobLauncherMgmt.Instance.CloseApplication_ByError(error.Message);
                            }
                        }
                        else
                        {
                            // Reports 0 of _maxDownCount remaining, then switches the status label
                            // and step. _maxUnZipCount is captured now because the UnZip step
                            // shrinks the queue.
                            RobLauncherMgmt.Instance.MainForm.OnProgressData(0, _maxDownCount, string.Empty);

                            RobLauncherMgmt.Instance.MainForm.OnStatusCode(RobToDo.RunStatus.Status_Setup);

                            _curStep = RobToDo.Step.UnZip;
                            _maxUnZipCount = _releaseZipList.Count;
                        }
                    }
                    break;
                // Extracts one queued file per tick and reports how many remain. The update list
                // is recognised by file name only and is left as downloaded. An extraction failure
                // closes the application and returns before the step changes.
                case RobToDo.Step.UnZip:
                    if (0 < _releaseZipList.Count)
                    {
                        string filePath = _releaseZipList.Dequeue();
                        string fileName = Path.GetFileName(filePath);

                        RobLauncherMgmt.Instance.WatcherSkipFolderName(Path.GetDirectoryName(filePath));

                        // LastVersionUpdate는 Zip Data가 아님, 압축 풀지 않고 건너 뛸 것
                        if (false == RobLauncherStringBundle.GameUpdateLstName.Equals(fileName))
                        {
                            if (false == ZipSupport.UnZip(filePath))
                            {
                                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.InstallationError);
                                return;
                            }
                            RobLauncherMgmt.Instance.RemoveAddWatcherCount(RobLauncherStringBundle.Instance.RevertOriginalFileName(filePath));
                            RobLauncherMgmt.Instance.MainForm.OnProgressData(_releaseZipList.Count, _maxUnZipCount, fileName);
                        }
                    }
                    else
                    {
                        RobLauncherMgmt.Instance.MainForm.OnProgressData(0, _maxUnZipCount, "Uncompress File 100%");
                        _curStep = RobToDo.Step.Finish;
                    }
                    break;
                case RobToDo.Step.Finish:
                    Finish();
                    break;
            }
        }

        /// <summary>
        /// Records the total for progress and subscribes the completion handler; an empty queue
        /// finishes immediately. It does not touch _curStep: Excute relies on the default Download
        /// value, and RobToDo_FileValidCheck sets Download before calling.
        /// </summary>
        protected void ReadyDownload()
        {
            _maxDownCount = _downloadList.Count;
            if (0 >= _maxDownCount)
            {
                Finish();
                return;
            }

            _web.DownloadFileCompleted += new AsyncCompletedEventHandler(WcDownloadFileCompleted);
            RobLauncherMgmt.Instance.MainForm.OnStatusCode(RobToDo.RunStatus.Status_Download);
        }

        /// <summary>
        /// Runs when a transfer ends. An error or cancellation logs the token path and closes the
        /// application. Otherwise the path is queued for extraction and progress shows how many are
        /// still waiting, e.g. 3 of 10. _cutPath holds the name started last, which is the one that
        /// finished because only one transfer runs at a time.
        /// </summary>
        private void WcDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (null != e.Error || e.Cancelled)
            {
                RobLauncherStringBundle.AddError("Game download Fail : " + e.UserState);
                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.InstallationError);
                return;
            }

            _releaseZipList.Enqueue((string)e.UserState);
            RobLauncherMgmt.Instance.RemoveAddWatcherCount((string)e.UserState);
            RobLauncherMgmt.Instance.MainForm.OnProgressData(_downloadList.Count, _maxDownCount, _cutPath);
        }
    }
    #endregion

    #region [ Download Game By Checked ]
    
    /// <summary>
    /// Runs the game download only when the checker reports the Game order as needing work;
    /// otherwise it finishes at once.
    /// </summary>
    public class RobToDo_Download_Game_ByChecked : RobToDo_Download_Game
    {
        public RobToDo_Download_Game_ByChecked() : base() { }

        override public void Excute(RobVersionCheck checker)
        {
            if (false == checker.IsNeedToDo((int)CheckerOrder.Game))
            {
                Finish();
                return;
            }

            base.Excute(checker);
        }
    }
    #endregion

    #region [ Download Resorce ]

    /// <summary>
    /// Same download-then-extract flow for the launcher and patcher list. Progress counts two units
    /// per file, and the launcher file itself is never downloaded.
    /// </summary>
    public class RobToDo_Download_Resource : RobToDo
    {
        private string _cutPath = string.Empty;
        private string _webPath = string.Empty;
        private string _locPath = string.Empty;

        private WebClient _web = new WebClient();
        private RobToDo.Step _curStep;
        private Queue<string> _downloadList;
        private Queue<string> _releaseZipList = new Queue<string>();
        
        /// <summary>
        /// _total is twice the file count, and _progr counts down from it by one unit per dequeued
        /// download and one per extracted file. Example: 3 files give _total 6, and after three
        /// downloads and three extractions _progr is 0.
        /// </summary>
        private int _total;
        private int _progr;
        /// <summary>
        /// Hash code of the launcher file name; each queued name's hash is compared with it so that
        /// file is skipped.
        /// </summary>
        private int _ignoreNameCode;

        public RobToDo_Download_Resource() : base() { }

        public override void Release()
        {
            base.Release();

            _web.Dispose();
            _web = null;
        }

        /// <summary>
        /// When the checker says no resource work is needed, OnComplete reports completion and
        /// finishes. An empty list finishes through Finish alone, without ResourceDownloadComplete.
        /// </summary>
        override public void Excute(RobVersionCheck checker)
        {
            if (false == checker.IsNeedToDo((int)CheckerOrder.Resource))
            {
                OnComplete();
                return;
            }

            _downloadList = new Queue<string>(RobLauncherMgmt.Instance.VersionChecker.CompareLauncherAndPatcher.ListToBeUpdated);
            _total = _downloadList.Count * 2;   // 다운로드 후 압축까지 생각.
            _progr = _total;

            _ignoreNameCode = RobLauncherStringBundle.LauncherFileName.GetHashCode();

            if (0 >= _total)
            {
                Finish();
                return;
            }

            _web.DownloadFileCompleted += new AsyncCompletedEventHandler(WcDownloadFileCompleted);
            RobLauncherMgmt.Instance.MainForm.OnStatusCode(RobToDo.RunStatus.Status_Download);
        }

        public override void OnTimeTick()
        {
            base.OnTimeTick();

            switch (_curStep)
            {
                case RobToDo.Step.Download:
                    if (false == _web.IsBusy)
                    {
                        if (0 < _downloadList.Count)
                        {
                            _cutPath = _downloadList.Dequeue();
                            _webPath = Path.Combine(RobLauncherStringBundle.WebAdressLauncherUpdatePath, _cutPath);
                            _locPath = Path.Combine(RobLauncherStringBundle.localDirectory, _cutPath);

                            // Skipped names still count one progress unit through SetProgressData
                            // below, but they never reach the extraction queue.
                            if (_ignoreNameCode != _cutPath.GetHashCode())
                            {
                                try
                                {
                                    string dir = Path.GetDirectoryName(_locPath);
                                    if (false == Directory.Exists(dir)) { Directory.CreateDirectory(dir); }

                                    _web.DownloadFileAsync(new Uri(_webPath), _locPath, _locPath);
                                }
                                catch (Exception error)
                                {
                                    RobLauncherStringBundle.AddError("Game download Fail Exception : " + error.Message);
                                    RobLauncherMgmt.Instance.CloseApplication_ByError(error.Message);
                                }
                            }

                            SetProgressData();
                        }
                        else
                        {
                            RobLauncherMgmt.Instance.MainForm.OnStatusCode(RobToDo.RunStatus.Status_Setup);

                            _curStep = RobToDo.Step.UnZip;
                        }
                    }
                    break;
                // One file per tick. The launcher list file is not extracted but still counts a
                // progress unit.
                case RobToDo.Step.UnZip:
                    if (0 < _releaseZipList.Count)
                    {
                        string filePath = _releaseZipList.Dequeue();
                        string fileName = Path.GetFileName(filePath);

                        // LastVersionUpdate는 Zip Data가 아님
                        if (false == RobLauncherStringBundle.LauncherUpdateLstName.Equals(fileName))
                        {
                            if (false == ZipSupport.UnZip(filePath))
                            {
                                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.InstallationError);
                            }
                        }

                        SetProgressData();
                    }
                    else
                    {
                        _curStep = RobToDo.Step.Finish;
                    }
                    break;
                case RobToDo.Step.Finish:
                    OnComplete();
                    break;
            }
        }

        /// <summary>
        /// Tells the manager resources are done before clearing the current task.
        /// </summary>
        private void OnComplete()
        {
            RobLauncherMgmt.Instance.ResourceDownloadComplete();
            Finish();
        }

        /// <summary>
        /// Decrements before reporting, so with _total 6 the first report is 5 of 6.
        /// </summary>
        private void SetProgressData()
        {
            _progr = _progr - 1;
            RobLauncherMgmt.Instance.MainForm.OnProgressData(_progr, _total, string.Empty);
        }

        /// <summary>
        /// Queues the finished path for extraction. An error or cancellation logs the path and
        /// closes the application.
        /// </summary>
        private void WcDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (null != e.Error || e.Cancelled)
            {
                RobLauncherStringBundle.AddError("Resource download Fail : " + e.UserState);
                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.InstallationError);
                return;
            }

            _releaseZipList.Enqueue((string)e.UserState);
        }
    }

    #endregion

    #region [ Download Patcher ]

    /// <summary>
    /// Replaces the patcher: deletes the existing process file, downloads the patcher archive,
    /// extracts it and finishes, moving progress from 2 to 0 of 2.
    /// </summary>
    public class RobToDo_Download_Patcher : RobToDo
    {
        private string _cutPath = string.Empty;
        private string _webPath = string.Empty;
        private string _locPath = string.Empty;

        private WebClient _web = new WebClient();
        private RobToDo.Step _curStep;

        public RobToDo_Download_Patcher() : base() { }

        public override void Release()
        {
            base.Release();

            _web.Dispose();
            _web = null;
        }

        /// <summary>
        /// A delete failure is only logged, and the download still proceeds. The checker argument
        /// is not used. _cutPath is reused, first as the process name for deletion and then as the
        /// archive name for download.
        /// </summary>
        override public void Excute(RobVersionCheck checker)
        {
            _cutPath = RobLauncherStringBundle.PatcherProcessName;
            _locPath = Path.Combine(RobLauncherStringBundle.localDirectory, _cutPath);

            // patcher프로그램기가 실행되어 있으면 안된다.
            if (File.Exists(_locPath))
            {
                try { File.Delete(_locPath); }
                catch (Exception error)
                {
                    RobLauncherStringBundle.AddError("Patcher process delete Fail Exception : " + error.Message);
                }
            }

            _cutPath = RobLauncherStringBundle.PatcherFileName;
            _webPath = Path.Combine(RobLauncherStringBundle.WebAdressLauncherUpdatePath, _cutPath);
            _locPath = Path.Combine(RobLauncherStringBundle.localDirectory, _cutPath);
        
            _web.DownloadFileCompleted += new AsyncCompletedEventHandler(WcDownloadFileCompleted);

            RobLauncherMgmt.Instance.MainForm.OnProgressData(2, 2, "Update Patcher");
        }

        /// <summary>
        /// Download starts a transfer on each tick the client is idle, and only the completion
        /// handler moves the step on. UnZip extracts the archive in one tick; a failure closes the
        /// application.
        /// </summary>
        public override void OnTimeTick()
        {
            base.OnTimeTick();

            switch (_curStep)
            {
                case RobToDo.Step.Download:
                    if (false == _web.IsBusy)
                    {
                        try { _web.DownloadFileAsync(new Uri(_webPath), _locPath); }
                        catch (Exception error)
                        {
                            RobLauncherStringBundle.AddError("Patcher download Fail Exception : " + error.Message);
                            RobLauncherMgmt.Instance.CloseApplication_ByError(error.Message);
                        }
                    }
                    break;
                case RobToDo.Step.UnZip:
                    if (false == ZipSupport.UnZip(_locPath))
                    {
                        RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.InstallationError);
                        return;
                    }
                    _curStep = RobToDo.Step.Finish;
                    RobLauncherMgmt.Instance.MainForm.OnProgressData(0, 2, "Update Patcher Complete !");
                    break;
                case RobToDo.Step.Finish:
                    Finish();
                    break;
            }
        }

        /// <summary>
        /// On success, switches to UnZip so the next tick extracts, and shows 1 of 2. Failures log
        /// the local path and close the application.
        /// </summary>
        private void WcDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (null != e.Error || e.Cancelled)
            {
                RobLauncherStringBundle.AddError("Patcher download Fail : " + _locPath);
                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.InstallationError);
                return;
            }

            _curStep = RobToDo.Step.UnZip;
            RobLauncherMgmt.Instance.MainForm.OnProgressData(1, 2, "Update Patcher");
        }
    }

    #endregion

    #region [ Start Patcher ]

    /// <summary>
    /// Starts the patcher through the manager when the checker reports the Patcher order as needing
    /// work, and in that case does not call Finish here. Otherwise it finishes at once.
    /// </summary>
    public class RobToDo_StartPatcher : RobToDo
    {
        public RobToDo_StartPatcher() : base() { }

        override public void Excute(RobVersionCheck checker)
        {
            if (checker.IsNeedToDo((int)CheckerOrder.Patcher))
            {
                RobLauncherMgmt.Instance.StartPatcher();
                return;
            }

            Finish();
        }
    }

    #endregion

    #region [ File Valid Check ]

    /// <summary>
    /// Reconciles the local directory with both web lists. Local files listed in neither are
    /// deleted, and listed files that are missing or whose checksum differs are downloaded; the
    /// inherited Download, UnZip and Finish steps then fetch and extract them.
    /// </summary>
    public class RobToDo_FileValidCheck : RobToDo_Download_Game
    {
        /// <summary>
        /// Index of the next _needCheckSums entry to hash.
        /// </summary>
        private int _checkCount = 0;
        /// <summary>
        /// Local files keyed by the hash code of their full path. Entries are removed as listed
        /// files are confirmed, and whatever is left when checking ends is deleted.
        /// </summary>
        private Dictionary<int, string> _deleteTargets = new Dictionary<int, string>();
        
        /// <summary>
        /// Skip rules compare hash codes of bare names. _skipForlders stops the walk from entering
        /// a folder with that name at any depth, and _skipFiles keeps files with those names out of
        /// _deleteTargets.
        /// </summary>
        private List<int> _skipForlders = new List<int>();
        private List<int> _skipFiles = new List<int>();
        private List<string> _folders = new List<string>();
        private List<ValidFileSet> _valids = new List<ValidFileSet>();
        private List<ValidFileSet> _needCheckSums = new List<ValidFileSet>();

        public RobToDo_FileValidCheck() : base()
        {
            _skipForlders.Add("GameGuard".GetHashCode());
            _skipFiles.Add("rob_launcher_data.lst".GetHashCode());
            _skipFiles.Add("rob_update.lst".GetHashCode());
            _skipFiles.Add("rob_launcher_patcher.lst".GetHashCode());
            _skipFiles.Add("unins000.dat".GetHashCode());
            _skipFiles.Add("unins000.exe".GetHashCode());
            _skipFiles.Add("rob.ico".GetHashCode());
        }

        /// <summary>
        /// Post-order walk: children are handled first, so a folder whose subfolders were all
        /// removed can itself be removed. Only folders with no files are tried.
        /// DirectoryInfo.Delete without recursion fails on a folder that still has subfolders;
        /// IOException and UnauthorizedAccessException are swallowed and the folder stays. The
        /// starting folder is tried last.
        /// </summary>
        private void EmptyDeleteDirectorys(DirectoryInfo dir)
        {
            DirectoryInfo[] subdirs = dir.GetDirectories();
            foreach (DirectoryInfo d in subdirs)
            {
                EmptyDeleteDirectorys(d);    // Recursive call for each subdirectory.
            }

            FileInfo[] files = dir.GetFiles();
            if (null == files || 0 == files.Length)
            {
                try 
                {
                    string name = dir.FullName;
                    dir.Delete();
                    RobLauncherMgmt.Instance.RemoveWatcherCount(name);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Recursively records every non-skipped file under dir in _deleteTargets. Any exception,
        /// including a duplicate key on Add, closes the application and returns false. A false from
        /// a subfolder stops the whole walk.
        /// </summary>
        private bool SearchedLocalFileLists(DirectoryInfo dir)
        {
            try
            {
                _folders.Add(dir.FullName);
                FileInfo[] files = dir.GetFiles();

                for (int i = 0; i < files.Length; ++i)
                {
                    if (false == _skipFiles.Contains(files[i].Name.GetHashCode()))
                    {
                        _deleteTargets.Add(files[i].FullName.GetHashCode(), files[i].FullName);
                    }
                }

                DirectoryInfo[] subdirs = dir.GetDirectories();
                for (int i = 0; i < subdirs.Length; ++i)
                {
                    if (false == _skipForlders.Contains(subdirs[i].Name.GetHashCode()))
                    {
                        if (false == SearchedLocalFileLists(subdirs[i]))
                            return false;
                    }
                }

                return true;
            }
            catch (Exception error)
            {
                RobLauncherMgmt.Instance.CloseApplication_ByError(error.Message);
            }

            return false;
        }

        /// <summary>
        /// Completes only when the manager's IsWatcherOK check passes. Otherwise it asks to close
        /// the application, and the task is not cleared.
        /// </summary>
        override protected void Finish()
        {
            if (RobLauncherMgmt.Instance.IsWatcherOK())
            {
                base.Finish();
                return;
            }

            RobLauncherMgmt.Instance.CloseApplication_ByError("To launch the game, press 'GAME START' button on homepage again.");
        }

        /// <summary>
        /// Every local file starts as a delete target. Entries from both web lists are then matched
        /// by the hash of ValidFileSet.FullName, which must equal the local full path exactly
        /// because string hash codes are case-sensitive. Entries without a checksum requirement are
        /// settled here: a missing file is queued for download by OriginalName, and a present one
        /// is kept. Entries that need a checksum are left for OnTimeTick. base.Excute is not
        /// called, so the game ListToBeUpdated is not used.
        /// </summary>
        override public void Excute(RobVersionCheck checker)
        {
            // Launcher가 사용할 Watcher는 모두 만들어 놓아야 함.
            RobLauncherMgmt.Instance.LinkedWatcher(true);
             _deleteTargets.Clear();
            _valids.Clear();
            _checkCount = 0;
            _folders.Clear();

            /// Local의 모든 파일을 순회 하면서 List<filepath> 생성.
            DirectoryInfo di = new DirectoryInfo(RobLauncherStringBundle.localDirectory);
            // If the walk fails, the application has already been asked to close; Finish still
            // applies its watcher check.
            if (false == SearchedLocalFileLists(di))
            {
                Finish();
                return;
            }

            /// 업데이트 Valid 파일 리스트를 콤바인.
            _valids.AddRange(checker.CompareGame.WbFileList.ListValidFileSets);
            _valids.AddRange(checker.CompareLauncherAndPatcher.WbFileList.ListValidFileSets);
            _needCheckSums = _valids.FindAll(lv => lv.IsNeedCheckSum);

            /// CompareFile 비교 대상이 아닌 파일들을 리스트에서 제외
            RobLauncherMgmt.Instance.MainForm.OnStatusCode(RobToDo.RunStatus.Status_CheckValidFile);
            RobLauncherMgmt.Instance.MainForm.OnProgressData(0, _needCheckSums.Count, string.Empty);
            for (int i = 0; i < _valids.Count; ++i)
            {
                ValidFileSet vfs = _valids[i];
                if (false == vfs.IsNeedCheckSum)
                {
                    int nameCode = vfs.FullName.GetHashCode();
                    if (false == _deleteTargets.ContainsKey(nameCode))
                    {
                        // 없는 파일은 무조건 다운로드
                        if (null == _downloadList)
                        {
                            _downloadList = new Queue<string>();
                        }

                        _downloadList.Enqueue(vfs.OriginalName);
                    }
                    else
                    {
                        // 있으면 삭제 리스트에서 제거
                        _deleteTargets.Remove(nameCode);
                    }
                }
            }

            // Replaces the default Download step, so the first tick hashes files instead of
            // downloading.
            _curStep = RobToDo.Step.CheckSumCheck;
        }

        /// <summary>
        /// CheckSumCheck handles one checksum entry per tick and reports progress as entries
        /// remaining. When all are done, the order is delete, then download, then finish. A
        /// mismatched file stays in _deleteTargets under its path, so running downloads first would
        /// let the deletion pass remove the new copies. Download, UnZip and Finish fall through to
        /// the inherited tick.
        /// </summary>
        override public void OnTimeTick()
        {
            switch(_curStep)
            {
                case RobToDo.Step.CheckSumCheck:
                    {
                        if ( _checkCount < _needCheckSums.Count)
                        {
                            ValidFileSet vfs = _needCheckSums[_checkCount];
                            int nameCode = vfs.FullName.GetHashCode();
                            if (false == _deleteTargets.ContainsKey(nameCode))
                            {
                                if (null == _downloadList)
                                    _downloadList = new Queue<string>();

                                _downloadList.Enqueue(vfs.OriginalName);
                            }
                            else
                            {
                                string fullName = _deleteTargets[nameCode];
                                string checkSum = GetCheckSum(fullName);
                                // Checksums compare as exact strings, so the stored value must be
                                // upper-case hex without dashes, as GetCheckSum produces.
                                if (checkSum.Equals(vfs.CheckSum))
                                {
                                    _deleteTargets.Remove(nameCode);
                                }
                                else
                                {
                                    // A file whose checksum differs is deleted, then downloaded again.
                                    if (null == _downloadList)
                                        _downloadList = new Queue<string>();

                                    _downloadList.Enqueue(vfs.OriginalName);
                                }
                            }

                            _checkCount++;
                            RobLauncherMgmt.Instance.MainForm.OnProgressData(_needCheckSums.Count - _checkCount, _needCheckSums.Count, string.Empty);
                        }
                        else
                        {
                            if (0 < _deleteTargets.Count)
                            {
                                _curStep = RobToDo.Step.DeleteFiles;
                            }
                            else
                            {
                                if (null != _downloadList && 0 < _downloadList.Count)
                                {
                                    _curStep = RobToDo.Step.Download;
                                    ReadyDownload();
                                }
                                else
                                {
                                    _curStep = RobToDo.Step.Finish;
                                }
                            }
                        }
                    }
                    break;
                // Deletes every remaining target in one tick. A file that cannot be deleted
                // requests closing the application, and the loop moves on to the next path.
                case RobToDo.Step.DeleteFiles:
                    {
                        foreach(var pair in _deleteTargets)
                        {
                            try 
                            { 
                                File.Delete(pair.Value);
                                RobLauncherMgmt.Instance.RemoveWatcherCount(pair.Value);
                            }
                            catch (IOException)
                            {
                                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.QuitErrorDefault);
                                continue;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.QuitErrorDefault);
                                continue;
                            }
                        }

                        // 루트를 제외한 모든 디렉토리의 파일을 지우면, 즉 비어있는 폴더이면 폴더를 제거한다.
                        DirectoryInfo di = new DirectoryInfo(RobLauncherStringBundle.localDirectory);
                        EmptyDeleteDirectorys(di);

                        _deleteTargets.Clear();

                        if (null != _downloadList && 0 < _downloadList.Count)
                        {
                            _curStep = RobToDo.Step.Download;
                            ReadyDownload();
                        }
                        else
                        {
                            _curStep = RobToDo.Step.Finish;
                        }
                    }
                    break;
                default:
                        base.OnTimeTick();
                    break;
            }
        }

        /// <summary>
        /// SHA-256 of the file as upper-case hex. BitConverter.ToString gives pairs like "0A-1F",
        /// and removing the dashes leaves 64 characters for the 32-byte hash. A missing or locked
        /// file makes File.OpenRead throw, which is not caught here.
        /// </summary>
        private string GetCheckSum(string fullName)
        {
            string result;
            using (var filestream = File.OpenRead(fullName))
            {
                var sha = new SHA256Managed();
                result = BitConverter.ToString(sha.ComputeHash(filestream)).Replace("-", string.Empty);
            }
            return result;
        }
    }

    #endregion

    #region [ Integrity Check ]

    /// <summary>
    /// Re-verifies every file in the local game list against its stored checksum, one per tick. The
    /// stored name of each missing or changed file is added to the game CompareVersion's update
    /// queue.
    /// </summary>
    public class RobToDo_IntegrityCheck : RobToDo
    {
        private int _maxCount;
        private Queue<int> _checkFileHashList = new Queue<int>();

        public RobToDo_IntegrityCheck() : base() { }

        /// <summary>
        /// Re-reads the local list so checks use the file's current contents, queues every key,
        /// then resets the update queue. ClearToBeUpdatedList also creates that queue when it is
        /// absent, which the later AddToBeUpdatedList calls need.
        /// </summary>
        override public void Excute(RobVersionCheck checker)
        {
            CompareVersion game = RobLauncherMgmt.Instance.VersionChecker.CompareGame;
            if (null == game)
                return;

            game.ReCheckLocalFileList();

            // 검사 건수 로딩
            foreach(KeyValuePair<int, CheckSumData> pair in game.MyFileList.DictCheckSumData)
            {
                _checkFileHashList.Enqueue(pair.Key);
            }

            game.ClearToBeUpdatedList();
            _maxCount = _checkFileHashList.Count;

            // The status label is only set when there is something to check; with nothing queued,
            // the first tick finishes.
            if (0 < _maxCount)
            {
                RobLauncherMgmt.Instance.MainForm.OnStatusCode(RobToDo.RunStatus.Status_Check);
            }
        }

        /// <summary>
        /// Each key is looked up again with FindCheckSumData, and a key that no longer resolves is
        /// skipped without a progress report. A name that RevertOriginalFileName turns into null or
        /// empty is neither checked nor queued, but progress is still reported. Finish runs on the
        /// first tick after the queue empties.
        /// </summary>
        override public void OnTimeTick()
        {
            base.OnTimeTick();

            if (0 < _checkFileHashList.Count)
            {
                CompareVersion game = RobLauncherMgmt.Instance.VersionChecker.CompareGame;

                int nameHashCode = _checkFileHashList.Dequeue();
                CheckSumData checkData = game.MyFileList.FindCheckSumData(nameHashCode);
                if (null != checkData)
                {
                    string saveFileName = checkData.Name;
                    string originalName = RobLauncherStringBundle.Instance.RevertOriginalFileName(saveFileName);
                    if (false == string.IsNullOrEmpty(originalName))
                    {
                        string fileFullName = Path.Combine(RobLauncherStringBundle.localDirectory, originalName);
                        if (File.Exists(fileFullName))
                        {
                            string checkSum = GetCheckSum(fileFullName);
                            if (false == checkSum.Equals(checkData.CheckSum))
                            {
                                game.AddToBeUpdatedList(saveFileName);
                            }
                        }
                        else
                        {
                            game.AddToBeUpdatedList(saveFileName);
                        }
                    }

                    RobLauncherMgmt.Instance.MainForm.OnProgressData(_checkFileHashList.Count, _maxCount, originalName);
                }
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Same upper-case hex SHA-256 digest as RobToDo_FileValidCheck.GetCheckSum, so results
        /// compare with stored checksums the same way.
        /// </summary>
        private string GetCheckSum(string fullName)
        {
            string result;
            using (var filestream = File.OpenRead(fullName))
            {
                var sha = new SHA256Managed();
                result = BitConverter.ToString(sha.ComputeHash(filestream)).Replace("-", string.Empty);
            }
            return result;
        }
    }
    #endregion
}
