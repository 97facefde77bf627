namespace TeldaLin.Assist.Client.Types
{
    /// <summary>
    /// The Type of a Win32_Share.
    /// </summary>
    public enum ShareType : uint
    {
        DiskDrive = 0,
        PrintQueue = 1,
        Device = 2,
        Ipc = 3
    }
}
