/*
 * Gathers file-system change and rename events by the hash of the full path, skips paths
 * registered as skip folders, and keeps a set of paths to discount. IsOk removes the discounted
 * paths from the gathered set and reports whether nothing unexpected remains. Skip paths must be
 * registered before events arrive, and discounted paths must be added before IsOk is called.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace RenroZo
{
    public class WatcherProcess
    {
        /// <summary>
        /// Changed or renamed paths seen since the last Clear, keyed by the path's hash.
        /// </summary>
        private Dictionary<int , string> _dictNews          = new Dictionary<int , string>();
        /// <summary>
        /// Paths whose events should not count; each IsOk call empties this set.
        /// </summary>
        private Dictionary<int , string> _dictDeleteTargets = new Dictionary<int , string>();
        private Dictionary<int , string> _skipFolders       = new Dictionary<int , string>();

        
        public WatcherProcess()
        {
            
        }

        /// <summary>
        /// Example: events for a and b, then RemoveAdd(a), make IsOk return false because b
        /// remains. After RemoveAdd(b), the next IsOk returns true.
        /// </summary>
        public bool IsOk()
        {
            foreach( var data in _dictDeleteTargets )
            {
                if( true == _dictNews.ContainsKey(data.Key) )
                {
                    _dictNews.Remove( data.Key );
                }
            }
            _dictDeleteTargets.Clear();
            if( 0 >= _dictNews.Count )
            {
                return true;
            }
            return false;
        }

        public void Clear()
        {
            _dictNews.Clear();
            _dictDeleteTargets.Clear();
            _skipFolders.Clear();
        }

        /// <summary>
        /// RemoveDelete and RemoveAdd both feed the same set, so they behave the same.
        /// </summary>
        public void RemoveDelete( string fName )
        {
            int key = fName.GetHashCode();
            if ( false == _dictDeleteTargets.ContainsKey( key ) )
                _dictDeleteTargets.Add( key , fName );
            
        }
        public void RemoveAdd( string fName )
        {
            int key = fName.GetHashCode();
            if( false == _dictDeleteTargets.ContainsKey( key ) )
                _dictDeleteTargets.Add( key , fName );
        }


        public void AddSkipsFolderName( string path )
        {
            int key = path.GetHashCode();
            if ( false == _skipFolders.ContainsKey( key ) )
                _skipFolders.Add( key , path);
        }

        public void AddChanged( FileSystemEventArgs events )
        {
            int key = events.FullPath.GetHashCode();
            // Only an event whose full path equals a registered path is skipped; paths inside that
            // folder are still recorded.
            if( true == _skipFolders.ContainsKey( key ) )
            {
                return;
            }

            if( false == _dictNews.ContainsKey( key ) )
            {
                _dictNews.Add( key , events.FullPath );
            }
        }

        /// <summary>
        /// Only the new path is recorded; the old path in the rename event is not used.
        /// </summary>
        public void AddRenamed( RenamedEventArgs events )
        {
            int key = events.FullPath.GetHashCode();
            if( true == _skipFolders.ContainsKey( key ) )
            {
                return;
            }

            if ( false == _dictNews.ContainsKey( key ) )
            {
                _dictNews.Add( key , events.FullPath);
            }
        }
    }
}
