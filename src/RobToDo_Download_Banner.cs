namespace RenroZo
{
    public class RobToDo_Download_Banner : RobToDo
    {
        public override void Excute(RobVersionCheck checker)
        {
            // When step 2 is pending, the step finishes without loading the banner.
            if (checker.IsNeedToDo(2))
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
