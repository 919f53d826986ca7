/*
 * Decides which update files must be fetched by comparing a checksum list read from a local file
 * with the same list downloaded from a web address. CompareLocalAndWeb drives the work: it parses
 * the local file into MyFileList, fetches and parses the web copy into WbFileList, then
 * ComparerFile fills ListToBeUpdated with stored names that differ or whose files are missing on
 * disk. Both lists key their CheckSumData entries by an int code, and the lookups here go through
 * those keys. The other public methods reuse the two parsed lists, so they depend on a prior
 * comparison or ReCheckLocalFileList.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace RenroZo
{
    #region [ CheckSumData ]
    
    /// <summary>
    /// Pairs a stored file name with its checksum text; both are set once by the constructor and
    /// only exposed for reading.
    /// </summary>
    public class CheckSumData
    {
        public string Name { get { return _name; } }
        public string CheckSum { get { return _checkSum; } }

        private string _name = string.Empty;
        private string _checkSum = string.Empty;

        public CheckSumData(string name, string checksum)
        {
            _name = name;
            _checkSum = checksum;
        }
    }
    #endregion
    
    #region [ CompareVersion ]

    public class CompareVersion
    {
        private FileListData _myFileListData = new FileListData();
        private FileListData _wbFileListData = new FileListData();
        public FileListData MyFileList { get { return _myFileListData; } }
        public FileListData WbFileList { get { return _wbFileListData; } }

        private string _directoryPath = string.Empty;
        private string _localUpdateListFilePath = string.Empty;
        private string _updateListFileName = string.Empty;
        private string _updateListFileWebAdress = string.Empty;
        /// <summary>
        /// Null until ComparerFile or ClearToBeUpdatedList assigns it. When the local list is
        /// empty, ComparerFile sets it to the web list's QueueDownloadFile instead of building one.
        /// When nothing needs updating, it keeps its previous contents.
        /// </summary>
        private Queue<string> _queueToBeUpdated;
        public Queue<string> ListToBeUpdated { get { return _queueToBeUpdated; } }
        
        private WebClient _web = new WebClient();

        /// <summary>
        /// Only stores paths; nothing is read or downloaded until CompareLocalAndWeb. The local
        /// list path is the directory joined with the list file name.
        /// </summary>
        public CompareVersion(string directoryPath, string updateListFileName, string updateListFileWebAdress)
        {
            _directoryPath = directoryPath;
            _updateListFileName = updateListFileName;
            _updateListFileWebAdress = updateListFileWebAdress;
            _localUpdateListFilePath = Path.Combine(_directoryPath, _updateListFileName);
        }

        /// <summary>
        /// Returns true only when the web list was fetched and ComparerFile found nothing to
        /// update. crashed is set true only when the web list could not be read, so a false return
        /// with crashed still false means the comparison found files to fetch.
        /// </summary>
        public bool CompareLocalAndWeb(out bool crashed)
        {
            crashed = false;

            /// Local File List검색
            CheckLocalFileList();

            /// Web File List 검색
            if (CheckWebFileList())
            {
                /// 필요한 file들을 _queueToBeUpdated에 추가.
                return ComparerFile();
            }

            crashed = true;
            return false;
        }

        /// <summary>
        /// Hashes the launcher file on disk with SHA-256 and compares the upper-case hex digest
        /// with the checksum stored in the local list. The disk name is the stored name minus its
        /// last four characters, so a 12-character name maps to its first 8; a name shorter than
        /// four characters makes Remove throw. Returns true when the local list has no launcher
        /// entry or the digest matches; a missing file makes File.OpenRead throw.
        /// </summary>
        public bool CompareLuancherCheckSum()
        {
            // Launcher Check Sum 체크 실패 하면 Patcher 로 작동
            int nameHashCode = RobLauncherStringBundle.LauncherFileName.GetHashCode();
            if (this._myFileListData.DictCheckSumData.ContainsKey(nameHashCode))
            {
                string filePureName = this._myFileListData.DictCheckSumData[nameHashCode].Name;
                string filePathFullName = filePureName.Remove(filePureName.Length - 4, 4);
                filePathFullName = Path.Combine(RobLauncherStringBundle.localDirectory, filePathFullName);

                using (var filestream = File.OpenRead(filePathFullName))
                {
                    var sha = new SHA256Managed();
                    var hash = BitConverter.ToString(sha.ComputeHash(filestream)).Replace("-", string.Empty);
                    if (false == hash.Equals(this._myFileListData.DictCheckSumData[nameHashCode].CheckSum))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True only when both lists are loaded, both hold the key, the two checksum strings match
        /// exactly and the file named by RevertOriginalFileName exists in the local directory; the
        /// first failed check returns false.
        /// </summary>
        public bool CompareSpecificFile(int hashCode)
        {
            if (this._myFileListData.IsEmpty ||
                this._wbFileListData.IsEmpty)
                return false;

            if (false == _myFileListData.DictCheckSumData.ContainsKey(hashCode))
                return false;

            if (false == _wbFileListData.DictCheckSumData.ContainsKey(hashCode))
                return false;

            string mySum = _myFileListData.DictCheckSumData[hashCode].CheckSum;
            string wbSum = _wbFileListData.DictCheckSumData[hashCode].CheckSum;

            if (false == mySum.Equals(wbSum))
                return false;

            string saveFileName = _wbFileListData.DictCheckSumData[hashCode].Name;
            string originalName = RobLauncherStringBundle.Instance.RevertOriginalFileName(saveFileName);
            return File.Exists(Path.Combine(RobLauncherStringBundle.localDirectory, originalName));
        }

        /// <summary>
        /// Clears before re-reading so entries dropped from the list file do not survive; if the
        /// file is missing, the local list stays empty.
        /// </summary>
        public void ReCheckLocalFileList()
        {
            _myFileListData.Clear();
            CheckLocalFileList();
        }

        /// <summary>
        /// AddToBeUpdatedList enqueues into the existing queue, so this call is what guarantees one
        /// exists before items are added.
        /// </summary>
        public void ClearToBeUpdatedList()
        {
            if (null != _queueToBeUpdated)
            {
                _queueToBeUpdated.Clear();
            }
            else
            {
                _queueToBeUpdated = new Queue<string>();
            }
        }

        public void AddToBeUpdatedList(string fileName)
        {
            _queueToBeUpdated.Enqueue(fileName);
        }

        /// <summary>
        /// Returns true when nothing needs fetching. With an empty local list, every web entry is
        /// treated as needed. Otherwise the result dictionary, keyed by the same int codes, merges
        /// the entries CollectListToBeUpdated reports with web entries missing on disk, so a key
        /// found by both is queued once.
        /// </summary>
        private bool ComparerFile()
        { 
            if( _myFileListData.IsEmpty )
            {
                _queueToBeUpdated = _wbFileListData.QueueDownloadFile;
                return false;
            }

            Dictionary<int, CheckSumData> result = new Dictionary<int, CheckSumData>();

            _wbFileListData.CollectListToBeUpdated(_myFileListData, result);

            /// _myFileListData 본파일들의 이름
            CollectNotExistsLocalFile(result);

            /// Queue에 담고, LUZ파일을 맨뒤에 추가
            if (0 < result.Count)
            {
                if (null == _queueToBeUpdated)
                {
                    _queueToBeUpdated = new Queue<string>();
                }
                else
                {
                    _queueToBeUpdated.Clear();
                }

                foreach (KeyValuePair<int, CheckSumData> pair in result)
                {
                    _queueToBeUpdated.Enqueue(pair.Value.Name);
                }

                // Queues the list file name after all other names, so a queue drained front to
                // back fetches it last.
                if( 0 < _queueToBeUpdated.Count )
                {
                    _queueToBeUpdated.Enqueue(_updateListFileName);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception while reading or parsing closes the application with the error message. A
        /// missing file is not an error and leaves the local list unchanged.
        /// </summary>
        private void CheckLocalFileList()
        {
            try
            {
                if (File.Exists(_localUpdateListFilePath))
                {
                    Queue<string> parsingHelper = new Queue<string>();
                    string[] items = File.ReadAllLines(_localUpdateListFilePath);
                    for (int i = 0; i < items.Length; ++i)
                    {
                        parsingHelper.Enqueue(items[i]);
                    }
                    
                    _myFileListData.ParseFileNameLineList(parsingHelper, _updateListFileName, false);
                }
            }
            catch (Exception error)
            {
                RobLauncherMgmt.Instance.CloseApplication_ByError(error.Message);
            }
        }

        /// <summary>
        /// Reads the web list line by line into a queue, hands it to the parser, and returns true
        /// after a successful parse. Only WebException is caught; it closes the application with
        /// the update-list error. Other exceptions propagate to the caller. The stream is closed in
        /// finally on both paths.
        /// </summary>
        private bool CheckWebFileList()
        {
            Stream receiveStream = null;
            try
            {
                receiveStream = _web.OpenRead(_updateListFileWebAdress);
                Queue<string> parsingHelper = new Queue<string>();

                StreamReader readStream = new StreamReader(receiveStream);
                string line = string.Empty;
                while ((line = readStream.ReadLine()) != null)
                {
                    parsingHelper.Enqueue(line);
                }

                _wbFileListData.ParseFileNameLineList(parsingHelper, _updateListFileName, true);

                return true;
            }
            catch (WebException error)
            {
                RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.UpdateListPatchFail, error.Message);
            }
            finally
            {
                if (null != receiveStream)
                {
                    receiveStream.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Adds each web entry whose original file name is absent from the local directory and
        /// skips keys already present, so Add never sees a duplicate. Example: if key 7 was already
        /// added by CollectListToBeUpdated and its file is also missing, it stays a single entry.
        /// </summary>
        private void CollectNotExistsLocalFile(Dictionary<int, CheckSumData> result)
        {
            Dictionary<int, CheckSumData> wbDatas = _wbFileListData.DictCheckSumData;
            if (null != wbDatas)
            {
                foreach (var pair in wbDatas)
                {
                    string originalName = RobLauncherStringBundle.Instance.RevertOriginalFileName(pair.Value.Name);

                    if (false == File.Exists(Path.Combine(RobLauncherStringBundle.localDirectory, originalName)) &&
                        false == result.ContainsKey(pair.Key))
                    {
                        result.Add(pair.Key, pair.Value);
                    }
                }
            }
        }
    }
    #endregion
}
