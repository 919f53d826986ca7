namespace RenroZo
{
    /// <summary>
    /// The steps RobToDo asks RobVersionCheck.IsNeedToDo about, as its flags.
    /// </summary>
    public enum CheckerOrder
    {
        Patcher = RobVersionCheck.Need_UpdateLauncher,
        Game = RobVersionCheck.Need_UpdateGame,
        Resource = RobVersionCheck.Need_UpdateLauncherResource,
    }
}
