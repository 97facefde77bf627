namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// What the program was started to do; ValneRa.Main sets it from the command line.
    /// </summary>
    public enum LoadingModes
    {
        Configure,
        AutomaticTask,
        Install,
        Preinstall,
        Uninstall,
        Preuninstall,
        Modify,
        Repair,
        Support,
        SysPreControl
    }
}
