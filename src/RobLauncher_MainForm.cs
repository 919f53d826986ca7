/*
 * Borderless 800 by 480 main window whose buttons, banner and labels get their art and fonts from
 * RobLauncherResourceMgmt, with clicks routed to RobLauncherMgmt for integrity check and game
 * start. RobLauncherMgmt drives it through IMainForm: OnBindButtonList locks the two action
 * buttons while steps run, and SetBannerImage loads a web banner that falls back to the default
 * url once. Button art is swapped by event handlers that look the image up again on each state
 * change.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenroZo
{
    /// <summary>
    /// The launcher's main window, drawn with the art and fonts that RobLauncherResourceMgmt built;
    /// a missing image or font leaves that control plain. F12 opens the debug window.
    /// </summary>
    public class RobLauncher_MainForm : RobLauncher_BaseForm
    {
        private Button _closeButton = new Button();
        private Button _shrinkButton = new Button();
        private Button _fileCheckButton = new Button();
        private Button _gameStartButton = new Button();
        private PictureBox _bannerPicture = new PictureBox();

        public RobLauncher_MainForm()
        {
            this.ClientSize = new Size(800, 480);
            // With no border there is no caption bar, so the drawn X and _ buttons are the only
            // close and minimize controls.
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackgroundImage = RobLauncherResourceMgmt.FindImage(ResourceType.Image_Form_Background);
            this.BackgroundImageLayout = ImageLayout.Stretch;
            // KeyPreview lets the form see F12 even while a button has focus.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(OnFormKeyDown);

            // Bounds are fixed pixels in the 800 by 480 client area; for example, the X button
            // spans x 765 to 795, and y 5 to 35.
            BuildButton(_closeButton, "X", new Rectangle(765, 5, 30, 30), ResourceType.CustomFont09);
            _closeButton.BackgroundImage = RobLauncherResourceMgmt.FindImage(ResourceType.Image_Btn_Close);
            _closeButton.Click += delegate { this.Close(); };

            BuildButton(_shrinkButton, "_", new Rectangle(730, 5, 30, 30), ResourceType.CustomFont09);
            _shrinkButton.BackgroundImage = RobLauncherResourceMgmt.FindImage(ResourceType.Image_Btn_Shrink);
            _shrinkButton.Click += delegate { this.WindowState = FormWindowState.Minimized; };

            BuildButton(_fileCheckButton, "FILE CHECK", new Rectangle(600, 330, 180, 50), ResourceType.CustomFont14);
            BindButtonArt(_fileCheckButton, ResourceType.Image_Btn_FileCheck_Dis, ResourceType.Image_Btn_FileCheck_Nor, ResourceType.Image_Btn_FileCheck_Hei);
            // The click itself does no check; whether it can happen is controlled by Enabled,
            // which OnBindButtonList clears while steps run.
            _fileCheckButton.Click += delegate { RobLauncherMgmt.Instance.IntegrityCheck(); };

            BuildButton(_gameStartButton, "GAME START", new Rectangle(600, 390, 180, 70), ResourceType.CustomFont18);
            BindButtonArt(_gameStartButton, ResourceType.Image_Btn_GameStart_Dis, ResourceType.Image_Btn_GameStart_Nor, ResourceType.Image_Btn_GameStart_Hei);
            _gameStartButton.Click += delegate { RobLauncherMgmt.Instance.StartGame(); };

            _bannerPicture.SetBounds(20, 45, 560, 315);
            _bannerPicture.SizeMode = PictureBoxSizeMode.StretchImage;
            // LoadCompleted is raised when each LoadAsync finishes, on failure as well, which
            // OnBannerLoadCompleted uses to start the fallback.
            _bannerPicture.LoadCompleted += new AsyncCompletedEventHandler(OnBannerLoadCompleted);

            _statusLabel.SetBounds(20, 375, 560, 30);
            _statusLabel.BackgroundImage = RobLauncherResourceMgmt.FindImage(ResourceType.Image_Text_Background);
            _statusLabel.BackgroundImageLayout = ImageLayout.Stretch;
            SetFont(_statusLabel, ResourceType.CustomFont12);

            _progressBar.SetBounds(20, 410, 560, 20);
            _outputLabel.SetBounds(20, 435, 560, 25);
            // A transparent back color lets the form's background art show behind the output text.
            _outputLabel.BackColor = Color.Transparent;
            SetFont(_outputLabel, ResourceType.CustomFont12_UnderLine);

            this.Controls.AddRange(new Control[] { _closeButton, _shrinkButton, _fileCheckButton, _gameStartButton, _bannerPicture, _statusLabel, _progressBar, _outputLabel });
        }

        #region IMainForm
        /// <summary>
        /// Shows the dummy banner while url loads; when it fails, the default banner is loaded.
        /// </summary>
        public override void SetBannerImage(string url)
        {
            // The same dummy image is the current, loading and error image, so a failed url leaves
            // the dummy on screen until the fallback arrives.
            Image dummy = RobLauncherResourceMgmt.FindImage(ResourceType.Image_Picture_DummyBanner);
            _bannerPicture.Image = dummy;
            _bannerPicture.InitialImage = dummy;
            _bannerPicture.ErrorImage = dummy;
            _bannerPicture.LoadAsync(url);
        }

        /// <summary>
        /// True while steps run: both buttons are disabled.
        /// </summary>
        public override void OnBindButtonList(bool isBind)
        {
            // Enabled is the inverse of isBind, so OnBindButtonList(true) disables both, and the
            // EnabledChanged handler from BindButtonArt then swaps in the disabled art.
            _fileCheckButton.Enabled = false == isBind;
            _gameStartButton.Enabled = false == isBind;
        }
        #endregion

        #region Private
        private void BuildButton(Button button, string text, Rectangle bounds, ResourceType fontType)
        {
            button.Text = text;
            button.Bounds = bounds;
            button.FlatStyle = FlatStyle.Flat;
            button.BackgroundImageLayout = ImageLayout.Stretch;
            SetFont(button, fontType);
        }

        /// <summary>
        /// Disabled, normal and under-the-mouse art follow the button's state.
        /// </summary>
        private void BindButtonArt(Button button, ResourceType disType, ResourceType norType, ResourceType heiType)
        {
            // Normal art is set at once because EnabledChanged fires only on a change, not for a
            // button that starts enabled.
            button.BackgroundImage = RobLauncherResourceMgmt.FindImage(norType);
            button.EnabledChanged += delegate { button.BackgroundImage = RobLauncherResourceMgmt.FindImage(button.Enabled ? norType : disType); };
            button.MouseEnter += delegate
            {
                // Hover and leave only swap art while enabled, so a disabled button keeps its
                // disabled art under the mouse.
                if (button.Enabled)
                {
                    button.BackgroundImage = RobLauncherResourceMgmt.FindImage(heiType);
                }
            };
            button.MouseLeave += delegate
            {
                if (button.Enabled)
                {
                    button.BackgroundImage = RobLauncherResourceMgmt.FindImage(norType);
                }
            };
        }

        private void SetFont(Control control, ResourceType fontType)
        {
            Font font;
            // When the font resource is missing, the control keeps the default font.
            if (RobLauncherResourceMgmt.Instance.TryFindFontResource(fontType, out font))
            {
                control.Font = font;
            }
        }
        #endregion

        #region Event
        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            if (Keys.F12 == e.KeyCode)
            {
                RobLauncherMgmt.Instance.OpenDebugForm();
            }
        }

        private void OnBannerLoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The fallback runs at most once per failure chain: when the default url itself fails,
            // ImageLocation already equals it, so no further LoadAsync starts and the dummy error
            // image stays.
            if (null != e.Error && false == RobLauncherStringBundle.WebImageUrl_Default.Equals(_bannerPicture.ImageLocation))
            {
                _bannerPicture.LoadAsync(RobLauncherStringBundle.WebImageUrl_Default);
            }
        }
        #endregion
    }
}
