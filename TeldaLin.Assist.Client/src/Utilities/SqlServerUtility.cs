using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Wmi;
using Microsoft.Win32;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// The product's SQL Server instance (GALBEMEX): registry look-ups, backup and restore through
    /// SMO, service control through SMO's WMI provider, and the product's database libraries, which
    /// are loaded by path and called by method name.
    /// </summary>
    public static class SqlServerUtility
    {
        public enum SqlBrowserResult
        {
            AlreadyRunning,
            Success,
            Error
        }

        private const string InstanceName = "GALBEMEX";
        private const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        /// <summary>
        /// In milliseconds. WaitForServiceState polls every 500 ms, so it polls at most 120 times,
        /// and the time spent refreshing comes on top.
        /// </summary>
        private const int ServiceTimeout = 60000;

        public static bool LocalInstanceExists(string instanceName)
        {
            // This checks only the registry's list of instance names, not whether the service
            // exists or runs.
            return GetInstanceId(instanceName) != null;
        }

        /// <summary>
        /// SQLDataRoot of the GALBEMEX instance, or an empty string when it is not installed.
        /// </summary>
        public static string GetSqlServerDataRoot()
        {
            string instanceId = GetInstanceId(InstanceName);
            if (instanceId != null)
            {
                // Registry.LocalMachine opens the registry view of the process's bitness. In a
                // 32-bit process on 64-bit Windows these keys are read from the 32-bit view.
                using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(SqlServerKey + "\\" + instanceId + @"\Setup"))
                {
                    if (setup != null && setup.GetValue("SQLDataRoot") != null)
                    {
                        return setup.GetValue("SQLDataRoot").ToString();
                    }
                }
            }
            Logger.LogWarning("GetSqlServerDataRoot: No SQLDataRoot found for instance {0}.", InstanceName);
            return string.Empty;
        }

        private static string GetInstanceId(string instanceName)
        {
            using (RegistryKey names = Registry.LocalMachine.OpenSubKey(SqlServerKey + @"\Instance Names\SQL"))
            {
                // The value is the instance id that names the key holding Setup. For example, id
                // MSSQL12.GALBEMEX gives ...\Microsoft SQL Server\MSSQL12.GALBEMEX\Setup.
                return names == null ? null : names.GetValue(instanceName) as string;
            }
        }

        /// <summary>
        /// Restores a backup file as the database named after the file, replacing one that exists.
        /// </summary>
        public static bool RestoreDatabase(Server server, string backupFile)
        {
            try
            {
                var restore = new Restore();
                restore.Action = RestoreActionType.Database;
                // C:\x\Company.bak restores as Company. No files are relocated, so the data files
                // go to the paths recorded in the backup.
                restore.Database = Path.GetFileNameWithoutExtension(backupFile);
                restore.ReplaceDatabase = true;
                restore.Devices.AddDevice(backupFile, DeviceType.File);
                restore.SqlRestore(server);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("RestoreDatabase: Failed to restore {0}: {1}", backupFile, e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Backs up every user database to folder\name.bak.
        /// </summary>
        public static bool BackupAllDatabases(Server server, string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                foreach (Database database in server.Databases)
                {
                    if (database.IsSystemObject)
                    {
                        continue;
                    }
                    var backup = new Backup();
                    backup.Action = BackupActionType.Database;
                    backup.Database = database.Name;
                    // Initialize is not set, so backing up to an existing file appends a further
                    // backup set to it.
                    backup.Devices.AddDevice(Path.Combine(folder, database.Name + ".bak"), DeviceType.File);
                    backup.SqlBackup(server);
                    Logger.LogInfo("BackupAllDatabases: Backed up {0}.", database.Name);
                }
                // The first failure ends the loop. Databases before it keep their backups; those
                // after it get none.
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("BackupAllDatabases: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Attaches the database files (.mdf) that the instance does not know, each with the given
        /// owner. Null files means every .mdf file in the folder; an empty folder means the
        /// instance's data folder.
        /// </summary>
        public static bool ReattachDatabases(Server server, string[] files, string folder, string owner)
        {
            if (string.IsNullOrEmpty(folder))
            {
                // This is the folder of the master database's data file.
                folder = server.Information.MasterDBPath;
            }
            if (files == null)
            {
                // Only the top folder is searched, not subfolders.
                files = Directory.GetFiles(folder, "*.mdf");
            }
            // The names are taken once, before any attach. A name matches regardless of case.
            var attached = server.Databases.Select(d => d.Name).ToList();
            bool success = true;
            foreach (string file in files)
            {
                // Company.mdf attaches as Company.
                string name = Path.GetFileNameWithoutExtension(file);
                if (attached.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                // A failing file does not stop the others, but any failure makes the result false.
                try
                {
                    server.AttachDatabase(name, new StringCollection { file }, owner);
                    Logger.LogInfo("ReattachDatabases: Attached {0}.", file);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("ReattachDatabases: Failed to attach {0}: {1}", file, e.Message);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Raises every user database below the server's own level to that level.
        /// </summary>
        public static bool SetDataBaseCompatibilityLevel(Server server)
        {
            try
            {
                // Major version 12 gives level 120.
                var level = (CompatibilityLevel)(server.Information.Version.Major * 10);
                foreach (Database database in server.Databases)
                {
                    // Levels are only raised, never lowered.
                    if (!database.IsSystemObject && database.CompatibilityLevel < level)
                    {
                        Logger.LogInfo("SetDataBaseCompatibilityLevel: {0} from {1} to {2}.", database.Name, database.CompatibilityLevel, level);
                        database.CompatibilityLevel = level;
                        // Each database is altered on its own, so a failure stops the loop and
                        // leaves the earlier databases changed.
                        database.Alter();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("SetDataBaseCompatibilityLevel: {0}", e.ToString());
                return false;
            }
        }

        public static bool RestartInstance(string instanceName)
        {
            try
            {
                Service service = new ManagedComputer().Services[ServiceName(instanceName)];
                if (service == null)
                {
                    Logger.LogError("RestartInstance: No service for instance {0}.", instanceName);
                    return false;
                }
                // Only a running service is stopped first. In any other state it goes straight to
                // Start.
                if (service.ServiceState == ServiceState.Running)
                {
                    service.Stop();
                    // If the service does not stop within the timeout, the method returns false
                    // without starting it.
                    if (!WaitForServiceState(service, ServiceState.Stopped))
                    {
                        return false;
                    }
                }
                service.Start();
                return WaitForServiceState(service, ServiceState.Running);
            }
            catch (Exception e)
            {
                Logger.LogError("RestartInstance: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Starts the SQL Browser, set to start automatically, unless it already runs.
        /// </summary>
        public static SqlBrowserResult StartSQLBrowser()
        {
            try
            {
                Service browser = new ManagedComputer().Services["SQLBrowser"];
                if (browser == null)
                {
                    Logger.LogError("StartSQLBrowser: The SQL Browser service is not installed.");
                    return SqlBrowserResult.Error;
                }
                if (browser.ServiceState == ServiceState.Running)
                {
                    return SqlBrowserResult.AlreadyRunning;
                }
                // The start mode is set only when the browser is not running, and Alter commits it
                // before Start.
                browser.StartMode = ServiceStartMode.Auto;
                browser.Alter();
                browser.Start();
                return WaitForServiceState(browser, ServiceState.Running) ? SqlBrowserResult.Success : SqlBrowserResult.Error;
            }
            catch (Exception e)
            {
                Logger.LogError("StartSQLBrowser: {0}", e.ToString());
                return SqlBrowserResult.Error;
            }
        }

        internal static string ServiceName(string instanceName)
        {
            // GALBEMEX gives MSSQL$GALBEMEX.
            return "MSSQL$" + instanceName;
        }

        internal static bool WaitForServiceState(Service service, ServiceState state)
        {
            // The state is checked before the first sleep, so a state already reached returns at
            // once. waited counts only the sleeps.
            for (int waited = 0; waited < ServiceTimeout; waited += 500)
            {
                service.Refresh();
                if (service.ServiceState == state)
                {
                    return true;
                }
                Thread.Sleep(500);
            }
            Logger.LogError("Service {0} did not reach state {1}.", service.Name, state);
            return false;
        }

        /// <summary>
        /// Calls methodName (ConnectInstall) of the product's database library with the parameters.
        /// </summary>
        public static bool ConnectToDatabaseFromAdmForFaw(string pathToDll, string methodName, object[] parameters)
        {
            return InvokeLibraryMethod(pathToDll, methodName, parameters);
        }

        /// <summary>
        /// Calls methodName (ConnectRepairAllDB, ConnectRepairDB) of the product's database library.
        /// </summary>
        public static bool RepairDatabasesForAdmForFaw(string pathToDll, string methodName, object[] parameters)
        {
            return InvokeLibraryMethod(pathToDll, methodName, parameters);
        }

        private static bool InvokeLibraryMethod(string pathToDll, string methodName, object[] parameters)
        {
            // An assembly loaded this way stays loaded for the life of the process.
            Assembly library = Assembly.LoadFrom(pathToDll);
            foreach (Type type in library.GetTypes())
            {
                // The first type, in GetTypes order, with a public method of this name is used. An
                // overloaded name throws AmbiguousMatchException.
                MethodInfo method = type.GetMethod(methodName);
                if (method == null)
                {
                    continue;
                }
                // An instance method needs a public parameterless constructor on its type.
                object target = method.IsStatic ? null : Activator.CreateInstance(type);
                object result = method.Invoke(target, parameters);
                Logger.LogInfo("{0}.{1} returned {2}.", type.FullName, methodName, result);
                // Only a bool false gives false; null, void and non-bool results count as success.
                // An exception in the called method reaches the caller wrapped in
                // TargetInvocationException.
                return !(result is bool) || (bool)result;
            }
            // Unlike the other methods here, a missing method throws rather than returning false.
            throw new MissingMethodException(pathToDll, methodName);
        }
    }
}
