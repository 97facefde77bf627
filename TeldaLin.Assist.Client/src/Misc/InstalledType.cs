namespace TeldaLin.Assist.Client.Utilities.Misc
{
    /// <summary>
    /// How the product is installed on this machine. The tasks also test the older names, which are
    /// aliases of the four types that GetInstalledType returns.
    /// </summary>
    public enum InstalledType
    {
        None,
        ServerWithShare,
        StandAlone,
        Client,

        Server = ServerWithShare,
        OldAccounting = StandAlone,
        Workstation = Client
    }
}
