using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenroZo.Stubs;
using Xunit;

namespace RenroZo.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, through the launcher's own code.
    /// </summary>
    public class RobLauncherJobTests
    {
        private const string Argument = "rob://" + RobTestLauncher.Token;

        [Fact]
        public void StartFromTheWebsite()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                Assert.True(launcher.Start(Argument));

                Assert.Equal(RobTestLauncher.Token, RobLauncherMgmt.Instance.Argument.Argument);
                Assert.IsType<RobLauncher_StartForm>(RobLauncherMgmt.Instance.AppContext.MainForm);
                // A running timer shows that the step queue started on the start window.
                Assert.True(RobLauncherMgmt.Instance.MainForm.IsTimer());
            }
        }

        [Fact]
        public void VersionCheck()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                launcher.Start(Argument);

                RobVersionCheck checker = RobLauncherMgmt.Instance.VersionChecker;
                // With this test's fresh folders, the checker asks for all three updates.
                Assert.Equal(RobVersionCheck.Need_UpdateLauncher | RobVersionCheck.Need_UpdateGame | RobVersionCheck.Need_UpdateLauncherResource, checker.NeedToDo);
                // Publish writes the version line, then the game .dat line, then the notice .dat
                // line; ListToBeUpdated holds the two .dat names in that order with the list file
                // itself last, and without the version line.
                Assert.Equal(new[] { RobLauncherStringBundle.GameProcessName + ".dat", Path.Combine("data", "notice.txt.dat"), RobLauncherStringBundle.GameUpdateLstName }, checker.CompareGame.ListToBeUpdated);
            }
        }

        [Fact]
        public void LauncherResourceUpdate()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                launcher.Start(Argument);
                Image background = null;
                // Waits until the background image resource can be found, meaning the resource
                // step has finished.
                RobTestLauncher.Pump(() => RobLauncherResourceMgmt.Instance.TryFindImageResource(ResourceType.Image_Form_Background, out background));

                Font font;
                Assert.True(RobLauncherResourceMgmt.Instance.TryFindFontResource(ResourceType.CustomFont12, out font));
                Assert.Equal("Ready", RobLauncherStringBundle.Instance.GetExternalTextLine("Status_Done"));
                Assert.True(File.Exists(Path.Combine(launcher.InstallFolder, "Resources", "btn_gamestart_nor.png")));
                Assert.True(File.Exists(Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.LauncherUpdateLstName)));
                // No .dat left anywhere means that each downloaded archive was unpacked and then
                // removed.
                Assert.Empty(Directory.GetFiles(launcher.InstallFolder, "*.dat", SearchOption.AllDirectories));

                // A file that fails to download after the check closes the launcher.
                File.Delete(Path.Combine(launcher.InstallFolder, "Resources", "btn_gamestart_nor.png"));
                launcher.Restart();
                launcher.Start(Argument);
                // The server list is deleted after Start, so the check has already read it and the
                // later download of that list fails; the single recorded box reads "|Installation
                // error", and the start window is never replaced.
                File.Delete(Directory.GetFiles(launcher.ServerFolder, RobLauncherStringBundle.LauncherUpdateLstName, SearchOption.AllDirectories).Single());
                RobTestLauncher.Pump(() => launcher.Boxes.Count > 0);
                Assert.Equal(new[] { "|Installation error" }, launcher.Boxes);
                Assert.IsType<RobLauncher_StartForm>(RobLauncherMgmt.Instance.MainForm);
            }
        }

        [Fact]
        public void LauncherSelfUpdate()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                launcher.Start(Argument);
                RobTestLauncher.Pump(() => launcher.Record.Length > 0);

                Assert.Equal(new[] { RobLauncherStringBundle.PatcherProcessName + " " + Argument }, launcher.Record);
                // After the patcher is launched, the timer stays stopped, so no further steps run.
                Assert.False(RobLauncherMgmt.Instance.MainForm.IsTimer());
            }
        }

        [Fact]
        public void MainWindowAndBanner()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                launcher.Start(Argument);
                // The first run ends at the patcher hand-off; the run after Restart is the one
                // that reaches the main window.
                RobTestLauncher.Pump(() => launcher.Record.Length > 0);
                launcher.Restart();
                launcher.Start(Argument);
                IMainForm startForm = RobLauncherMgmt.Instance.MainForm;
                RobTestLauncher.Pump(() => RobLauncherMgmt.Instance.MainForm is RobLauncher_MainForm);
                Form form = (Form)RobLauncherMgmt.Instance.MainForm;

                // The main window must be the context's MainForm, so that closing the start window
                // leaves the loop running.
                Assert.Same(form, RobLauncherMgmt.Instance.AppContext.MainForm);
                Assert.False(startForm.IsTimer());
                Assert.True(form.Visible);
                // FILE CHECK stays disabled while queued steps run and is enabled once IsReady
                // holds.
                Assert.False(RobTestLauncher.Button(form, "FILE CHECK").Enabled);
                RobTestLauncher.Pump(RobTestLauncher.IsReady);
                Assert.True(RobTestLauncher.Button(form, "FILE CHECK").Enabled);
                Assert.Contains(form.Controls.OfType<Label>(), label => label.Text == "Ready");
                // A finished run leaves the progress bar at 100.
                Assert.Equal(100, form.Controls.OfType<RobProgressBar>().Single().Value);
                PictureBox banner = form.Controls.OfType<PictureBox>().Single();
                RobTestLauncher.Pump(() => banner.Image.Width > 1);
                // Publish draws banner.en.png in SteelBlue and banner.png in DarkOrange, so one
                // pixel shows which file loaded.
                Assert.Equal(Color.SteelBlue.ToArgb(), ((Bitmap)banner.Image).GetPixel(300, 200).ToArgb());

                ((IMainForm)form).SetBannerImage(RobLauncherStringBundle.BannerAdress + "missing.png");
                // A missing url falls back to the default banner, which is the DarkOrange one
                // here.
                RobTestLauncher.Pump(() => banner.Image.Width > 1 && ((Bitmap)banner.Image).GetPixel(300, 200).ToArgb() == Color.DarkOrange.ToArgb());
            }
        }

        [Fact]
        public void GameUpdate()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                // StartInstalled leaves the game installed from version 1, which the notice text
                // shows.
                launcher.StartInstalled(Argument);
                string notice = Path.Combine(launcher.InstallFolder, "data", "notice.txt");
                Assert.Equal("game data 1", File.ReadAllText(notice));

                // Version 2 rewrites the server lists and archives with new hashes and notice
                // text, so the next run must update the game.
                RobPatchServer.Publish(launcher.ServerFolder, 2);
                launcher.Restart();
                launcher.Start(Argument);
                RobTestLauncher.Pump(RobTestLauncher.IsReady);

                Assert.Equal("game data 2", File.ReadAllText(notice));
                Assert.True(File.Exists(Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.GameProcessName)));
                Assert.Empty(Directory.GetFiles(launcher.InstallFolder, "*.dat", SearchOption.AllDirectories));

                // A file that fails to download after the check closes the launcher.
                RobPatchServer.Publish(launcher.ServerFolder, 3);
                launcher.Restart();
                launcher.Start(Argument);
                // The game list is deleted after the check; the failed download leaves the version
                // 2 notice in place.
                File.Delete(Directory.GetFiles(launcher.ServerFolder, RobLauncherStringBundle.GameUpdateLstName, SearchOption.AllDirectories).Single());
                RobTestLauncher.Pump(() => launcher.Boxes.Count > 0);
                Assert.Equal(new[] { "|Installation error" }, launcher.Boxes);
                Assert.Equal("game data 2", File.ReadAllText(notice));
            }
        }

        [Fact]
        public void FileValidCheck()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                launcher.StartInstalled(Argument);
                string folder = launcher.InstallFolder;
                string game = Path.Combine(folder, RobLauncherStringBundle.GameProcessName);
                string notice = Path.Combine(folder, "data", "notice.txt");
                // The GameGuard file and rob.ico are expected to survive the validity sweep, while
                // the unlisted file and the empty folders are removed.
                Directory.CreateDirectory(Path.Combine(folder, "GameGuard"));
                Directory.CreateDirectory(Path.Combine(folder, "empty", "inner"));
                File.WriteAllText(Path.Combine(folder, "GameGuard", "GameGuard.des"), "kept");
                File.WriteAllText(Path.Combine(folder, "rob.ico"), "kept");
                File.WriteAllText(Path.Combine(folder, "foreign.txt"), "deleted");
                File.WriteAllText(notice, "changed, no checksum");
                File.WriteAllText(game, "changed");

                launcher.Restart();
                launcher.Start(Argument);
                RobTestLauncher.Pump(RobTestLauncher.IsReady);

                Assert.False(File.Exists(Path.Combine(folder, "foreign.txt")));
                Assert.False(Directory.Exists(Path.Combine(folder, "empty")));
                Assert.True(File.Exists(Path.Combine(folder, "GameGuard", "GameGuard.des")));
                Assert.True(File.Exists(Path.Combine(folder, "rob.ico")));
                Assert.Equal("changed, no checksum", File.ReadAllText(notice));
                Assert.Equal(File.ReadAllBytes(typeof(RobStandIn).Assembly.Location), File.ReadAllBytes(game));
                Assert.True(RobLauncherMgmt.Instance.IsWatcherOK());
                File.WriteAllText(Path.Combine(folder, "foreign.txt"), "seen");
                // The watcher is OK after the sweep and turns false once a new file appears in the
                // folder.
                RobTestLauncher.Pump(() => false == RobLauncherMgmt.Instance.IsWatcherOK());
            }
        }

        [Fact]
        public void GameStart()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                Form form = launcher.StartInstalled(Argument);
                RobTestLauncher.Button(form, "GAME START").PerformClick();
                // The game's command line is the second recorded line.
                RobTestLauncher.Pump(() => launcher.Record.Length > 1);

                Assert.Equal(RobLauncherStringBundle.GameProcessName + " -gamepot " + RobTestLauncher.Token, launcher.Record[1]);
            }
        }

        [Fact]
        public void FileCheck()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                Form form = launcher.StartInstalled(Argument);
                string notice = Path.Combine(launcher.InstallFolder, "data", "notice.txt");
                string game = Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.GameProcessName);
                File.WriteAllText(notice, "changed");
                File.Delete(game);

                RobTestLauncher.Button(form, "FILE CHECK").PerformClick();
                // The check has not finished when the click returns; it runs through the queued
                // steps.
                Assert.False(RobTestLauncher.IsReady());
                RobTestLauncher.Pump(RobTestLauncher.IsReady);

                // FILE CHECK restores the edited notice to the version 1 text and brings back the
                // deleted game executable.
                Assert.Equal("game data 1", File.ReadAllText(notice));
                Assert.True(File.Exists(game));
            }
        }

        [Fact]
        public void DebugWindow()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                RobLauncherStringBundle.AddError("first error");
                // An unknown extension makes RevertOriginalFileName log a line, which becomes the
                // second entry.
                RobLauncherStringBundle.Instance.RevertOriginalFileName("notice.zip");
                RobLauncherMgmt.Instance.OpenDebugForm();

                ListBox log = Application.OpenForms.OfType<RobLauncher_DebugForm>().Single().Controls.OfType<ListBox>().Single();
                Assert.Equal(new object[] { "first error", "Extention is Not Defined : .zip fileName : notice.zip" }, log.Items.Cast<object>());
            }
        }

        [Fact]
        public void PatcherDownload()
        {
            using (RobTestLauncher launcher = new RobTestLauncher())
            {
                // CreateForm gives the step a form to report to; the step is then ticked by hand
                // in the Pump condition.
                RobLauncherMgmt.Instance.CreateForm();
                string patcher = Path.Combine(launcher.InstallFolder, RobLauncherStringBundle.PatcherProcessName);
                File.WriteAllText(patcher, "old");

                RobToDo_Download_Patcher step = new RobToDo_Download_Patcher();
                step.Excute(RobLauncherMgmt.Instance.VersionChecker);
                RobTestLauncher.Pump(() =>
                {
                    step.OnTimeTick();
                    // Finished when the patcher exists again and its .dat archive is gone.
                    return File.Exists(patcher) && false == File.Exists(patcher + ".dat");
                });

                Assert.Equal(File.ReadAllBytes(typeof(RobStandIn).Assembly.Location), File.ReadAllBytes(patcher));
            }
        }
    }
}
