/*
 * Identifiers for launcher messages; Max counts the members before it.
 */
namespace RenroZo
{
    public enum StringIds
    {
        None ,
        AlreadyRunningProcess ,
        UpdateListPatchFail ,
        PatchedLauncher ,
        UpdateActionText ,
        GameStartActionText ,
        NeedLauncherUpdate ,
        NeedArgument ,
        InstallationError ,
        FailCultureInfo ,
        QuitErrorDefault ,
        Max
    }
}
