/*
 * Drives a local SQL Server instance for the product's databases through SMO and helper utilities.
 * It restores demo-company backups found through a registry path, hands repair and connect work to
 * an external procedures DLL by path, and configures the instance's login mode, database
 * reattachment, compatibility levels and the SQL Browser service. Every method targets the one
 * instance from GetInstanceName, and builds "(local)\\name" wherever the DLL needs a server
 * string. The restore, demo-repair and configure paths first check the service with
 * MiscUtilities.VerifySqlService and then take a Server from MiscUtilities.GetSQLServer. Most
 * failures are caught and logged, so callers learn of them through a bool, a StatusTypes value or
 * issues added to GlobalState.
 */
using System;
using System.IO;
using System.Reflection;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Core;
using Microsoft.SqlServer.Management.Smo;
using TeldaLin.Assist.Client.Utilities.CommonIssues;
using Microsoft.Win32;

namespace Addon.Administration
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Single source of the instance name, so changing it redirects service checks, restarts
        /// and DLL server strings together.
        /// </summary>
        private static string GetInstanceName()
        {
            return "GALBEMEX";
        }

        /// <summary>
        /// Restores every backup under the registry's DefaultCompanyPath whose file name fits the
        /// product's pattern. It returns false on a missing registry value, on the first failed
        /// restore or on any exception.
        /// </summary>
        public static bool RestoreOvnBolDatabases()
        {
            bool success = true;
            var ovnbolPath = string.Empty;

            try
            {
                if (!MiscUtilities.VerifySqlService(GetInstanceName()))
                {
                    Logger.LogError("Error: Galbemex database instance missing or could not be started.");
                }

                Server server = MiscUtilities.GetSQLServer();

                var productExecutable = CommonTaskFunctions.GetProductExeFileName;
                // Reads the 32-bit view of the local machine software key. The root key is closed
                // once the App Paths subkey is opened, because only the subkey is read after that.
                var localMachineSoftware = SystemUtility.GetLocalMachineSoftwareKey32();
                var productKey = @"Microsoft\Windows\CurrentVersion\App Paths\" + productExecutable;
                var details = localMachineSoftware.OpenSubKey(productKey);
                localMachineSoftware.Close();

                // When the App Paths key is absent, ovnbolPath stays empty and
                // Directory.EnumerateFiles throws ArgumentException. The catch then logs it and
                // the method returns false.
                if (details != null)
                {
                    var defaultCompanyFolder = details.GetValue("DefaultCompanyPath");
                    details.Close();
                    if (defaultCompanyFolder == null)
                    {
                        Logger.LogError("RestoreOvnBolDatabases: Failed to retrieve path to ovnbol backups from registry.");
                        return false;
                    }

                    ovnbolPath = defaultCompanyFolder.ToString();
                }

                var searchPattern = string.Empty;

                // The pattern follows the executable name. A name outside these three cases leaves
                // the pattern empty.
                switch (productExecutable)
                {
                    case "BraneliaAdm.Exe":
                        searchPattern = "*Ovnbol*.bak";
                        break;

                    case "BraneliaFor.Exe":
                        searchPattern = "*Idrfor*.bak";
                        break;

                    case "BraneliaFkt.Exe":
                        searchPattern = "*Övningsbolaget*.bak";
                        break;
                }

                // The search is recursive. Restores run in enumeration order and stop at the first
                // failure: databases restored before it stay restored, and later files are not
                // tried.
                foreach (string filePath in Directory.EnumerateFiles(ovnbolPath, searchPattern, SearchOption.AllDirectories))
                {
                    if (!SqlServerUtility.RestoreDatabase(server, filePath))
                    {
                        success = false;
                        break;
                    }

                    Logger.LogInfo("RestoreOvnbolDatabases: Restored database {0}", filePath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("RestoreOvnbolDatabases: Failed to restore Ovnbol databases - Exception: {0}", ex.ToString());
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Repairs each database whose name contains prefix as a case-sensitive substring, so
        /// "X_Ovnbol" also matches "X_Ovnbol2". An empty prefix matches every name.
        /// </summary>
        public static void RepairOvnbolDatabases(string prefix, string pathToDll)
        {
            try
            {
                if (!MiscUtilities.VerifySqlService(GetInstanceName()))
                {
                    Logger.LogError("Error: Galbemex database instance missing or could not be started.");
                    return;
                }

                Server server = MiscUtilities.GetSQLServer();

                // RepairDatabase catches its own exceptions, so one failing database does not stop
                // the loop over the rest.
                for (int i=0; i < server.Databases.Count; i++)
                {
                    if (server.Databases[i].Name.Contains(prefix))
                    {
                        RepairDatabase(pathToDll, server.Databases[i].Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("RepairOvnbolDatabases: Failed to repair Ovnbol databases - Exception: {0}", ex.ToString());
            }
        }
        
        /// <summary>
        /// Runs the SafWinHelper group setup through reflection, then connects the common database
        /// through the procedures DLL's ConnectInstall entry. Exceptions are logged, not rethrown.
        /// </summary>
        public static void ConnectToDatabase(string pathToDll, string dbCommon, string pathToSafWinHelperDll)
        {
            
            Logger.Log("Calling SafWinHelper");

            try
            {
                var safWinHelper = Assembly.LoadFrom(pathToSafWinHelperDll);
                // GetTypes forces every type in the loaded assembly to load, so a load failure
                // surfaces here and goes to the catch.
                safWinHelper.GetTypes();
                var windowsPermType = safWinHelper.GetType("SafWinHelper.WindowsPerm");
                var methodSetupDefaultGroup = windowsPermType.GetMethod("SetupDefaultGroup");
                if (methodSetupDefaultGroup == null)
                {
                    throw new Exception("ConnectToDatabase: SetupDefaultGroup method does not exists.");
                }

                var windowsPerm = Activator.CreateInstance(windowsPermType);
                // args is kept as an array because Invoke copies ref or out results back into it.
                // args.GetValue(0) below then passes on whatever SetupDefaultGroup left there, or
                // the empty string if it wrote nothing.
                object[] args = { "" };
                methodSetupDefaultGroup.Invoke(windowsPerm, args);

                //Calling database scripts
                object[] parameter = new object[]{String.Format("(local)\\{0}", GetInstanceName()), dbCommon, args.GetValue(0)};
                SqlServerUtility.ConnectToDatabaseFromAdmForFaw(pathToDll, "ConnectInstall", parameter);
            }
            catch (Exception ex)
            {
                Logger.LogError(String.Format("ConnectToDatabase: {0}", ex.ToString()));
            }
        }


        /// <summary>
        /// Calls the DLL's ConnectRepairAllDB entry with the server string and the common database
        /// name. Which databases get repaired is decided inside the DLL.
        /// </summary>
        public static void RepairDatabases(string pathToDll, string dbCommon)
        {
            try
            {
                object[] parameter = new object[] {String.Format("(local)\\{0}", GetInstanceName()), dbCommon};
                SqlServerUtility.RepairDatabasesForAdmForFaw(pathToDll, "ConnectRepairAllDB", parameter);
            }
            catch (Exception ex)
            {
                Logger.LogError("RepairDatabases: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Same route as RepairDatabases, but for one named database through ConnectRepairDB, with
        /// false as the third argument.
        /// </summary>
        public static void RepairDatabase(string pathToDll, string databaseName)
        {
            try
            {
                object[] parameter = new object[] {String.Format("(local)\\{0}", GetInstanceName()), databaseName, false};
                SqlServerUtility.RepairDatabasesForAdmForFaw(pathToDll, "ConnectRepairDB", parameter);
            }
            catch (Exception ex)
            {
                Logger.LogError("RepairDatabase: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Prepares the instance in a fixed order: login mode, reattaching databases, compatibility
        /// levels, then SQL Browser. Only a failed service check or a failed restart returns Error
        /// early. The other steps add an issue, fold Warn into status and carry on, and a run with
        /// no warnings returns Complete rather than Success.
        /// </summary>
        public static StatusTypes ConfigureDatabaseInstance()
        {
            var status = StatusTypes.Success;
            Logger.LogInfo("ConfigureInstance: Starting");
            
            if (!MiscUtilities.VerifySqlService(GetInstanceName()))
            {
                Logger.LogError("Error: Galbemex database instance missing or could not be started.");
                return StatusTypes.Error;
            }

            // Obtained outside the try blocks, so an exception here reaches the caller.
            var server = MiscUtilities.GetSQLServer();

            try
            {
                Logger.LogInfo("ConfigureDatabaseInstance: Current SQL Server login mode: {0}", server.Settings.LoginMode.ToString());

                // Any mode other than Mixed or Normal, such as Integrated, is switched to Mixed.
                if (server.Settings.LoginMode != ServerLoginMode.Mixed && server.Settings.LoginMode != ServerLoginMode.Normal)
                {
                    var oldMode = server.Settings.LoginMode;

                    server.Settings.LoginMode = ServerLoginMode.Mixed;
                    // Alter writes the change to the server, but SQL Server applies a login mode
                    // change only after a service restart, hence the restart below.
                    server.Alter();

                    GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.ModifiedConfigurationLoginMode, 1));
                    Logger.LogInfo("ConfigureInstance: Changed SQL Server login mode from {0} to {1} in instance {2}", oldMode.ToString(), ServerLoginMode.Mixed.ToString(), GetInstanceName());

                    // A failed restart ends the method with Error before reattachment and the
                    // later steps run.
                    if (!SqlServerUtility.RestartInstance(GetInstanceName()))
                    {
                        Logger.LogError("ConfigureInstance: Failed to restart instance {0} after changing the login mode.", GetInstanceName());
                        GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.FailedToConfigureService, 1));
                        return StatusTypes.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while changing the login mode only logs a warning and leaves status
                // untouched, so configuration goes on.
                Logger.LogWarning("ConfigureInstance: Exception altering the SQL Server login to Mixed in instance {0}. (this is not a severe error) \n{1}", GetInstanceName(), ex.ToString());
            }

            try
            {
                // A false result and an exception both record the same issue type, with different
                // second arguments, and both downgrade status through Status.UpdateStatus.
                if (!SqlServerUtility.ReattachDatabases(server, null, string.Empty, "sa"))
                {
                    GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.UnexplainedFailureReattachingDatabases, 1));
                
                    Logger.LogWarning("Reattach databases probably didnt work as expected");
                    status = Status.UpdateStatus(status, StatusTypes.Warn);
                }
            } 
            catch (Exception ex)
            {
                Logger.LogWarning("Exception while reattaching orphaned databases in instance {0}.\n{1}", GetInstanceName(), ex.ToString());
                GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.UnexplainedFailureReattachingDatabases, 2));
                status = Status.UpdateStatus(status, StatusTypes.Warn);
            }

            // Called outside any try, so an exception here is not caught in this method.
            if (!SqlServerUtility.SetDataBaseCompatibilityLevel(server))
            {
                Logger.LogError("Error while setting compatibility level in databases.");
                GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.FailedToConfigureService, 3));
                status = Status.UpdateStatus(status, StatusTypes.Warn);
            }
            
            var browserStartupStatus = SqlServerUtility.StartSQLBrowser();
            // Only Success and Error are handled. Any other result adds no issue and logs nothing,
            // and even a successful start records an issue.
            switch (browserStartupStatus)
            {
                case SqlServerUtility.SqlBrowserResult.Success:
                    Logger.Log("SQL Browser successfully started.");
                    GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.ConfigSQLBrowserManualStart, 2));
                    break;
                case SqlServerUtility.SqlBrowserResult.Error:
                    Logger.LogWarning("Unable to start the SQL Browser service.");
                    GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(CommonIssueType.FailedToConfigureRunningSQLBrowser, 1));
                    break;
            }

            // Success becomes Complete, and any other status from the steps above is returned as
            // it is.
            if (status == StatusTypes.Success)
            {
                status = StatusTypes.Complete;
            }

            return status;
        }
    }
}
