namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// IsWanted gives RepairDatabase, RestoreDatabasePwd and SetFactoryDefault no loading mode of
    /// their own.
    /// </summary>
    public enum TaskType
    {
        Install,
        PreInstall,
        Uninstall,
        PreUninstall,
        Modify,
        Repair,
        RepairDatabase,
        RestoreDatabasePwd,
        SetFactoryDefault,
        SupportFile,
        SysPreControl
    }
}
