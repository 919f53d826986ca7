/*
 * Wraps fonts and image files as resources that are described first and loaded later. A
 * constructor only records what to load. BuildResource creates the object and reports a failure to
 * the string bundle's error list instead of throwing. IsValidResource then tells whether loading
 * worked. The base class returns null and false, so GetFont and GetImage yield nothing until
 * BuildResource has succeeded.
 */
using System;
using System.Drawing;
using System.IO;

namespace RenroZo
{
    public class RobResource
    {
        public virtual bool IsValidResource
        {
            get { return false; }
        }

        public virtual Font GetFont()
        {
            return null;
        }

        public virtual Image GetImage()
        {
            return null;
        }

        public virtual void BuildResource()
        {
        }
    }
    public class RobResourceFont : RobResource
    {
        private int _fontSize;

        private Font _font;
        private FontStyle _style;

        public override bool IsValidResource
        {
            get { return _font != null; }
        }

        public RobResourceFont(int fontSize, FontStyle style = FontStyle.Bold)
        {
            _fontSize = fontSize;
            // Any style other than plain Bold is replaced by Bold plus Underline, so only those
            // two styles ever reach the font.
            if (FontStyle.Bold != style)
            {
                _style = FontStyle.Bold | FontStyle.Underline;
            }
            else
            {
                _style = style;
            }
        }

        public override void BuildResource()
        {
            base.BuildResource();
            try
            {
                // The size is given in pixels, not points, so a fontSize of 12 keeps a 12-pixel em
                // size whatever the screen DPI.
                _font = new Font(RobLauncherStringBundle.FontName, _fontSize, _style, GraphicsUnit.Pixel, 129);
            }
            catch (Exception e)
            {
                RobLauncherStringBundle.AddError("font create Exception message:" + e.Message);
            }
        }
        public override Font GetFont()
        {
            return _font;
        }
    }

    public class RobResourceImage : RobResource
    {
        private Image _image;
        public override bool IsValidResource
        {
            get { return _image != null; }
        }

        private string _resourcePath = string.Empty;

        public RobResourceImage(string localPath)
        {
            // The path is resolved against the bundle's local directory here; the file is opened
            // only later, in BuildResource.
            _resourcePath = Path.Combine(RobLauncherStringBundle.localDirectory, localPath);
        }

        public override void BuildResource()
        {
            base.BuildResource();

            try
            {
                _image = Image.FromFile(_resourcePath);
            }
            catch (Exception e)
            {
                RobLauncherStringBundle.AddError("image file Exception fileName:" + Path.GetFileName(_resourcePath) + " message:" + e.Message);
            }
        }
        public override Image GetImage()
        {
            return _image;
        }
    }
}
