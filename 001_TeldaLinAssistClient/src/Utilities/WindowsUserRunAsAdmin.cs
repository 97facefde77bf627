namespace TeldaLin.Assist.Client.Utilities
{
    // SHELL: to be replaced.
    public static class WindowsUserRunAsAdmin { public static bool CheckAdminAndRestartIfNeeded() { return true; } }
}
