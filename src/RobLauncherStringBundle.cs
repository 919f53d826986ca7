/*
 * Keeps the launcher's settings and text. Static values come from a local key=value settings file,
 * URLs are derived from them and cached on first read, and file names are fixed. Culture-specific
 * text lines are loaded from a message file, errors are logged to a list, and built-in fallback
 * strings exist for StringIds. LoadDefaultData and BuildCultureInfo must run before any URL getter
 * is read, because each getter caches its first result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Resources;

namespace RenroZo
{
    public sealed class RobLauncherStringBundle
    {
        #region Field
        /// <summary>
        /// Base address taken from the url setting. The update paths are built by appending
        /// directly to it.
        /// </summary>
        private static string _webAdress = string.Empty;
        private static string _bannerAdress = string.Empty;
        /// <summary>
        /// Becomes true only when the settings file has internal=1. Patcher and game are then
        /// started without arguments.
        /// </summary>
        private static bool _isSingle = false;
        private static string _cultureSymbol = string.Empty;

        private static string _webAdressGameUpdateFilePath = string.Empty;
        private static string _webAdressLauncherUpdateFilePath = string.Empty;

        private static string _webAdressGameUpdatePath = string.Empty;
        private static string _webAdressLauncherUpdatePath = string.Empty;
        private static string _webImageUrl = string.Empty;

        public static readonly string PatcherFileName = "rob_launcher_patcher.exe.dat";
        public static readonly string PatcherProcessName = "rob_launcher_patcher.exe";
        public static readonly string LauncherFileName = "rob_launcher.exe.dat";
        public static readonly string LauncherProcessName = "rob_launcher.exe";
        public static readonly string LauncherMsgFileName = "rob_launcher.msg.dat";
        public static readonly string LauncherMsgName = "rob_launcher.msg";
        /// <summary>
        /// Default game executable name, replaced by the app_name setting.
        /// </summary>
        private static string _gameApplicationName = "Ragnarok Begins.exe";

        public static readonly string GameUpdateLstName = "rob_update.lst";
        public static readonly string LauncherUpdateLstName = "rob_launcher_patcher.lst";

        public static readonly string UnInstallCode = "-uninstall";
        public static readonly string GameToken = "-gamepot";

        private static RobLauncherStringBundle _instance = null;

        private StringBuilder _logString = new StringBuilder();
        private List<string> _logStringList = new List<string>();

        /// <summary>
        /// Culture symbol mapped to a second map from the key's string hash code to its text. Two
        /// keys whose hash codes collide under one culture would make Add throw.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> _dictExternalLines = new Dictionary<string, Dictionary<int, string>>();
        #endregion

        private RobLauncherStringBundle()
        {
        }

        #region Static.
        public static string WebAdress
        {
            get { return _webAdress; }
        }

        public static string BannerAdress
        {
            get { return _bannerAdress; }
        }

        public static bool SingleProcess
        {
            get { return _isSingle; }
        }

        public static string CultureSymbol
        {
            get { return _cultureSymbol; }
        }

        /// <summary>
        /// Empty when the current culture has no text lines or no Font key.
        /// </summary>
        public static string FontName
        {
            get { return Instance.GetExternalTextLine("Font"); }
        }

        /// <summary>
        /// The formatted string always contains literal text, so it is never empty. The first read
        /// is therefore cached permanently, even if WebAdress was still empty at that point.
        /// </summary>
        public static string WebAdressGameUpdateFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_webAdressGameUpdateFilePath))
                {
                    _webAdressGameUpdateFilePath = string.Format("{0}ragnarok_begins/rob_update.lst", WebAdress);
                }

                return _webAdressGameUpdateFilePath;
            }
        }

        public static string WebAdressLauncherUpdateFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_webAdressLauncherUpdateFilePath))
                {
                    _webAdressLauncherUpdateFilePath = string.Format("{0}rob_launcher/rob_launcher_patcher.lst", WebAdress);
                }

                return _webAdressLauncherUpdateFilePath;
            }
        }

        public static string WebAdressGameUpdatePath
        {
            get
            {
                if (string.IsNullOrEmpty(_webAdressGameUpdatePath))
                {
                    _webAdressGameUpdatePath = string.Format("{0}ragnarok_begins", WebAdress);
                }

                return _webAdressGameUpdatePath;
            }
        }

        public static string WebAdressLauncherUpdatePath
        {
            get
            {
                if (string.IsNullOrEmpty(_webAdressLauncherUpdatePath))
                {
                    _webAdressLauncherUpdatePath = string.Format("{0}rob_launcher", WebAdress);
                }

                return _webAdressLauncherUpdatePath;
            }
        }

        /// <summary>
        /// Not cached: it is rebuilt from BannerAdress on every read.
        /// </summary>
        public static string WebImageUrl_Default
        {
            get
            {
                return string.Format("{0}banner.png", BannerAdress);
            }
        }

        /// <summary>
        /// For example, with culture "en" this gives the banner address followed by
        /// "banner.en.png". If it is read while CultureSymbol is still empty, "banner..png" is
        /// cached for good.
        /// </summary>
        public static string WebImageUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_webImageUrl))
                {
                    _webImageUrl = string.Format("{0}banner.{1}.png", BannerAdress, CultureSymbol);
                }

                return _webImageUrl;
            }
        }

        public static string GameProcessName
        {
            get { return _gameApplicationName; }
        }

        public static RobLauncherStringBundle Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RobLauncherStringBundle();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Stores the two-letter ISO language code of the UI culture, for example "en" for an
        /// English UI. It returns false only if reading the culture throws.
        /// </summary>
        public static bool BuildCultureInfo()
        {
            try
            {
                _cultureSymbol = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static string GetString(StringIds id)
        {
            return Instance.FindString(id);
        }

        public static void AddError(string log)
        {
            Instance.AddLogLine(log);
        }

        /// <summary>
        /// Returns the remaining share as a whole percentage, truncated. For example, 25 of 100
        /// gives (1 - 0.25) * 100 = 75, and 1 of 3 gives 66.67, truncated to 66. Only the upper
        /// bound is clamped: -10 of 100 gives 110, capped to 100, while 150 of 100 gives -50.
        /// </summary>
        public static int GetProgressRolePerValue(int ncount, int mcount)
        {
            float cur = ncount;
            float max = mcount;
            float value = (1.0f - (cur / max)) * 100;
            value = 100 < value ? 100 : value;
            return (int)value;
        }
        #endregion

        #region "Default FilePath"
        private static string _localDirectory = string.Empty;
        /// <summary>
        /// Directory of the launcher executable, cached after the first read.
        /// </summary>
        public static string localDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_localDirectory))
                {
                    _localDirectory = Application.StartupPath;
                }
                return _localDirectory;
            }
        }

        private static string _localDefaultFilePath = string.Empty;
        public static string LocalDefaultFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_localDefaultFilePath))
                {
                    _localDefaultFilePath = Path.Combine(localDirectory, "rob_launcher_data.lst");
                }
                return _localDefaultFilePath;
            }
        }
        #endregion

        public void AddLogLine(string logLine)
        {
            _logStringList.Add(logLine);
        }

        public StringBuilder LogString
        {
            get { return _logString; }
        }

        public List<string> LogStringList
        {
            get { return _logStringList; }
        }

        /// <summary>
        /// Lines containing "###" anywhere, empty lines, and lines that do not split on '=' into
        /// exactly two parts are skipped, so a value that itself holds '=' is ignored. Unknown keys
        /// are ignored, and a later line overwrites an earlier one with the same key. It returns
        /// true only if the file exists and url is set. A missing file returns false silently.
        /// </summary>
        public bool LoadDefaultData()
        {
            try
            {
                if (File.Exists(LocalDefaultFilePath))
                {
                    string[] lines = File.ReadAllLines(LocalDefaultFilePath);

                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (true == lines[i].Contains("###"))
                        {
                            continue;
                        }

                        string line = lines[i];

                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }

                        string[] words = line.Split('=');

                        if (2 != words.Length)
                        {
                            continue;
                        }

                        string key = words[0];
                        string value = words[1];

                        switch (key)
                        {
                            case "url":
                                _webAdress = value;
                                break;

                            case "banner":
                                _bannerAdress = value;
                                break;

                            case "internal":
                                // Any number other than 1 leaves the flag unchanged. A value that
                                // is not a number throws, which is handled by the catch below.
                                if (1 == int.Parse(value))
                                {
                                    _isSingle = true;
                                }
                                break;

                            case "app_name":
                                _gameApplicationName = value;
                                break;
                        }
                    }

                    return false == string.IsNullOrEmpty(_webAdress);
                }
            }
            catch (Exception error)
            {
                // Shows the exception text in the error dialog, which exits when OK is returned.
                // This method still returns false afterwards.
                RobLauncherMgmt.Instance.CloseApplication_ByError(error.Message);
            }

            return false;
        }

        /// <summary>
        /// For example, "dir/rob_launcher.exe.dat" becomes "dir/rob_launcher.exe". The extension
        /// check is case-sensitive, so ".DAT" is logged and an empty string is returned. A bare
        /// "name.dat" becomes "name", since the directory part is empty.
        /// </summary>
        public string RevertOriginalFileName(string compressName)
        {
            string extention =  Path.GetExtension(compressName);

            if (!extention.Equals(".dat"))
            {
                AddError("Extention is Not Defined : " + extention + " fileName : " + compressName);
            }
            else
            {
                return Path.Combine(Path.GetDirectoryName(compressName), Path.GetFileNameWithoutExtension(compressName));
            }
            return string.Empty;
        }

        /// <summary>
        /// Lookup uses the current CultureSymbol. A missing culture returns empty silently, while a
        /// missing key in a known culture is also logged.
        /// </summary>
        public string GetExternalTextLine(string key)
        {
            if (!_dictExternalLines.ContainsKey(CultureSymbol))
            {
                return string.Empty;
            }

            int keyHash = key.GetHashCode();
            if (!_dictExternalLines[CultureSymbol].ContainsKey(keyHash))
            {
                AddError("Not Find External Text Key : " + key);
                return string.Empty;
            }

            return _dictExternalLines[CultureSymbol][keyHash];
        }

        /// <summary>
        /// Each line is "key#value". A "CultureSymbol#xx" line switches the culture for the lines
        /// after it, and lines before any such line go under the empty culture. Blank lines and
        /// lines with more than one '#' are logged and skipped. A repeated key within one culture,
        /// or a second call to this method, makes Add throw, and nothing here catches that.
        /// </summary>
        public void AddExternalTextLine()
        {
            string strFilePath = Path.Combine(localDirectory, LauncherMsgName);
                
            if( File.Exists(strFilePath))
            {
                string[] lines = File.ReadAllLines(strFilePath);
                string locale = string.Empty;

                for (int i = 0; i < lines.Length; i++)
                {
                    string[] words = lines[i].Split('#');

                    if (2 != words.Length)
                    {
                        AddError("External Text Line Count Error Text : " + lines[i]);
                        continue;
                    }

                    if (words[0].Equals("CultureSymbol"))
                    {
                        locale = words[1];
                        continue;
                    }


                    if (!_dictExternalLines.ContainsKey(locale))
                    {
                        _dictExternalLines.Add(locale, new Dictionary<int, string>());
                    }

                    _dictExternalLines[locale].Add(words[0].GetHashCode(), words[1]);
                }
            }
        }

        #region Private
        /// <summary>
        /// None and Max are exclusive bounds; a value between them must also be a declared member.
        /// </summary>
        private bool IsValidStringIds(StringIds id)
        {
            if (StringIds.None >= id || StringIds.Max <= id)
            {
                return false;
            }

            // Values inside the bounds that fall in gaps between declared members are rejected
            // here.
            return Enum.IsDefined(typeof(StringIds), id);
        }

        /// <summary>
        /// Built-in English texts. A valid id with no case here, like an invalid id, gives an empty
        /// string.
        /// </summary>
        private string FindString(StringIds id)
        {
            if (!IsValidStringIds(id))
            {
                return string.Empty;
            }

            switch (id)
            {
                case StringIds.AlreadyRunningProcess:
                    return "Another instance is already running.";

                case StringIds.UpdateListPatchFail:
                    return "UpdateList DownLoad Fail";

                case StringIds.PatchedLauncher:
                    return "Need Patch the Game Launcher";

                case StringIds.UpdateActionText:
                    return "Install";

                case StringIds.GameStartActionText:
                    return "Start";

                case StringIds.NeedLauncherUpdate:
                    return "Need Launcher Update";

                case StringIds.NeedArgument:
                    return "Must be accessed from the website";

                case StringIds.InstallationError:
                    return "Installation error";

                case StringIds.FailCultureInfo:
                    return "CultureInfo.GetCultures Fail";

                case StringIds.QuitErrorDefault:
                    return "An error has occurred";

                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
