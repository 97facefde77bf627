using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// The configuration needs an administrator.
    /// </summary>
    public static class WindowsUserRunAsAdmin
    {
        /// <summary>
        /// True when the user is an administrator and the program may go on. Otherwise the program
        /// is started again elevated ("runas") with the same arguments, and false tells the caller
        /// to end this instance.
        /// </summary>
        public static bool CheckAdminAndRestartIfNeeded()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }

            Logger.LogDebug("User is not an administrator, restarting elevated.");
            string[] args = Environment.GetCommandLineArgs();
            ProcessStartInfo startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
            startInfo.Arguments = args.Length > 1 ? string.Join(" ", args, 1, args.Length - 1) : string.Empty;
            startInfo.UseShellExecute = true;
            startInfo.Verb = "runas";
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // The user declined the elevation prompt.
                Logger.LogError("Could not restart as administrator. {0}", ex.Message);
                MessageBox.Show("Not enough priviliges to run configuration.");
            }
            return false;
        }
    }
}
