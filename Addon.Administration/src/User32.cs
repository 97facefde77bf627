/*
 * Declares a P/Invoke binding to the Win32 AllowSetForegroundWindow function.
 */
using System.Runtime.InteropServices;

namespace Addon.Administration
{
    public static class User32
    {
        /// <summary>
        /// Lets the given process bring its window to the foreground; returns false on failure.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool AllowSetForegroundWindow(int dwProcessId);
    }
}
