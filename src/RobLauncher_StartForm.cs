using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenroZo
{
    /// <summary>
    /// Window shown while the launcher's own files download. It opens before any resource is
    /// built, so it has no art.
    /// </summary>
    public class RobLauncher_StartForm : Form, IMainForm
    {
        private Timer _timer = new Timer();
        private Label _statusLabel = new Label();
        private Label _outputLabel = new Label();
        private RobProgressBar _progressBar = new RobProgressBar();

        public RobLauncher_StartForm()
        {
            this.Text = RobLauncherStringBundle.LauncherProcessName;
            this.ClientSize = new Size(420, 100);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            _statusLabel.SetBounds(10, 10, 400, 20);
            _progressBar.SetBounds(10, 40, 400, 20);
            _outputLabel.SetBounds(10, 70, 400, 20);
            this.Controls.AddRange(new Control[] { _statusLabel, _progressBar, _outputLabel });

            _timer.Interval = 50;
            _timer.Tick += new EventHandler(OnTimerTick);
        }

        /// <summary>
        /// SetMainForm has already made the main window the context's main form, so closing this
        /// one does not end the message loop.
        /// </summary>
        public void ChangedFormClear()
        {
            OnStopTimer();
            this.Close();
        }

        #region IMainForm
        public void SetBannerImage(string url)
        {
        }

        public void OnStatusCode(RobToDo.RunStatus status)
        {
            _statusLabel.Text = RobLauncherStringBundle.Instance.GetExternalTextLine(status.ToString());
        }

        public void OnProgressData(int ncount, int mcount, string output)
        {
            _progressBar.SetRolePerValue(ncount, mcount);
            _outputLabel.Text = output;
        }

        public void OnBindButtonList(bool isBind)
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
