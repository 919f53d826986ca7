/*
 * Base window that turns a 50 ms WinForms timer into calls to RobLauncherMgmt.OnTimeTick, and
 * implements IMainForm by writing step status, progress and output into three shared controls that
 * each subclass positions. The banner and button hooks do nothing here; the main window overrides
 * them.
 */
using System;
using System.Windows.Forms;

namespace RenroZo
{
    /// <summary>
    /// What the start and main windows share: the timer whose ticks run the queued steps, the
    /// status line, the progress bar and the output line.
    /// </summary>
    public class RobLauncher_BaseForm : Form, IMainForm
    {
        protected Label _statusLabel = new Label();
        protected Label _outputLabel = new Label();
        protected RobProgressBar _progressBar = new RobProgressBar();
        private Timer _timer = new Timer();

        public RobLauncher_BaseForm()
        {
            this.Text = RobLauncherStringBundle.LauncherProcessName;
            this.StartPosition = FormStartPosition.CenterScreen;

            // A new Timer starts disabled, so building the form runs no step until OnStartTimer is
            // called.
            _timer.Interval = 50;
            _timer.Tick += new EventHandler(OnTimerTick);
        }

        #region IMainForm
        public virtual void SetBannerImage(string url)
        {
        }

        public void OnStatusCode(RobToDo.RunStatus status)
        {
            // The enum value's name, from ToString, is the key for its external text line.
            _statusLabel.Text = RobLauncherStringBundle.Instance.GetExternalTextLine(status.ToString());
        }

        public void OnProgressData(int ncount, int mcount, string output)
        {
            _progressBar.SetRolePerValue(ncount, mcount);
            _outputLabel.Text = output;
        }

        public virtual void OnBindButtonList(bool isBind)
        {
        }

        public bool IsTimer()
        {
            return _timer.Enabled;
        }

        public void OnStartTimer()
        {
            _timer.Start();
        }

        public void OnStopTimer()
        {
            _timer.Stop();
        }
        #endregion

        #region Event
        private void OnTimerTick(object sender, EventArgs e)
        {
            RobLauncherMgmt.Instance.OnTimeTick();
        }
        #endregion
    }
}
