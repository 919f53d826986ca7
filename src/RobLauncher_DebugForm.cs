/*
 * Debug window that copies the collected log lines into a docked list once, at construction, so
 * lines logged afterwards appear only in a newly opened window.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenroZo
{
    /// <summary>
    /// Lists the error log lines that AddError collected, read-only.
    /// </summary>
    public class RobLauncher_DebugForm : Form
    {
        private ListBox _logListBox = new ListBox();

        public RobLauncher_DebugForm()
        {
            this.Text = "Debug";
            this.ClientSize = new Size(640, 320);

            _logListBox.Dock = DockStyle.Fill;
            _logListBox.HorizontalScrollbar = true;
            _logListBox.Items.AddRange(RobLauncherStringBundle.Instance.LogStringList.ToArray());
            this.Controls.Add(_logListBox);
        }
    }
}
