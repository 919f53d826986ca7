namespace RenroZo
{
    public class RobToDo_Changed_MainForm : RobToDo
    {
        public override void Excute(RobVersionCheck checker)
        {
            // The main form is set only when the launcher itself needs no update. Finish is called either way.
            if (!checker.IsNeedToDo(RobVersionCheck.Need_UpdateLauncher))
            {
                RobLauncherMgmt.Instance.SetMainForm();
            }
            Finish();
        }
    }
}
