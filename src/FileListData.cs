/*
 * Holds one parsed update list: a version number, checksum entries keyed by the hash of each file
 * name, a queue of file names to download and, for web lists, ValidFileSet entries that point at
 * local files. ParseFileNameLineList fills this state from queued text lines.
 * CollectListToBeUpdated then compares it with another list and gathers the entries that are new
 * or changed. A version of zero marks the object as empty. Clear resets the version, the checksums
 * and the queue so the object can be reused.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace RenroZo
{
    public class FileListData
    {
        /// <summary>
        /// Keyed by fileName.GetHashCode(), so lookups such as FindCheckSumData must hash the same
        /// name string.
        /// </summary>
        private Dictionary<int , CheckSumData> _dictCheckSumData = new Dictionary<int , CheckSumData>();
        /// <summary>
        /// File names in parse order, with the update list's own file name added last.
        /// </summary>
        private Queue<string> _queueDownloadFile                 = new Queue<string>();
        private List<ValidFileSet> _listValidFileSets            = new List<ValidFileSet>();
        /// <summary>
        /// Zero until a list is parsed; IsEmpty relies on this, so a list whose first line parses
        /// to 0 also counts as empty.
        /// </summary>
        private long _version;

        #region Property
        public long Version
        {
            get { return _version; }
        }

        public Dictionary<int , CheckSumData> DictCheckSumData
        {
            get { return _dictCheckSumData; }
        }

        public Queue<string> QueueDownloadFile
        {
            get { return _queueDownloadFile; }
        }

        public List<ValidFileSet> ListValidFileSets
        {
            get { return _listValidFileSets; }
        }

        public bool IsEmpty
        {
            get { return _version == 0; }
        }
        #endregion

        public FileListData()
        {
            
        }

        /// <summary>
        /// Compares only version numbers, not checksums; fileData must not be null.
        /// </summary>
        public bool IsSameVersion( FileListData fileData )
        {
            return fileData.Version == this.Version;
        }

        public void Clear()
        {
            _version = 0;
            _dictCheckSumData.Clear();
            _queueDownloadFile.Clear();
        }

        /// <summary>
        /// Adds to result every entry of this list that is missing from fileData or whose checksum
        /// differs; entries found only in fileData are ignored. Example: this {a:1, b:2} and other
        /// {a:1, b:3} give result {b:2}. result.Add throws if result already holds one of the keys.
        /// </summary>
        public void CollectListToBeUpdated( FileListData fileData , Dictionary<int , CheckSumData> result )
        {
            Dictionary<int , CheckSumData> targetList = fileData.DictCheckSumData;
            if ( targetList == null )
                return;

            foreach ( var data in _dictCheckSumData )
            {
                if ( targetList.ContainsKey( data.Key ) == false )
                {
                    result.Add( data.Key , data.Value );
                    continue;
                }

                if ( targetList[ data.Key ].CheckSum.Equals( data.Value.CheckSum ) == false )
                {
                    result.Add( data.Key , data.Value );
                }
            }
        }

        /// <summary>
        /// Consumes the given queue. The first line is the version, and long.Parse throws if it is
        /// not a number. Each later line must split on tab into exactly a name and a checksum. A
        /// bad line or a duplicate name shows a message box and stops parsing, and everything read
        /// before it is kept.
        /// </summary>
        public void ParseFileNameLineList( Queue<string> fileNameLineList , string updateList_fileName , bool is_web = false )
        {
            if ( fileNameLineList == null || 0 >= fileNameLineList.Count )
                return;

            _version = long.Parse( fileNameLineList.Dequeue() );
            string delimiter = "\t";
            for ( ; ; )
            {
                if ( 0 >= fileNameLineList.Count )
                    break;

                string oneLine = fileNameLineList.Dequeue();
                string[] oneSplits = oneLine.Split( delimiter.ToCharArray() );
                if ( 2 != oneSplits.Length )
                {
                    MessageBox.Show( "Lst File Parser Error " + oneLine );
                    break;
                }

                string fileName = oneSplits[0];
                string checkSumHistory = oneSplits[1];
                int fileKey = fileName.GetHashCode();
                // Enqueued before the duplicate check, so a duplicated name still lands in the
                // download queue.
                _queueDownloadFile.Enqueue( fileName );
                if ( _dictCheckSumData.ContainsKey( fileKey ) )
                {
                    MessageBox.Show( "Overlap FileName " + fileName );
                    break;
                }
                
                _dictCheckSumData.Add( fileKey , new CheckSumData( fileName , checkSumHistory ) );

                if( is_web )
                {
                    // Web names carry four extra trailing characters that are stripped to get the
                    // local name, which is then joined to localDirectory. Names shorter than four
                    // characters make Remove throw.
                    string orgFileName = fileName.Remove(fileName.Length - 4, 4);
                    orgFileName = Path.Combine( RobLauncherStringBundle.localDirectory ,orgFileName );
                    _listValidFileSets.Add( new ValidFileSet( orgFileName , checkSumHistory, fileName ) );
                }
            }

            // Added even when parsing stopped early on an error.
            _queueDownloadFile.Enqueue( updateList_fileName );
        }

        /// <summary>
        /// Returns null for an unknown key and records an error instead of throwing.
        /// </summary>
        public CheckSumData FindCheckSumData( int key )
        {
            if ( _dictCheckSumData.ContainsKey( key ) )
            {
                return _dictCheckSumData[ key ];
            }
            
            RobLauncherStringBundle.AddError( string.Format( "FileListData:FindCheckSumData Not Find Key : {0}" , key ) );
            return null;
        }
    }
}
