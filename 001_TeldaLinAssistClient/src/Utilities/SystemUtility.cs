namespace TeldaLin.Assist.Client.Utilities
{
    // SHELL: to be replaced.
    public static class SystemUtility { public static string GetOSServicePack() { return null; } public static bool IsOs64() { return false; } public static string ActiveFirewall() { return null; } public static string ActiveAntivirus() { return null; } public static string ActiveAntiSpyware() { return null; } }
}
