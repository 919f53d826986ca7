namespace RenroZo
{
    public class RobToDo_Download_Banner : RobToDo
    {
        public override void Excute(RobVersionCheck checker)
        {
            // When the launcher itself needs an update, the step finishes without loading the banner.
            if (checker.IsNeedToDo(RobVersionCheck.Need_UpdateLauncher))
            {
                Finish();
                return;
            }
            RobLauncherMgmt.Instance.MainForm.SetBannerImage(RobLauncherStringBundle.WebImageUrl);
            Finish();
            return;
        }
    }
}
