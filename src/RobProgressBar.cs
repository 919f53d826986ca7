/*
 * Draws a progress bar wholly in user code: each paint composes the bar on an off-screen bitmap
 * and copies it to the screen in one step. SetRolePerValue turns two counts into a clamped Value.
 * OnPaint turns that Value into a fill width. It textures the fill with the progress background
 * image when the resource manager finds one, and falls back to a BackColor-to-ForeColor gradient
 * otherwise.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RenroZo
{
    public class RobProgressBar : ProgressBar
    {
        private const int innerLinePixel = 1;  
        public RobProgressBar()
        {
            // UserPaint makes the control call OnPaint instead of drawing the native bar, so the
            // drawing below replaces it.
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Sets the bar from GetProgressRolePerValue, which clamps only its top, so the value is
        /// kept between Minimum and Maximum here.
        /// </summary>
        public void SetRolePerValue(int ncount, int mcount)
        {
            int value = RobLauncherStringBundle.GetProgressRolePerValue(ncount, mcount);
            this.Value = System.Math.Max(this.Minimum, System.Math.Min(this.Maximum, value));
        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint, whose copied bitmap covers
        /// the whole client area and keeps the bar from flickering.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Image offScreenImage = new Bitmap(this.Width, this.Height))
            {
                using (Graphics offScreenGraphics = Graphics.FromImage(offScreenImage))
                {
                    Rectangle whole = new Rectangle(0, 0, this.Width, this.Height);

                    if (ProgressBarRenderer.IsSupported)
                    {
                        ProgressBarRenderer.DrawHorizontalBar(offScreenGraphics, whole);
                    }
                    Rectangle remaining = whole;

                    remaining.Inflate(new Size(-RobProgressBar.innerLinePixel, -RobProgressBar.innerLinePixel));

                    // The fill width scales with Value/Maximum inside the 1-pixel border; for
                    // example, a 202-pixel-wide bar shrinks to 200, and Value 25 of Maximum 100
                    // gives 50 pixels.
                    remaining.Width = (int)(remaining.Width * ((double)this.Value / this.Maximum));

                    // The gradient brush is built from this rectangle and cannot take a zero
                    // width, so at least one pixel is kept even at a zero Value.
                    if (remaining.Width == 0)
                    {
                        remaining.Width = 1;
                    }
                    Image image;
                    if (RobLauncherResourceMgmt.Instance.TryFindImageResource(ResourceType.Image_Progress_Background, out image))
                    {
                        TextureBrush brush = new TextureBrush(image);
                        offScreenGraphics.FillRectangle(brush, RobProgressBar.innerLinePixel, RobProgressBar.innerLinePixel, remaining.Width, remaining.Height);
                        brush.Dispose();

                        // Everything right of the filled width, at full height, is painted black,
                        // which covers the border the native renderer drew on that side.
                        Rectangle remain = new Rectangle(remaining.Width, 0, this.Width - remaining.Width, this.Height);
                        SolidBrush solidBrush = new SolidBrush(Color.Black);
                        offScreenGraphics.FillRectangle(solidBrush, remain);
                        solidBrush.Dispose();
                    }
                    else
                    {
                        LinearGradientBrush brush = new LinearGradientBrush(remaining, this.BackColor, this.ForeColor, LinearGradientMode.Horizontal);
                        offScreenGraphics.FillRectangle(brush, RobProgressBar.innerLinePixel, RobProgressBar.innerLinePixel, remaining.Width, remaining.Height);
                        brush.Dispose();
                    }

                    e.Graphics.DrawImage(offScreenImage, 0, 0);
                }
            }
        }
    }
}
