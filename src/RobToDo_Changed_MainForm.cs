namespace RenroZo
{
    public class RobToDo_Changed_MainForm : RobToDo
    {
        public override void Excute(RobVersionCheck checker)
        {
            // The main form is set only when step 2 is not pending. Finish is called either way.
            if (!checker.IsNeedToDo(2))
            {
                RobLauncherMgmt.Instance.SetMainForm();
            }
            Finish();
        }
    }
}
