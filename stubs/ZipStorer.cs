// Stand-in for the ZipStorer zip library, which NuGet does not serve here: only the members that
// ZipSupport calls, handing the work to System.IO.Compression's ZipArchive.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        private ZipArchive _archive;

        public class ZipFileEntry
        {
            public string FilenameInZip;
            internal ZipArchiveEntry Entry;
        }

        public static ZipStorer Open(string path, FileAccess access)
        {
            ZipStorer zip = new ZipStorer();
            ZipArchiveMode mode = FileAccess.Read == access ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            zip._archive = new ZipArchive(new FileStream(path, FileMode.Open, access), mode);
            return zip;
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in _archive.Entries)
            {
                entries.Add(new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry });
            }
            return entries;
        }

        /// <summary>
        /// Makes the target's folder and overwrites the target; false when either fails.
        /// </summary>
        public bool ExtractFile(ZipFileEntry entry, string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.Entry.ExtractToFile(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            _archive.Dispose();
        }
    }
}
