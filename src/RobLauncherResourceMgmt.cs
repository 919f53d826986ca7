/*
 * Holds the launcher's fonts and images in a singleton dictionary keyed by ResourceType.
 * BuildResource first registers a fixed set of six font entries and twelve image entries, then
 * asks each entry to build itself. Lookups return false with a null result until the key is
 * registered and its entry reports itself valid.
 */
using System.Collections.Generic;
using System.Drawing;

namespace RenroZo
{
    public sealed class RobLauncherResourceMgmt
    {
        private static RobLauncherResourceMgmt _instance = null;

        private Dictionary<ResourceType, RobResource> _dictResource = new Dictionary<ResourceType, RobResource>();

        private RobLauncherResourceMgmt()
        {
        }

        public static RobLauncherResourceMgmt Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RobLauncherResourceMgmt();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Reads _instance directly instead of Instance, so Instance must have been accessed before
        /// this is called.
        /// </summary>
        public static Image FindImage(ResourceType type)
        {
            Image image;

            if (_instance.TryFindImageResource(type, out image))
            {
                return image;
            }

            return null;
        }

        /// <summary>
        /// Entries are added with Dictionary.Add, so a second call throws ArgumentException on the
        /// first repeated key. This must be called once, after the external text lines are loaded,
        /// as ResourceDownloadComplete does.
        /// </summary>
        public void BuildResource()
        {
            BuildResourceFileName();

            foreach (var item in _dictResource)
            {
                item.Value.BuildResource();
            }
        }

        /// <summary>
        /// A registered entry whose build failed counts as missing: image is null and the result is
        /// false.
        /// </summary>
        public bool TryFindImageResource(ResourceType type, out Image image)
        {
            if (!_dictResource.ContainsKey(type))
            {
                image = null;
                return false;
            }

            if (!_dictResource[type].IsValidResource)
            {
                image = null;
                return false;
            }

            image = _dictResource[type].GetImage();
            return true;
        }

        public bool TryFindFontResource(ResourceType type, out Font font)
        {
            if (!_dictResource.ContainsKey(type))
            {
                font = null;
                return false;
            }

            if (!_dictResource[type].IsValidResource)
            {
                font = null;
                return false;
            }

            font = _dictResource[type].GetFont();
            return true;
        }

        #region
        /// <summary>
        /// The point sizes passed do not follow the numbers in the key names. For example,
        /// CustomFont09 is built with 14 and CustomFont24 with 36. Image paths are relative strings
        /// handed to RobResourceImage as written.
        /// </summary>
        private void BuildResourceFileName()
        {
            _dictResource.Add(ResourceType.CustomFont09, new RobResourceFont(14, FontStyle.Bold));
            _dictResource.Add(ResourceType.CustomFont12, new RobResourceFont(16, FontStyle.Bold));
            _dictResource.Add(ResourceType.CustomFont14, new RobResourceFont(18, FontStyle.Bold));
            _dictResource.Add(ResourceType.CustomFont18, new RobResourceFont(22, FontStyle.Bold));
            _dictResource.Add(ResourceType.CustomFont24, new RobResourceFont(36, FontStyle.Bold));
            _dictResource.Add(ResourceType.CustomFont12_UnderLine, new RobResourceFont(14, FontStyle.Underline));


            _dictResource.Add(ResourceType.Image_Form_Background, new RobResourceImage("Resources/bg_launcher.png"));
            _dictResource.Add(ResourceType.Image_Btn_Shrink, new RobResourceImage("Resources/btn_btn_launcher_shrink.png"));
            _dictResource.Add(ResourceType.Image_Btn_Close, new RobResourceImage("Resources/btn_launcher_close.png"));
            _dictResource.Add(ResourceType.Image_Btn_FileCheck_Dis, new RobResourceImage("Resources/btn_filecheck_dis.png"));
            _dictResource.Add(ResourceType.Image_Btn_FileCheck_Nor, new RobResourceImage("Resources/btn_filecheck_nor.png"));
            _dictResource.Add(ResourceType.Image_Btn_FileCheck_Hei, new RobResourceImage("Resources/btn_filecheck_on.png"));
            _dictResource.Add(ResourceType.Image_Btn_GameStart_Dis, new RobResourceImage("Resources/btn_gamestart_dis.png"));
            _dictResource.Add(ResourceType.Image_Btn_GameStart_Nor, new RobResourceImage("Resources/btn_gamestart_nor.png"));
            _dictResource.Add(ResourceType.Image_Btn_GameStart_Hei, new RobResourceImage("Resources/btn_gamestart_on.png"));
            _dictResource.Add(ResourceType.Image_Picture_DummyBanner, new RobResourceImage("Resources/img_launcher_event.png"));
            _dictResource.Add(ResourceType.Image_Progress_Background, new RobResourceImage("Resources/img_download_gauge.png"));
            _dictResource.Add(ResourceType.Image_Text_Background, new RobResourceImage("Resources/notice_text_bg.png"));
        }
        #endregion
    }
}
