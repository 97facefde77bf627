/*
 * Static helpers for the install tasks: the product's local SQL Server instance and its service,
 * the product's registry values, a network share, firewall rules and COM servers. Registry values
 * live in a product subkey under the 32-bit HKLM software key from SystemUtility. Reads return
 * null when the subkey or value is missing, and the write creates the subkey. VerifySqlService,
 * RemoveNotNeededRegValues, ConfigureFirewall and UnRegisterComServer catch and log every
 * exception, while the other methods let exceptions reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Wmi;
using Microsoft.Win32;
using ROOT.CIMV2.Win32;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities.Misc
{
    public static class MiscUtilities
    {
        /// <summary>
        /// Instance used by the parameterless GetSQLServer and in the name of the firewall rule.
        /// </summary>
        private const string DefaultInstance = "GALBEMEX";
        /// <summary>
        /// Subkey under the 32-bit HKLM software key that GetProductValue reads and
        /// SetDatabaseFilesTargetPath writes.
        /// </summary>
        private const string ProductKey = "RenvaFen";

        public static Server GetSQLServer()
        {
            return GetSQLServer(DefaultInstance);
        }

        public static Server GetSQLServer(string instanceName)
        {
            // Names an instance on this machine, e.g. an instance name of abc gives the server
            // name (local)\abc.
            return new Server(@"(local)\" + instanceName);
        }

        /// <summary>
        /// True when the instance's service is installed and runs, starting it when needed.
        /// </summary>
        public static bool VerifySqlService(string instanceName)
        {
            try
            {
                // The service name comes from SqlServerUtility for this instance; a null result is
                // treated as the instance not being installed.
                Service service = new ManagedComputer().Services[SqlServerUtility.ServiceName(instanceName)];
                if (service == null)
                {
                    Logger.LogError("VerifySqlService: SQL Server instance {0} is not installed.", instanceName);
                    return false;
                }
                if (service.ServiceState != ServiceState.Running)
                {
                    Logger.LogInfo("VerifySqlService: Starting {0}.", service.Name);
                    // Start only requests the start, so the result is whatever the wait reports; a
                    // service that does not reach Running in that wait gives false.
                    service.Start();
                    return SqlServerUtility.WaitForServiceState(service, ServiceState.Running);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, from the WMI lookup or from the start, is logged in full and
                // reported as false.
                Logger.LogError("VerifySqlService: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// The folder of database files left by an earlier version, which the product's installer
        /// records as DatabaseFilesOrgPath.
        /// </summary>
        public static string GetDatabaseFilesOrgPath()
        {
            return GetProductValue("DatabaseFilesOrgPath");
        }

        /// <summary>
        /// Reads the same product subkey; null when the subkey or the value is missing.
        /// </summary>
        public static string GetDatabaseFilesTargetPath()
        {
            return GetProductValue("DatabaseFilesTargetPath");
        }

        public static void SetDatabaseFilesTargetPath(string path)
        {
            // CreateSubKey opens the subkey for writing and creates it when absent, so the write
            // also works before the subkey exists.
            using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().CreateSubKey(ProductKey))
            {
                key.SetValue("DatabaseFilesTargetPath", path, RegistryValueKind.String);
            }
        }

        private static string GetProductValue(string name)
        {
            using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(ProductKey))
            {
                // The as cast also gives null for a value of another kind, e.g. a DWORD, not just
                // for a missing one.
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        /// <summary>
        /// Deletes one value in a subkey of the 32-bit HKLM software key. A missing subkey is
        /// skipped, and the false argument makes a missing value no error. Other failures, such as
        /// no write access, are only logged.
        /// </summary>
        public static void RemoveNotNeededRegValues(string subKey, string valueName)
        {
            try
            {
                using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(subKey, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(valueName, false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("RemoveNotNeededRegValues: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Removes the share, unless an upgrade is under way and the share is kept for it: the
        /// pre-install records an existing share as the ShareExists key. Returns true when the share
        /// was kept.
        /// </summary>
        public static bool RemoveShareButPreserveIfUpgrade(string shareName)
        {
            Share share = FileSystemUtility.FindShare(shareName);
            if (share == null)
            {
                return false;
            }
            RegistryKey userSoftware = SystemUtility.GetCurrentUserSoftwareKey32();
            // Only the key's existence is tested, not its values; a null user software key counts
            // as no upgrade.
            if (userSoftware != null && userSoftware.OpenSubKey(@"Scandinavian PC Systems\ShareExists") != null)
            {
                Logger.LogInfo("RemoveShareButPreserveIfUpgrade: Upgrade in progress, keeping share {0}.", shareName);
                return true;
            }
            // A found share that is not kept is deleted, and the result is false here just as when
            // no share was found.
            FileSystemUtility.DeleteShare(share);
            return false;
        }

        /// <summary>
        /// Opens the firewall for the GALBEMEX instance and the SQL Browser.
        /// </summary>
        public static void ConfigureFirewall()
        {
            try
            {
                // The rule allows the server executable in the Binn folder under the data root
                // that SqlServerUtility reports.
                string sqlServer = Path.Combine(Path.Combine(SqlServerUtility.GetSqlServerDataRoot(), "Binn"), "sqlservr.exe");
                RunNetsh(string.Format("advfirewall firewall add rule name=\"SQL Server ({0})\" dir=in action=allow program=\"{1}\" enable=yes", DefaultInstance, sqlServer));
                // UDP 1434 is the SQL Server Browser port; a nonzero exit from the first rule is
                // only logged, so this rule is still added.
                RunNetsh("advfirewall firewall add rule name=\"SQL Server Browser\" dir=in action=allow protocol=UDP localport=1434 enable=yes");
            }
            catch (Exception e)
            {
                Logger.LogError("ConfigureFirewall: {0}", e.ToString());
            }
        }

        private static void RunNetsh(string arguments)
        {
            // Runs netsh directly without a console window; its output is not captured, only the
            // exit code is used.
            var startInfo = new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (Process process = Process.Start(startInfo))
            {
                // Waiting makes the rules be added one after the other; the exit code only chooses
                // between the error and info log.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    Logger.LogError("ConfigureFirewall: netsh {0} exited with {1}.", arguments, process.ExitCode);
                }
                else
                {
                    Logger.LogInfo("ConfigureFirewall: netsh {0} exited with {1}.", arguments, process.ExitCode);
                }
            }
        }

        /// <summary>
        /// Runs folder\fileName /unregserver, waiting for it when asked to.
        /// </summary>
        public static bool UnRegisterComServer(string fileName, string folder, bool wait)
        {
            try
            {
                // Started through the shell with /unregserver. When wait is false the process
                // keeps running after the Process object is disposed, and true only means it
                // started.
                using (Process process = Process.Start(Path.Combine(folder, fileName), "/unregserver"))
                {
                    Logger.LogInfo("UnRegisterComServer: Started {0} /unregserver.", fileName);
                    if (wait)
                    {
                        process.WaitForExit();
                        // With wait true, success requires exit code 0.
                        return process.ExitCode == 0;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("UnRegisterComServer: {0}", e.ToString());
                return false;
            }
        }
    }
}
