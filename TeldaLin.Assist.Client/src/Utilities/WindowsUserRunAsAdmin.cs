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
        // Given to the restarted instance, so that it does not restart once more when it is still
        // not an administrator (Mono ignores "runas").
        private const string RestartedArgument = "/restartedasadmin";

        /// <summary>
        /// True when the user is an administrator and the program may go on. Otherwise the program
        /// is started again elevated ("runas") with the same arguments, and false tells the caller
        /// to end this instance. The restart happens at most once: a restarted instance that is still
        /// not an administrator shows the message and ends.
        /// </summary>
        public static bool CheckAdminAndRestartIfNeeded()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }

            string[] args = Environment.GetCommandLineArgs();
            if (Array.IndexOf(args, RestartedArgument) > 0)
            {
                Logger.LogError("User is still not an administrator after the restart.");
                MessageBox.Show("Not enough priviliges to run configuration.");
                return false;
            }

            Logger.LogDebug("User is not an administrator, restarting elevated.");
            ProcessStartInfo startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
            startInfo.Arguments = string.Join(" ", args, 1, args.Length - 1) + " " + RestartedArgument;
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
