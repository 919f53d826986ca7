using System.Drawing;
using System.Windows.Forms;

namespace RenroZo
{
    /// <summary>
    /// Window shown while the launcher's own files download. It opens before any resource is
    /// built, so it has no art, and it has no banner or buttons.
    /// </summary>
    public class RobLauncher_StartForm : RobLauncher_BaseForm
    {
        public RobLauncher_StartForm()
        {
            this.ClientSize = new Size(420, 100);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;

            _statusLabel.SetBounds(10, 10, 400, 20);
            _progressBar.SetBounds(10, 40, 400, 20);
            _outputLabel.SetBounds(10, 70, 400, 20);
            this.Controls.AddRange(new Control[] { _statusLabel, _progressBar, _outputLabel });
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
    }
}
