/*
 * Extracts a zip archive into its own folder with ZipStorer and refuses any entry whose path would
 * land outside that folder. The archive is deleted only when every entry extracted.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenroZo
{
    public static class ZipSupport
    {
        /// <summary>
        /// Returns false when the file is missing, any entry is rejected or fails, or an exception
        /// occurs; in each case the archive stays on disk. Later entries are still attempted after
        /// a failure, so partial output can remain. A failure without an exception shows a message
        /// box, while an exception is only logged.
        /// </summary>
        public static bool UnZip(string zipFilePath)
        {
            if (File.Exists(zipFilePath))
            {
                ZipStorer zs = null;
                try 
                {
                    zs = ZipStorer.Open(zipFilePath, FileAccess.Read);
                    List<ZipStorer.ZipFileEntry> dir = zs.ReadCentralDir();

                    bool bRet = true;
                    foreach (ZipStorer.ZipFileEntry entry in dir)
                    {
                        string baseDir = Path.GetDirectoryName(zipFilePath);
                        string filePath = Path.Combine(
                            baseDir,
                            entry.FilenameInZip);

                        if (false == IsInsideFolder(baseDir, filePath))
                        {
                            bRet = false;
                            continue;
                        }

                        if (false == zs.ExtractFile(entry, filePath))
                        {
                            bRet = false;
                        }
                    }
                    zs.Close();
                    
                    if( bRet)
                    {
                        File.Delete(zipFilePath);
                        return true;
                    }

                    MessageBox.Show("UnZip Fail " + zipFilePath);
                }
                catch (Exception error) 
                {
                    if (null != zs)
                    {
                        zs.Close();
                    }
                    RobLauncherStringBundle.AddError("UnZip Fail Exception : " + error.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves both paths to full form and checks the prefix. The root gets a trailing
        /// separator so folder C:\a does not accept C:\ab\x. An entry named ..\x resolves above the
        /// folder and fails. An empty folder means the current directory, and the comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (false == root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
