/*
 * Runs the launcher's rules through a fresh RobTestLauncher fixture in each test: every using
 * block gets its own install and server folders, reset statics and a settings file. Each test then
 * checks two things the fixture collects: message boxes as "caption|text" entries in Boxes, and
 * the process launches read back from Record. Because the fixture turns off test parallelism and
 * restores the launcher's statics, tests may change global state such as the UI culture or the
 * settings file without affecting each other.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RenroZo.Stubs;
using Xunit;

namespace RenroZo.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RobLauncherRuleTests
    {
        private const string Argument = "rob://" + RobTestLauncher.Token;
        /// <summary>
        /// Boxes entries are caption, "|", then text, so the leading "|" stands for an empty
        /// caption.
        /// </summary>
        private const string HomepageAgain = "|To launch the game, press 'GAME START' button on homepage again.";

        [Theory]
        [InlineData("rob://TOKEN42", "TOKEN42")]
        [InlineData("rob:/TOKEN42", "TOKEN42")]
        [InlineData("TOKEN42", "TOKEN42")]
        [InlineData("rob://a://b", null)]
        [InlineData("rob:/a:/b", null)]
        public void ArgumentForms(string given, string token)
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                RobProcessArgument argument = RobLauncherMgmt.Instance.Argument;

                // SetArgument returns true only when the token was taken.
                Assert.Equal(null != token, argument.SetArgument(new[] { given }));
                // On refusal Argument is left empty rather than null.
                Assert.Equal(token ?? string.Empty, argument.Argument);
                // ArgumentPatcher keeps the raw given text whether or not it was accepted.
                Assert.Equal(given, argument.ArgumentPatcher);
                // A refusal raises exactly one box and an acceptance raises none.
                Assert.Equal(null != token ? new string[0] : new[] { HomepageAgain }, launcher.Boxes);
            }
        }

        [Fact]
        public void MainRefusesASecondLauncherAndAMissingArgument()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                MethodInfo main = typeof(RobLauncherMgmt).Assembly.EntryPoint;
                // Owning the mutex under the launcher's process name makes Main's instance check
                // find it taken.
                using (Mutex first = new Mutex(true, RobLauncherStringBundle.LauncherProcessName))
                {
                    main.Invoke(null, new object[] { new[] { Argument } });
                    // A mutex must be released by the thread that owns it, and this is done before
                    // the using block disposes it.
                    first.ReleaseMutex();
                }
                // The second Main call must see fresh statics rather than the refused first run.
                launcher.Restart();
                main.Invoke(null, new object[] { new string[0] });

                Assert.Equal(new[] { "|Another instance is already running.", "|Must be accessed from the website" }, launcher.Boxes);
                // Neither refusal gets as far as creating a main form.
                Assert.Null(RobLauncherMgmt.Instance.MainForm);
            }
        }

        [Fact]
        public void SettingsFileLines()
        {
            // The "###" url line must be ignored, since WebAdress still names the local server.
            // The "a=b.exe" line with two "=" signs must also be ignored, leaving the later
            // "app_name=game.exe" to win.
            using (RobTestLauncher launcher = new RobTestLauncher("url=http://commented/ ###", "app_name=a=b.exe", "app_name=game.exe"))
            {
                string settings = RobLauncherStringBundle.LocalDefaultFilePath;
                Assert.StartsWith("http://127.0.0.1:", RobLauncherStringBundle.WebAdress);
                Assert.Equal("game.exe", RobLauncherStringBundle.GameProcessName);
                Assert.False(RobLauncherStringBundle.SingleProcess);

                File.WriteAllLines(settings, new[] { "banner=http://127.0.0.1/" });
                launcher.Restart();
                // A settings file that names only a banner and no url fails to load.
                Assert.False(RobLauncherStringBundle.Instance.LoadDefaultData());
                File.Delete(settings);
                launcher.Restart();
                // With no settings file at all, Install refuses without showing any box.
                Assert.False(launcher.Start(Argument));
                Assert.Empty(launcher.Boxes);
            }
        }

        [Fact]
        public void InternalStartsPatcherAndGameWithoutArgument()
        {
            using (RobTestLauncher launcher = new RobTestLauncher("internal=1", "app_name=game.exe"))
            {
                Form form = launcher.StartInstalled();
                RobTestLauncher.Button(form, "GAME START").PerformClick();
                // Record lines are "name args". With internal=1 the patcher is recorded from the
                // first start, and the game is recorded with an empty argument, hence the trailing
                // spaces.
                RobTestLauncher.Pump(() => launcher.Record.Length > 1);

                Assert.Equal(new[] { RobLauncherStringBundle.PatcherProcessName + " ", "game.exe " }, launcher.Record);
            }
        }

        [Fact]
        public void ForeignChangeRunsFileCheckBeforeGame()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                Form form = launcher.StartInstalled(Argument);
                string notice = Path.Combine(launcher.InstallFolder, "data", "notice.txt");
                File.Delete(notice);
                // Deleting a data file is picked up by the watcher, which is awaited before the
                // click.
                RobTestLauncher.Pump(() => false == RobLauncherMgmt.Instance.IsWatcherOK());

                RobTestLauncher.Button(form, "GAME START").PerformClick();
                // The button is disabled as soon as the click starts the file check.
                Assert.False(RobTestLauncher.Button(form, "GAME START").Enabled);
                RobTestLauncher.Pump(() => launcher.Record.Length > 1);

                // The file check restores the deleted file from published version 1 before the
                // game is launched with "-gamepot" and the token.
                Assert.Equal("game data 1", File.ReadAllText(notice));
                Assert.Equal(RobLauncherStringBundle.GameProcessName + " -gamepot " + RobTestLauncher.Token, launcher.Record[1]);
                Assert.Empty(launcher.Boxes);
            }
        }

        [Fact]
        public void UnreachableServerShowsUpdateListFail()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                // An appended url line overrides the earlier one, and port 1 on loopback is used
                // as an address with no server.
                File.AppendAllLines(RobLauncherStringBundle.LocalDefaultFilePath, new[] { "url=http://127.0.0.1:1/" });
                launcher.Restart();

                Assert.False(launcher.Start(Argument));
                Assert.StartsWith("UpdateList DownLoad Fail|", launcher.Boxes.Single());
            }
        }

        [Fact]
        public void ListsComparedWithLocalFiles()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                launcher.StartInstalled(Argument);
                RobVersionCheck checker = new RobVersionCheck();
                // Right after StartInstalled the local files match the version 1 lists, so no
                // update flag is set.
                Assert.True(checker.Check());
                Assert.Equal(0, checker.NeedToDo);

                // Publishing version 2, deleting the patcher and changing the launcher copy
                // together set three flags.
                RobPatchServer.Publish(launcher.ServerFolder, 2);
                File.Delete(Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.PatcherProcessName));
                File.AppendAllText(Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.LauncherProcessName), "changed");
                checker = new RobVersionCheck();
                Assert.True(checker.Check());

                Assert.Equal(RobVersionCheck.Need_UpdateLauncher | RobVersionCheck.Need_UpdateLauncherResource | RobVersionCheck.Need_UpdateGame, checker.NeedToDo);
                // List entries are packed names, with the list file itself placed after the files
                // it names.
                Assert.Equal(new[] { RobLauncherStringBundle.PatcherFileName, RobLauncherStringBundle.LauncherUpdateLstName }, checker.CompareLauncherAndPatcher.ListToBeUpdated);
                Assert.Equal(new[] { Path.Combine("data", "notice.txt.dat"), RobLauncherStringBundle.GameUpdateLstName }, checker.CompareGame.ListToBeUpdated);
            }
        }

        [Fact]
        public void ExternalTextSectionsAndFileNames()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                // Sections start at "CultureSymbol#" lines. The three-part line is malformed and
                // is only logged.
                File.WriteAllLines(Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.LauncherMsgName), new[] { "CultureSymbol#ko", "Status_Done#done ko", "CultureSymbol#en", "Status_Done#done en", "broken#line#here" });
                RobLauncherStringBundle texts = RobLauncherStringBundle.Instance;
                texts.AddExternalTextLine();

                // The fixture set en-US, so the en section answers.
                Assert.Equal("done en", texts.GetExternalTextLine("Status_Done"));
                Assert.Equal(string.Empty, texts.GetExternalTextLine("Status_Setup"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                RobLauncherStringBundle.BuildCultureInfo();
                // Rebuilding culture info switches sections without reloading the text file.
                Assert.Equal("done ko", texts.GetExternalTextLine("Status_Done"));
                Assert.Equal(Path.Combine("data", "x.exe"), texts.RevertOriginalFileName(Path.Combine("data", "x.exe.dat")));
                // The extension check is case sensitive: ".DAT" is unknown, so the result is empty
                // and the case is logged.
                Assert.Equal(string.Empty, texts.RevertOriginalFileName("x.DAT"));
                // Log entries appear in the order the three problems were met.
                Assert.Equal(new[] { "External Text Line Count Error Text : broken#line#here", "Not Find External Text Key : Status_Setup", "Extention is Not Defined : .DAT fileName : x.DAT" }, texts.LogStringList);
            }
        }

        [Fact]
        public void UnZipRefusesEntryOutsideItsFolder()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                string zipPath = Path.Combine(launcher.InstallFolder, "evil.dat");
                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    // An entry path climbing out of the archive's folder.
                    zip.CreateEntry("../evil.txt");
                }

                Assert.False(ZipSupport.UnZip(zipPath));
                // The archive is refused as a whole, nothing is written above the install folder,
                // and the archive file is kept.
                Assert.False(File.Exists(Path.Combine(launcher.InstallFolder, "..", "evil.txt")));
                Assert.True(File.Exists(zipPath));
                Assert.Equal(new[] { "|UnZip Fail " + zipPath }, launcher.Boxes);
            }
        }

        [Fact]
        public void ProgressKeptInRange()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                RobLauncher_StartForm form = new RobLauncher_StartForm();
                RobProgressBar bar = form.Controls.OfType<RobProgressBar>().Single();

                // A count of 1 of 4 shows 75.
                form.OnProgressData(1, 4, "quarter left");
                Assert.Equal(75, bar.Value);
                // A count past the total is held at 0 instead of going negative.
                form.OnProgressData(3, 2, "count past the total");
                Assert.Equal(0, bar.Value);
                // A total of 0 gives 0, with no division error.
                form.OnProgressData(0, 0, "total of 0");
                Assert.Equal(0, bar.Value);
                form.Close();
            }
        }
    }
}
