/*
 * Static helpers for the administration setup steps: they read and write product-specific registry
 * values, copy a fixed set of settings files between their live folders and a backup folder, work
 * out how the product is installed, and publish a folder as an SMB share for a local user group.
 * The configured product name picks an executable name, and that name selects the 32-bit App Paths
 * entry that many of the methods read or write, so most registry lookups depend on that settings
 * value. Problems are mostly logged and swallowed; some steps also add issues to the shared
 * GlobalState results list, which InitTask clears at the start of a run.
 * SetServerPathInClientRegsitry writes the CommonApp and CommonFiles values that
 * GetCommonAppPathFromReg and GetCommonFilesPathFromReg later return. InstallationBackup must have
 * run before InstallationBackupRestore finds anything to copy back.
 */
namespace Addon.Administration
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Windows.Forms;

    using Microsoft.Win32;

    using ROOT.CIMV2.Win32;

    using TeldaLin.Assist.Client.Types;
    using TeldaLin.Assist.Client.Utilities;
    using TeldaLin.Assist.Client.Utilities.CommonIssues;
    using TeldaLin.Assist.Client.Utilities.Misc;
    using TeldaLin.Assist.Core;
    using System.DirectoryServices.AccountManagement;
    using System.Management;

    /// <summary>
    /// Keeps no state of its own: every property recomputes its value from settings, the registry
    /// or the file system on each read. Reading a path property twice therefore repeats the
    /// registry access and the executable-name logging.
    /// </summary>
    public static class CommonTaskFunctions
    {
        /// <summary>
        /// These keys must match InstBackupFileOrgPathList, since restore and backup look up each
        /// file name in both lists.
        /// </summary>
        public static NameValueCollection InstBackupFileBackupPathList
        {
            // Built fresh on each read. Each entry pairs a file name with the folder that holds
            // its backup copy, mirroring the live layout one extra level down. For example,
            // Logotyp.bmp lives in <common>\Mallar and is backed up to
            // <common>\InstallationsBackup\Gemensamma\Mallar.
            get
            {
                // When the common-files lookup returns an empty string, Path.Combine keeps only
                // the relative name InstallationsBackup, which then resolves against the current
                // working directory.
                string backupFolderPath = Path.Combine(GetCommonFilesPathFromReg, @"InstallationsBackup");

                // NameValueCollection joins the values of a repeated key with a comma, so each
                // file name must appear only once or its folder would become a comma-separated
                // string. Its keys also compare without regard to case.
                var backupFilesFoldersList = new NameValueCollection
                    {
                        { "Logotyp.bmp", backupFolderPath + @"\Gemensamma\Mallar" },
                        { "MLLTXTER.dbf", backupFolderPath + @"\Gemensamma\Mallar" },
                        { "Raprgta.dbf", backupFolderPath + @"\Gemensamma\Rapgen" },
                        { "Bfrapgen.dbf", backupFolderPath + @"\Gemensamma" },
                        { "DynamicMenu.xml", backupFolderPath + @"\Gemensamma" },
                        { "EGENINFO.rtf", backupFolderPath + @"\Gemensamma" },
                        { "FONTER.DBF", backupFolderPath + @"\Gemensamma" },
                        { "Forptyp.dbf", backupFolderPath + @"\Gemensamma" },
                        { "LAND.DBF", backupFolderPath + @"\Gemensamma" },
                        { "SPRAK.DBF", backupFolderPath + @"\Gemensamma" },
                        { "VALUTA.DBF", backupFolderPath + @"\Gemensamma" },
                        { "InstallInfo.ini", backupFolderPath + @"\Gemensamma" }
                    };
                return backupFilesFoldersList;
            }
        }

        /// <summary>
        /// Maps the same file names to their live folders: the common-files folder itself or its
        /// Mallar and Rapgen subfolders. InstallationBackup copies out of these folders and
        /// InstallationBackupRestore copies back into them, pairing entries by key.
        /// </summary>
        public static NameValueCollection InstBackupFileOrgPathList
        {
            get
            {
                string orgFolderPath = GetCommonFilesPathFromReg;

                var orgFilesFoldersList = new NameValueCollection
                    {
                        { "Logotyp.bmp", orgFolderPath + @"\Mallar" },
                        { "MLLTXTER.dbf", orgFolderPath + @"\Mallar" },
                        { "Raprgta.dbf", orgFolderPath + @"\Rapgen" },
                        { "Bfrapgen.dbf", orgFolderPath },
                        { "DynamicMenu.xml", orgFolderPath },
                        { "EGENINFO.rtf", orgFolderPath },
                        { "FONTER.DBF", orgFolderPath },
                        { "Forptyp.dbf", orgFolderPath },
                        { "LAND.DBF", orgFolderPath },
                        { "SPRAK.DBF", orgFolderPath },
                        { "VALUTA.DBF", orgFolderPath },
                        { "InstallInfo.ini", orgFolderPath }
                    };
                return orgFilesFoldersList;
            }
        }

        /// <summary>
        /// Comes from the application settings and is the value that every product switch in this
        /// class matches against. Any name other than the three recognised ones leaves the
        /// executable name empty and the per-product registry paths unset.
        /// </summary>
        public static string GetProductName
        {
            get
            {
                return AdmSettings.Default.ProductName;
            }
        }

        public static string GetProductExeFileName
        {
            get
            {
                String productExeFileName = string.Empty;
                // C# string switches compare ordinally, so the setting must match exactly,
                // including case and the ö character. No match leaves the empty default.
                switch (CommonTaskFunctions.GetProductName)
                {
                    case "Galbemex Administration":
                        productExeFileName = "BraneliaAdm.Exe";
                        break;
                    case "Galbemex Förening":
                        productExeFileName = "BraneliaFor.Exe";
                        break;
                    case "Galbemex Fakturering":
                        productExeFileName = "BraneliaFkt.Exe";
                        break;
                } // switch
                 // Logged on every read, and most registry helpers below read this property, so
                 // the log gets one line per lookup.
                 Logger.LogInfo("Blopp exe name = {0}", productExeFileName);
               
                return productExeFileName;
            }
        }
       
        /// <summary>
        /// Resolves the folder of shared product files. It first tries the CommonFiles value of the
        /// product's App Paths entry. When that value is missing or empty, it falls back to a
        /// per-product folder under the machine-wide application data folder, typically
        /// C:\ProgramData followed by a fixed subpath for the matched product.
        /// </summary>
        public static string GetCommonFilesPathFromReg
        {
            get
            {
                string GemensammaPath = string.Empty;

                try
                {
                    RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                    // The executable name ends the key path, so the product name in settings
                    // decides which App Paths entry is opened; the same path is built again in the
                    // other registry helpers.
                    string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                    RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                    if (machineKey != null)
                    {
                        // Passing string.Empty as the default keeps ToString from running on null
                        // when the value is absent, so a missing value and an empty one are
                        // treated alike.
                        String GemensammaPathString = machineKey.GetValue("CommonFiles", string.Empty).ToString();
                        if (GemensammaPathString != String.Empty)
                        {
                            GemensammaPath = GemensammaPathString;
                        }
                        machineKey.Close();
                    }
                    machineKeyRoot.Close();

                    // Also reached when the App Paths entry does not exist, so a machine without
                    // the entry still gets the default folder if the product name is recognised;
                    // otherwise the result stays empty.
                    if (String.IsNullOrEmpty(GemensammaPath))
                    {
                        switch (CommonTaskFunctions.GetProductName)
                        {
                            case "Galbemex Administration":
                                GemensammaPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SPCS\BRANELIA Administration\Gemensamma filer";
                                break;
                            case "Galbemex Förening":
                                GemensammaPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SPCS\BRANELIA Förening\Gemensamma filer";
                                break;
                            case "Galbemex Fakturering":
                                GemensammaPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SPCS\BRANELIA Fakturering\Gemensamma filer";
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // After an exception the method returns whatever was assigned before the
                    // failure, normally an empty string, so callers have to cope with an empty
                    // path.
                    Logger.LogError(string.Format("GetCommonFilesPathFromReg: {0}", e.ToString()));
                }

                return GemensammaPath;
            }
        }

        /// <summary>
        /// Returns the AdmIni value from the product's App Paths entry. It gives an empty string
        /// when the entry or value is missing or the lookup throws; unlike the common-files lookup
        /// there is no default folder.
        /// </summary>
        public static string GetAdmIniPathFromReg
        {
            get
            {
                string AdmIniPath = string.Empty;

                try
                {
                    RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                    string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                    RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                    if (machineKey != null)
                    {
                        String AdmIniPathString = machineKey.GetValue("AdmIni", string.Empty).ToString();
                        if (AdmIniPathString != String.Empty)
                        {
                            AdmIniPath = AdmIniPathString;
                        }
                        machineKey.Close();
                    }
                    machineKeyRoot.Close();
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format("GetAdmIniPathFromReg: {0}", e.ToString()));
                }

                return AdmIniPath;
            }
        }

        /// <summary>
        /// Returns the CommonApp value, the root folder that SetServerPathInClientRegsitry writes,
        /// or an empty string when it is absent or the lookup fails. WriteShareExistsToReg reads it
        /// and looks for a share on its parent folder.
        /// </summary>
        public static string GetCommonAppPathFromReg
        {
            get
            {
                string CommonAppPath = string.Empty;

                try
                {
                    RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                    string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                    RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                    if (machineKey != null)
                    {
                        String CommonAppPathString = machineKey.GetValue("CommonApp", string.Empty).ToString();
                        if (CommonAppPathString != String.Empty)
                        {
                            CommonAppPath = CommonAppPathString;
                        }
                        machineKey.Close();
                    }
                    machineKeyRoot.Close();
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format("GetCommonAppPathFromReg: {0}", e.ToString()));
                }

                return CommonAppPath;
            }
        }        

        /// <summary>
        /// True only when a ShareExists subkey is present under a fixed subkey of the current
        /// user's 32-bit software hive; no values inside it are read. WriteShareExistsToReg creates
        /// that subkey and DelShareExistsFromReg removes it.
        /// </summary>
        public static bool GetShareExists
        {
            get
            {
                Boolean shareExists = false;
                RegistryKey userKeyRoot = SystemUtility.GetCurrentUserSoftwareKey32();
                if (userKeyRoot != null)
                {
                    RegistryKey braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems");
                    if (braneliaUserRegKey != null)
                    {
                        RegistryKey braneliaUserRegKeyShareExists = braneliaUserRegKey.OpenSubKey(@"ShareExists");
                        if (braneliaUserRegKeyShareExists != null)
                        {
                            shareExists = true;
                        }
                    }
                }

                return shareExists;
            }
        }

        /// <summary>
        /// Same presence-only test as GetShareExists, for the AdminInstBackup subkey that
        /// WriteAdminInstBackupFlagToReg creates and DelAdminInstBackupFlagFromReg removes. A
        /// missing parent key or subkey gives false.
        /// </summary>
        public static bool GetAdminInstBackup
        {
            get
            {
                Boolean instBackupExists = false;
                RegistryKey userKeyRoot = SystemUtility.GetCurrentUserSoftwareKey32();
                if (userKeyRoot != null)
                {
                    RegistryKey braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems");
                    if (braneliaUserRegKey != null)
                    {
                        RegistryKey braneliaUserRegKeyInstBackup = braneliaUserRegKey.OpenSubKey(@"AdminInstBackup");
                        if (braneliaUserRegKeyInstBackup != null)
                        {
                            Logger.LogInfo("GetAdminInstBackup: Found registry key AdminInstBackup.");
                            instBackupExists = true;
                        }
                    }
                }

                return instBackupExists;
            }
        }

        /// <summary>
        /// Method to look up what version of SQL Server that is run on the system
        /// </summary>
        /// <returns>isXSql</returns>
        public static bool GetXSqlFromReg
        {
            // Only an XSQL DWORD equal to 1 gives true; 0, a missing value and a missing App Paths
            // entry all give false. A value stored as another registry type makes the nullable int
            // cast throw, and the catch turns that into false as well.
            get
            {
                Boolean isXSql = false;

                try
                {
                    RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                    string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                    RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                    if (machineKey != null)
                    {
                        // Casting to int? makes a missing value come back as null instead of
                        // throwing, and comparing null with 1 yields false.
                        int? sqlOrUnicode = (int?)machineKey.GetValue("XSQL");
                        int esql = 1; // Value is 1 when SQLserver, 0 when MSDE

                        if (sqlOrUnicode == esql)
                        {
                            Logger.LogInfo("GetXSqlFromReg: This is an XSQL installation.");
                            isXSql = true;
                        }
                        machineKey.Close();
                    }
                    else
                    {
                        Logger.LogWarning("GetXSqlFromReg: Unable to retrieve regsitry value XSQL. Treating this as a standard installation.");
                    }
                    machineKeyRoot.Close();
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format("GetXSqlFromReg: {0}", e.ToString()));
                }

                return isXSql;
            }
        }

        /// <summary>
        /// Reads the ClientSetupDir value from the product's App Paths entry; a missing value is
        /// logged and leaves the empty string. ConfigureAppDataShare and
        /// SetServerPathInClientRegsitry derive folders two levels above this path.
        /// </summary>
        public static String ClientSetupDir
        {
            get
            {
                String clientSetupDir = String.Empty;

                try
                {
                    RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                    string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                    RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                    if (machineKey != null)
                    {
                        Object tmpValue = machineKey.GetValue("ClientSetupDir");
                        if (tmpValue == null)
                        {
                            Logger.LogError("Failed to retrieve ClientSetupDir.");
                        }
                        else
                        {
                            clientSetupDir = tmpValue.ToString();
                        }
                        machineKey.Close();
                    }
                    machineKeyRoot.Close();
                }
                catch (Exception e)
                {
                    Logger.LogError("Exception while getting the InstalledCountry registry key.\n{0}", e.ToString());
                }

                return clientSetupDir;
            }
        }

        /// <summary>
        /// Prepares a task run by first clearing the shared issue list. With the /allerrors switch
        /// it fills the list with issues and returns false, meaning the action is aborted;
        /// otherwise it removes the ConfigurationInProgress marker and returns true. Exceptions are
        /// logged as warnings and still give true.
        /// </summary>
        public static bool InitTask()
        {
            try
            {
                // Clear the list since we are about to populate it
                GlobalState.Instance.Results.Issues.Clear();

                String commandLine = Environment.CommandLine;
                // Environment.CommandLine is the whole raw command line, so this is a plain
                // substring test and also matches the switch inside a longer argument.
                if (commandLine.Contains("/allerrors"))
                {
                    // Add all issue types
                    foreach (AdminIssueFactory.AdminIssueType issueType in Enum.GetValues(typeof(AdminIssueFactory.AdminIssueType)))
                    {
                        // Adds one issue for each value of the admin issue enum, and the next loop
                        // does the same for the common issue enum.
                        GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(issueType));
                    }

                    foreach (CommonIssueType issueType in Enum.GetValues(typeof(CommonIssueType)))
                    {
                        GlobalState.Instance.Results.Issues.Add(CommonIssueFactory.CreateIssue(issueType));
                    }

                    Logger.LogInfo("InitTask: Action aborted due to parameter '/allerrors'");
                    return false;
                }

                // Only reached without /allerrors, and only after the issue list has been cleared.
                DeleteConfigurationInProgress();
            }
            catch (Exception e)
            {
                // Every exception, including one from clearing the list, still leads to a true
                // result, so the task goes on.
                Logger.LogWarning("InitTask: Non-fatal exception:\n{0}", e.ToString());
            }

            return true;
        }

        /// <summary>
        /// Removes the ConfigurationInProgress value from the per-product installation key in the
        /// 32-bit machine hive; the product name selects the Adm, For or Faw subkey. An
        /// unrecognised name or a missing key makes it do nothing, and errors are only logged.
        /// </summary>
        public static void DeleteConfigurationInProgress()
        {
            try
            {
                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                RegistryKey machineKey = null;

                switch (CommonTaskFunctions.GetProductName)
                {
                    case "Galbemex Administration":
                        machineKey = machineKeyRoot.OpenSubKey(@"Scandinavian PC Systems\Installation\Adm", true);
                        break;
                    case "Galbemex Förening":
                        machineKey = machineKeyRoot.OpenSubKey(@"Scandinavian PC Systems\Installation\For", true);
                        break;
                    case "Galbemex Fakturering":
                        machineKey = machineKeyRoot.OpenSubKey(@"Scandinavian PC Systems\Installation\Faw", true);
                        break;
                }

                if (machineKey != null)
                {
                    // Fast den kan vara över
                    if (machineKey.GetValue("ConfigurationInProgress") != null)
                    {
                        // The key was opened writable because deleting a value needs write access.
                        // The false argument stops an exception if the value is already gone by
                        // the time of the delete.
                        machineKey.DeleteValue("ConfigurationInProgress", false);
                        Logger.LogInfo("DeleteConfigurationInProgress: Deleted registry value ConfigurationInProgress.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("DeleteConfigurationInProgress: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Returns the folder behind the share named AdminGuiFactory.AppDataShareName, or null when
        /// no such share exists. Unlike FindAndUpdateDataShare it has no try block, so a failing
        /// share lookup reaches the caller.
        /// </summary>
        public static string FindDataShare()
        {
            string resultFolder = null;
            Share appDataShare = FileSystemUtility.FindShare(AdminGuiFactory.AppDataShareName);
            if (appDataShare != null)
            {
                resultFolder = appDataShare.Path0;
                Logger.LogInfo(string.Format("FindDataShare: Found existing share: {0}", resultFolder));
            }

            return resultFolder;
        }

        /// <summary>
        /// Share the client setup parent folder for the user group on server installations
        /// </summary>
        public static void ConfigureAppDataShare(TeldaLin.Assist.Client.Utilities.Misc.InstalledType installedType)
        {
            try
            {
                // Client and stand-alone installs get no share. Every other InstalledType value,
                // None included, passes this check and continues.
                if(installedType == TeldaLin.Assist.Client.Utilities.Misc.InstalledType.Client || 
                    installedType == TeldaLin.Assist.Client.Utilities.Misc.InstalledType.StandAlone)
                {
                    Logger.LogInfo("ConfigureAppDataShare: No folder/share created.");
                    Logger.LogInfo("ConfigureAppDataShare: installedType = {0}", installedType.ToString());
                    return;
                }

                // The share's access list names this local group, so without it no share is
                // attempted; the method returns without adding an issue.
                if (!UserGroupExists("BraneliaUsers"))
                {
                    Logger.LogError("ConfigureAppDataShare: User group BraneliaUsers doesn't exist");
                    return;
                }

                // The shared folder is two levels above the client setup directory: a
                // ClientSetupDir of D:\Root\App\Setup shares D:\Root. An empty ClientSetupDir
                // makes the DirectoryInfo constructor throw, and the catch below records that as a
                // share failure.
                DirectoryInfo clientSetupDataDir = new DirectoryInfo(ClientSetupDir);
                string sourcePath = clientSetupDataDir.Parent.Parent.FullName;
                // A true result is handled as an upgrade in which the existing share stays in
                // place, so nothing is created. On false the share is created with full access for
                // the group.
                if (!MiscUtilities.RemoveShareButPreserveIfUpgrade(AdminGuiFactory.AppDataShareName))
                {
                    if (!CreateShareForUserGroup("BraneliaUsers", AdminGuiFactory.AppDataShareName, AdminGuiFactory.AppDataShareDescription, sourcePath, true))
                    {
                        Logger.LogError("ConfigureAppDataShare: CreateShareForUserGroup failed.");
                        // A refused create is recorded in the results list as well as the log, so
                        // it appears among this run's issues.
                        GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.FailedShareError));
                    }
                }
                else
                {
                    Logger.LogInfo("ConfigureAppDataShare: This is an upgrade and a share for the client install folder already existed.");
                }
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("ConfigureAppDataShare: {0}", e.ToString()));
                // Any exception is recorded as the same FailedShareError issue as a refused
                // create.
                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.FailedShareError));
            }
        }

        /// <summary>
        /// Try to copy setting files to regular files from path /InstallationsBackup
        /// default values will be stored if we encounter any problems
        /// 
        /// </summary>
        public static void InstallationBackupRestore()
        {
            try
            {
                // Get list of backup files and folders
                NameValueCollection BackUpFilesFoldersList = CommonTaskFunctions.InstBackupFileBackupPathList;
                if(BackUpFilesFoldersList == null)
                {
                    Logger.LogInfo("InstallationBackupRestore: No installation backup diretory exists.");
                    return;
                }

                // Get list of origin files and folders
                NameValueCollection OrgFilesFoldersList = CommonTaskFunctions.InstBackupFileOrgPathList;

                // Walks the backup list's keys and looks each one up in the live list. The loop
                // runs inside a single try, so the first failing copy ends the restore and later
                // files keep their current content.
                foreach (String fileName in BackUpFilesFoldersList.AllKeys)
                {
                    // Path that combines folderPath and fileName.
                    String destPath = Path.Combine(BackUpFilesFoldersList[fileName], fileName);
                    // Only files that were actually backed up are copied; a missing backup leaves
                    // the live file untouched.
                    if (File.Exists(destPath))
                    {
                        String sourcePath = Path.Combine(OrgFilesFoldersList[fileName], fileName);
                        // Here destPath holds the backup copy and sourcePath the live file, so the
                        // copy runs from backup to live and overwrites the live file.
                        File.Copy(destPath, sourcePath, true);
                        Logger.Log(string.Format("InstallationBackupRestore: File copied successfully: {0}", fileName));
                    }
                    else
                    {
                        Logger.Log(string.Format("InstallationBackupRestore: File doesn't exist: {0}", fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InstallationBackupRestore error: {0}", ex.ToString());
            }                                              
        }

        /// <summary>
        /// Try to copy setting files to backup files under /InstallationsBackup
        /// default values will be stored if we encounter any problems
        /// 
        /// </summary>
        public static void InstallationBackup()
        {
            try
            {                
                // Get list of origin files and folders
                NameValueCollection OrgFilesFoldersList = CommonTaskFunctions.InstBackupFileOrgPathList;
                // Get list of backup files and folders
                NameValueCollection BackUpFilesFoldersList = CommonTaskFunctions.InstBackupFileBackupPathList;
                
                // The loop shares one try block, so an exception on one file skips every file
                // after it in the list.
                foreach (String fileName in OrgFilesFoldersList.AllKeys)
                {
                    // Path that combines folderPath and fileName.
                    String sourcePath = String.Format("{0}\\{1}", OrgFilesFoldersList[fileName], fileName);                    
                    // Files absent from the live folders are only logged, so an older backup copy
                    // of a file that no longer exists stays as it was.
                    if (File.Exists(sourcePath))
                    {
                        // Target file dir must exist
                        if (!Directory.Exists(BackUpFilesFoldersList[fileName]))
                        {
                            // File.Copy does not create folders, so the nested backup folder, such
                            // as ...\InstallationsBackup\Gemensamma\Mallar, is created first;
                            // CreateDirectory also creates any missing parent folders.
                            Directory.CreateDirectory(BackUpFilesFoldersList[fileName]);
                            Logger.LogInfo(String.Format("InstallationBackup: Directory created - {0}", BackUpFilesFoldersList[fileName]));
                        }

                        // create instllationBackup path for files to be copied
                        String destPath = String.Format("{0}\\{1}", BackUpFilesFoldersList[fileName], fileName);
                        // Overwrite is true, so running the backup again replaces the copies from
                        // the earlier run.
                        File.Copy(sourcePath, destPath, true);
                        Logger.Log(string.Format("InstallationBackup: File copied successfully: {0}", fileName));
                    }
                    else
                    {
                        Logger.Log(string.Format("InstallationBackup: File doesn't exist: {0}", fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("InstallationBackup error: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Set server path in registry for new settings folder to be created and used by setups client.
        /// 
        /// </summary>
        public static void SetServerPathInClientRegsitry()
        {
            try
            {
                // Given ClientSetupDir D:\Root\App\Setup, this writes CommonApp D:\Root,
                // CommonFiles D:\Root\Gemensamma filer and DefaultCompanyPath D:\Root\Företag. The
                // first two are what GetCommonAppPathFromReg and GetCommonFilesPathFromReg return
                // afterwards.
                DirectoryInfo dirParent = new DirectoryInfo(ClientSetupDir);
                String sourcePathParent = dirParent.Parent.Parent.FullName;
                String sourcePathOrg = System.IO.Path.Combine(sourcePathParent, @"Gemensamma filer");
                String sourcePathDefComp = System.IO.Path.Combine(sourcePathParent, @"Företag");

                // Set the path

                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                // Opened writable because SetValue needs write access; when the App Paths entry is
                // missing, none of the three values is written and nothing is logged.
                RegistryKey machineKey = machineKeyRoot.OpenSubKey(path, true);
                if (machineKey != null)
                {
                    // Stored as plain string values, which the getters above read back with
                    // GetValue and ToString.
                    machineKey.SetValue("CommonApp", sourcePathParent, RegistryValueKind.String);
                    machineKey.SetValue("CommonFiles", sourcePathOrg, RegistryValueKind.String);
                    machineKey.SetValue("DefaultCompanyPath", sourcePathDefComp, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("SetServerPathInClientRegsitry: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Checks whether the installed product version still needs an installation backup
        /// </summary>        
        public static Boolean IsInstallationBackupNeeded()
        {
            // Compares the product version of the installed executable, found through the App
            // Paths Path value, with 17.1: versions 16.9 and 17.0 give true, 17.1 and 18.0 give
            // false. A missing App Paths entry counts as a new install and gives false. Any
            // exception, such as a missing Path value or a missing executable, also gives false.
            try
            {
                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                if (machineKey != null)
                {
                    // Get version of installed product 
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(machineKey.GetValue("Path").ToString(), GetProductExeFileName));
                    Logger.LogInfo(string.Format("IsInstallationBackupNeeded: Version of product is: {0}", versionInfo.ProductVersion));
                    
                    // Version 17.1 or later doesnt need any backups because no files is stored there
                    if (versionInfo.ProductMajorPart > 17 || (versionInfo.ProductMajorPart == 17 && versionInfo.ProductMinorPart >= 1))
                    {
                        Logger.LogInfo("IsInstallationBackupNeeded: No installation backup needed.");
                        return false;
                    }
                    Logger.LogInfo("IsInstallationBackupNeeded: Installation backup is needed.");
                    return true;
                }
                else
                {
                    Logger.LogInfo("IsInstallationBackupNeeded: New install, no installation backup needed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("IsInstallationBackupNeeded error: {0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Copy Galbemex Assist if its available in current setup
        /// 
        /// </summary>
        public static void CopyValneRa(String sourceDir, String targetDir)
        {
            // Recursively copies a directory tree after deleting any existing target, so no files
            // from an earlier copy remain. Each recursive call has its own try: a failure inside a
            // subdirectory is logged there and the parent goes on to its next subdirectory. A
            // failure at the current level skips the rest of that level.
            try
            {
                // Check if Galbemex Assist exist in current setups directory
                if(!Directory.Exists(sourceDir))
                {
                    Logger.LogError("CopyValneRa: SourceDir for Galbemex Assist doesnt exists.");                    
                    return;
                }
                                    
                // Remove any existing target directory
                if(Directory.Exists(targetDir))
                {
                    // Deletes the whole old tree, which is why the File.Copy calls below can leave
                    // out the overwrite flag.
                    Directory.Delete(targetDir, true);
                }

                // Copy server dir into the client setup path
                Directory.CreateDirectory(targetDir);
                // Only the top level is listed here; deeper levels are handled by the recursive
                // calls below.
                String[] files = Directory.GetFiles(sourceDir);
                String[] dirs = Directory.GetDirectories(sourceDir);

                // Copy files in the source directory
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
                }

                // Recursively call this method to copy all folders and files in the source directory into a directory with the same name in target directory
                foreach (String dir in dirs)
                {
                    // Each subfolder is copied to a folder of the same name under the target, so
                    // source\bin ends up in target\bin.
                    CopyValneRa(dir, Path.Combine(targetDir, Path.GetFileName(dir)));                    
                }
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("CopyValneRa: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Returns false when the per-product installation key holds a NoDatabaseBackupFlag value,
        /// and true when the key or the value is absent. It also returns false on any exception.
        /// The product name selects the Adm, For or Faw subkey.
        /// </summary>
        public static Boolean CheckShouldDatabaseBackupRun()
        {
            try
            {
                String registryKey = String.Empty;
                switch (CommonTaskFunctions.GetProductName)
                {
                    case "Galbemex Administration":
                        registryKey = @"Scandinavian PC Systems\Installation\Adm";
                        break;
                    case "Galbemex Förening":
                        registryKey = @"Scandinavian PC Systems\Installation\For";
                        break;
                    case "Galbemex Fakturering":
                        registryKey = @"Scandinavian PC Systems\Installation\Faw";
                        break;
                }

                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                RegistryKey machineKey = machineKeyRoot.OpenSubKey(registryKey);
                if (machineKey != null)
                {
                    // Only the presence of the value matters; its data is never read.
                    if (machineKey.GetValue("NoDatabaseBackupFlag") != null)
                    {
                        // Found the registry value but it wasnt null which it shoul be if we werent on a client
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("CheckShouldDatabaseBackupRun Exception: {0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Make sure installation type is available in the registry
        /// 
        /// </summary>
        public static void SetInstalledTypeInRegistry(InstalledType installedType)
        {
            // Writes InstalledTypeForSql into the product's App Paths entry: ServerWithShare
            // becomes Server, StandAlone becomes Standalone and Client becomes Client. Nothing is
            // written when the entry is missing. This value is separate from the InstallType value
            // that GetInstalledType reads.
            try
            {
                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                RegistryKey machineKey = machineKeyRoot.OpenSubKey(path, true);
                if (machineKey != null)
                {
                    if (installedType == InstalledType.ServerWithShare)
                    {
                        machineKey.SetValue("InstalledTypeForSql", "Server", RegistryValueKind.String);
                        Logger.LogInfo("SetInstalledTypeInRegistry: Setting registry value InstalledTypeForSql to Server");
                    }
                    else if (installedType == InstalledType.StandAlone)
                    {
                        machineKey.SetValue("InstalledTypeForSql", "Standalone", RegistryValueKind.String);
                        Logger.LogInfo("SetInstalledTypeInRegistry: Setting registry value InstalledTypeForSql to Standalone");
                    }
                    else if (installedType == InstalledType.Client)
                    {
                        machineKey.SetValue("InstalledTypeForSql", "Client", RegistryValueKind.String);
                        Logger.LogInfo("SetInstalledTypeInRegistry: Setting registry value InstalledTypeForSql to Client");
                    }
                    else
                    {
                        // InstalledType.None and any other value land here; an existing
                        // InstalledTypeForSql value is left unchanged.
                        Logger.LogError("SetInstalledTypeInRegistry: Incorrect InstalledType value. Unable to set registry value InstalledTypeForSql");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("SetInstalledTypeInRegistry: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Delete installation type is available in the registry
        /// Used if we cancel out of any installation
        /// </summary>
        public static void DelInstalledTypeInRegistry()
        {
            // Reverses SetInstalledTypeInRegistry. The value is deleted only when present, and the
            // false argument keeps a value that is already gone from throwing.
            try
            {
                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                RegistryKey machineKey = machineKeyRoot.OpenSubKey(path, true);
                if (machineKey != null)
                {
                    if (machineKey.GetValue("InstalledTypeForSql") != null)
                    {
                        machineKey.DeleteValue("InstalledTypeForSql", false);
                        Logger.LogInfo("DelInstalledTypeInRegsitry: Deleted registry value InstalledTypeForSql.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DelInstalledTypeInRegsitry: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Asks Active Directory for the domain this computer is joined to. A computer in no domain
        /// raises ActiveDirectoryObjectNotFoundException, which maps to false; any other exception
        /// is not caught here and reaches the caller's catch.
        /// </summary>
        private static bool IsDomainConnected()
        {
            try
            {
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                return true;
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Acts only on client installs on a computer outside a domain running Windows major
        /// version 10 or later. When the LSA MSV1_0 ConnectedAccountSSO value is 0 or absent, it
        /// sets the value to 1, adds a ConnectedAccountSSOChanged issue and stores the earlier
        /// value in the product's App Paths entry. Any other existing value is left alone.
        /// </summary>
        public static void AllowPublicSSO(TeldaLin.Assist.Client.Utilities.Misc.InstalledType installedType)
        {
            try
            {                
                // && evaluates left to right and stops early, so the domain query and the OS
                // version check only run for client installs.
                if (installedType == TeldaLin.Assist.Client.Utilities.Misc.InstalledType.Client &&
                    !IsDomainConnected() &&
                    SystemUtility.GetOSVersionInfo().dwMajorVersion >= 10)
                {
                    String registryKeyName = "ConnectedAccountSSO";
                    // Writing under HKEY_LOCAL_MACHINE needs write access to this key; if the key
                    // cannot be opened or used, the resulting exception ends in the catch below.
                    using (RegistryKey lsaKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Lsa\MSV1_0", true))
                    {
                        // uint.MaxValue is the default for a missing value. A DWORD comes back as
                        // an int, so widening to long and truncating to uint gives one scale.
                        // Absent gives 4294967295 and a stored 1 gives 1. A stored 0xFFFFFFFF,
                        // read as -1, also gives 4294967295 and is handled like an absent value.
                        uint oldValue = unchecked((uint)Convert.ToInt64(lsaKey.GetValue(registryKeyName, uint.MaxValue)));
                        if (oldValue == 0 || oldValue == uint.MaxValue)
                        {
                            // 1u with RegistryValueKind.DWord stores a 32-bit value of 1.
                            lsaKey.SetValue(registryKeyName, 1u, RegistryValueKind.DWord);

                            GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.ConnectedAccountSSOChanged));
                            String path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;
                            using (RegistryKey machineKey = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(path, true))
                            {
                                // The previous value, 0 or the missing marker 4294967295, is saved
                                // under the same name in the App Paths entry, so the earlier
                                // setting stays on record.
                                machineKey.SetValue(registryKeyName, oldValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("AllowPublicSSO: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Records in the current user's hive that the parent folder of the CommonApp path is
        /// shared. When FileSystemUtility finds a share for that folder, the ShareExists subkey is
        /// created, which GetShareExists later detects. Nothing is written when CommonApp is empty
        /// or no share matches.
        /// </summary>
        public static void WriteShareExistsToReg()
        {
            try
            {
                Logger.LogInfo("WriteShareExistsToReg starting");
                if(String.IsNullOrEmpty(GetCommonAppPathFromReg))
                {
                    Logger.LogInfo("WriteShareExistsToReg: Registry value CommonApp in app Paths doesn't exists.");
                    return;
                }

                // Path.GetDirectoryName goes one level up, so for CommonApp D:\Data\App the share
                // is looked up for D:\Data. Reading the property again repeats the registry
                // lookup.
                Share commonAppShare = FileSystemUtility.FindShareByFolder(Path.GetDirectoryName(GetCommonAppPathFromReg));
                if (commonAppShare != null)
                {
                    RegistryKey userKeyRoot = SystemUtility.GetCurrentUserSoftwareKey32();
                    if (userKeyRoot != null)
                    {
                        RegistryKey braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems", true);

                        if (braneliaUserRegKey == null)
                        {
                            // CreateSubKey creates the missing parent key, which is then opened
                            // writable before the child subkey is added.
                            braneliaUserRegKey = userKeyRoot.CreateSubKey(@"Scandinavian PC Systems");
                            braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems", true);
                        }

                        // CreateSubKey also succeeds when ShareExists already exists, so repeated
                        // calls still leave a single subkey.
                        braneliaUserRegKey.CreateSubKey(@"ShareExists");

                        Logger.LogInfo("WriteShareExistsToReg: Wrote ShareExists to registry");
                    }
                }
                Logger.LogInfo("WriteShareExistsToReg finished");
            }
            catch (Exception ex)
            {
                Logger.LogError("WriteShareExistsToReg: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Removes the ShareExists subkey. DeleteSubKey with one argument throws when the subkey
        /// does not exist, so calling this without an earlier write ends in the catch and logs an
        /// error.
        /// </summary>
        public static void DelShareExistsFromReg()
        {
            try
            {
                RegistryKey userKeyRoot = SystemUtility.GetCurrentUserSoftwareKey32();
                if (userKeyRoot != null)
                {
                    RegistryKey braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems", true);
                    if (braneliaUserRegKey != null)
                    {
                        braneliaUserRegKey.DeleteSubKey(@"ShareExists");
                        Logger.LogInfo("DelShareExistsFromReg: Remove registry key ShareExists");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DelShareStatusFromReg: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Sets the AdminInstBackup flag the same way WriteShareExistsToReg sets ShareExists,
        /// creating the parent subkey if needed, but with no share check; GetAdminInstBackup reads
        /// it.
        /// </summary>
        public static void WriteAdminInstBackupFlagToReg()
        {
            try
            {
                RegistryKey userKeyRoot = SystemUtility.GetCurrentUserSoftwareKey32();
                if (userKeyRoot != null)
                {
                    RegistryKey braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems", true);

                    if (braneliaUserRegKey == null)
                    {
                        braneliaUserRegKey = userKeyRoot.CreateSubKey(@"Scandinavian PC Systems");
                        braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems", true);
                    }

                    braneliaUserRegKey.CreateSubKey(@"AdminInstBackup");

                    Logger.LogInfo("WriteInstBackupFlagToReg: Wrote AdminInstBackup to registry");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("WriteInstBackupFlagToReg: {0}", ex.ToString());
            }
        }

        public static void DelAdminInstBackupFlagFromReg()
        {
            try
            {
                RegistryKey userKeyRoot = SystemUtility.GetCurrentUserSoftwareKey32();
                if (userKeyRoot != null)
                {
                    RegistryKey braneliaUserRegKey = userKeyRoot.OpenSubKey(@"Scandinavian PC Systems", true);
                    if (braneliaUserRegKey != null)
                    {
                        // Uses the same one-argument DeleteSubKey as DelShareExistsFromReg, so a
                        // missing AdminInstBackup subkey is logged as an error rather than
                        // ignored.
                        braneliaUserRegKey.DeleteSubKey(@"AdminInstBackup");
                        Logger.LogInfo("DelShareExistsFromReg: Remove registry key AdminInstBackup");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DelInstBackupFlagFromReg: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Works out the install kind from the InstallType and Share values of the product's App
        /// Paths entry. Klient gives Client. Server with Share 1 gives ServerWithShare, and with
        /// any other Share value StandAlone; Server without a Share value depends on whether the
        /// app data share exists. A missing entry, an empty or unknown InstallType, or an exception
        /// leaves None.
        /// </summary>
        public static InstalledType GetInstalledType()
        {
            InstalledType retInstalledType = InstalledType.None;

            try
            {
                RegistryKey machineKeyRoot = SystemUtility.GetLocalMachineSoftwareKey32();
                string path = @"Microsoft\Windows\CurrentVersion\App Paths\" + GetProductExeFileName;

                RegistryKey machineKey = machineKeyRoot.OpenSubKey(path);
                if (machineKey != null)
                {
                    Logger.LogInfo("Successfully opened registry key: {0}", machineKey.Name);
                    // The string cast throws if InstallType is stored as a non-string type, and
                    // the catch then returns None.
                    string installType = (string)machineKey.GetValue("InstallType");
                    Logger.LogInfo("Retrieved registry value InstalledType: {0}", installType);

                    // Nullable cast so that a missing Share comes back as null; a Share stored as
                    // a non-DWORD type throws and ends in None through the catch.
                    int? share = (int?)machineKey.GetValue("Share");
                    // Nullable ToString gives an empty string for null, so a missing Share is
                    // logged as an empty value.
                    Logger.LogInfo("Retrieved registry value Share: {0}", share.ToString());

                    // Check that values are correct.
                    if (String.IsNullOrEmpty(installType))
                    {
                        Logger.LogError("InstallType registry key is missing.");
                        return retInstalledType;
                    }

                    if (installType == "Server")
                    {
                        if (!share.HasValue)
                        {
                            Logger.LogInfo("Share registry key is missing. Checking for actual share.");
                            // Only used when Share is missing, so such installs are still
                            // classified by whether the share is actually present.
                            Share appDataShare = FileSystemUtility.FindShare(AdminGuiFactory.AppDataShareName);
                            if (appDataShare != null)
                            {
                                retInstalledType = InstalledType.ServerWithShare;
                            }
                            else
                            {
                                retInstalledType = InstalledType.StandAlone;
                            }
                        }
                        else
                        {
                            if (share == 1) // 1 for yes, 0 for no
                            {
                                retInstalledType = InstalledType.ServerWithShare;
                            }
                            else
                            {
                                retInstalledType = InstalledType.StandAlone;
                            }
                        }
                    }
                    else if (installType == "Klient")
                    {
                        retInstalledType = InstalledType.Client;
                    }
                    else
                    {
                        Logger.LogError("Illegal value for the InstallType registry key ({0}).", installType);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Exception while retrieving the ServerInstall and Share registry keys.\n{0}", e.ToString());
            }

            Logger.LogInfo(string.Format("GetInstalledType returning: {0}", retInstalledType.ToString()));
            return retInstalledType;
        }

        /// <summary>
        /// Looks the group up in the local machine's account store, not in a domain. Unlike most
        /// helpers here it has no try block, so lookup exceptions reach the caller.
        /// </summary>
        public static bool UserGroupExists(string userGroup)
        {
            using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine))
            {
                // FindByIdentity returns null when no account matches the given identity.
                GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, userGroup);
                if (groupPrincipal == null)
                {
                    Logger.LogError("UserGroupExists: User group: {0} was not found.", userGroup);
                    return false;                    
                }
            }

            Logger.LogInfo("UserGroupExists: User group was foud.");
            return true;
        }

        /// <summary>
        /// Grants the local group full control on an existing folder, inherited by its files and
        /// subfolders, and returns true once the updated ACL is applied. A missing or empty path,
        /// an unknown group or any exception gives false.
        /// </summary>
        public static bool SetPermissonsForBraneliaUsers(string path, string userGroup)
        {
            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine))
                    {
                        // Checked first so that an unknown group returns false with its own log
                        // line before the folder's ACL is touched.
                        GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, userGroup);
                        if (groupPrincipal == null)
                        {
                            Logger.LogError("SetPermissonsForBraneliaUsers: User group: {0} was not found. Unable to set up access rights.", userGroup);
                            return false;
                        }
                    }

                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
                    // ObjectInherit plus ContainerInherit with PropagationFlags.None applies the
                    // rule to the folder itself, its files and all nested folders. AddAccessRule
                    // adds to the existing rules rather than replacing them.
                    dirSecurity.AddAccessRule(new FileSystemAccessRule(userGroup,
                                                                        FileSystemRights.FullControl,
                                                                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                                                        PropagationFlags.None,
                                                                        AccessControlType.Allow));
                    // Nothing changes on disk until SetAccessControl writes the modified security
                    // back.
                    dirInfo.SetAccessControl(dirSecurity);
                    retVal = true;
                }
                else
                {
                    Logger.LogError("SetPermissonsForBraneliaUsers: Incorrect path or path doesn't exist. Path = {0}", path);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SetPermissonsForBraneliaUsers: {0}", e.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Creates a SMB file share for users in the target user group.
        /// 
        /// </summary>
        /// <returns><c>true</c> if share was created; otherwise, <c>false</c>.</returns>
        public static bool CreateShareForUserGroup(string userGroup, string shareName, string shareDescription, string path, bool fullAccess)
        {
            // Publishes an existing folder as a disk share whose share-level access list holds one
            // allow entry for the local group, with full or read-only rights depending on
            // fullAccess. Returns true only when the create call reports 0. A bad path, an unknown
            // group, a nonzero code or an exception gives false.
            bool retVal = false;

            try
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    Logger.LogError("CreateShareForUserGroup: Incorrect path to shared folder: {0}", path);
                    return false;
                }

                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine))
                {
                    GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, userGroup);
                    if (groupPrincipal == null)
                    {
                        Logger.LogError("CreateShareForUserGroup: User group: {0} was not found. Unable to create share.", userGroup);
                        return false;                        
                    }
                }

                // The group name is translated to a SID, whose binary form is what the
                // Win32_Trustee SID property takes.
                SecurityIdentifier securityIdentifier = (SecurityIdentifier)new NTAccount(userGroup).Translate(typeof(SecurityIdentifier));

                // The buffer is sized by BinaryLength so GetBinaryForm can write the whole SID
                // starting at offset 0.
                byte[] sid = new byte[securityIdentifier.BinaryLength];
                securityIdentifier.GetBinaryForm(sid, 0);

                // trustee
                var trustee = new ManagementClass(new ManagementPath("Win32_Trustee"));

                trustee["SID"] = sid;

                // ace
                var dacl = new ManagementClass(new ManagementPath("Win32_Ace"));
                // With fullAccess the mask combines read, modify and write with the permission and
                // ownership rights. Otherwise only read, list, traverse and execute rights are
                // granted. These are share permissions, separate from the NTFS rules that the
                // full-control permission method writes on the folder.
                dacl["AccessMask"] = (FileSystemRights)(fullAccess ?
                    (uint)FileSystemRights.ReadAndExecute |
                    (uint)FileSystemRights.Modify |
                    (uint)FileSystemRights.Write |
                    (uint)(FileSystemRights.Synchronize |
                                FileSystemRights.CreateFiles |
                                FileSystemRights.AppendData |
                                FileSystemRights.CreateDirectories |
                                FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes |
                                FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes |
                                FileSystemRights.DeleteSubdirectoriesAndFiles |
                                FileSystemRights.Delete |
                                FileSystemRights.ReadPermissions |
                                FileSystemRights.ChangePermissions |
                                FileSystemRights.TakeOwnership)
                                : (uint)(FileSystemRights.ReadAndExecute |
                                         FileSystemRights.Synchronize |
                                         FileSystemRights.ListDirectory |
                                         FileSystemRights.ExecuteFile |
                                         FileSystemRights.Traverse |
                                         FileSystemRights.ReadExtendedAttributes |
                                         FileSystemRights.ReadAttributes |
                                         FileSystemRights.ReadPermissions));
                // No inheritance flags, since this entry goes into the share's own access list.
                dacl["AceFlags"] = AceFlags.None;
                dacl["AceType"] = AceType.AccessAllowed;
                dacl["Trustee"] = trustee;

                // security description
                var securityDescriptor = new ManagementClass(new ManagementPath("Win32_SecurityDescriptor"));
                securityDescriptor["ControlFlags"] = 4; // SE_DACL_PRESENT
                // The descriptor's access list contains just this group's entry.
                securityDescriptor["DACL"] = new[] { dacl };

                // create share
                uint createResult = Share.Create(securityDescriptor, shareDescription, (uint)ShareType.DiskDrive, shareName, null, path, 0);

                // The create call returns 0 on success; any other code is logged together with the
                // path, share name and access mode.
                if (createResult == 0)
                {
                    Logger.Log("CreateShareForBraneliaUsers: Folder '{0}' was shared as '{1}'.", path, shareName);
                    retVal = true;
                }
                else
                {
                    Logger.LogError("CreateShareForBraneliaUsers: Failed to share '{0}' as '{1}', fullAccess = {2}. Return code was {3}.", path, shareName, fullAccess, createResult);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("CreateShareForBraneliaUsers: {0}", e.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Finds an existing data share or returns the default path for a data folder
        /// </summary>
        public static string FindAndUpdateDataShare(bool useDefaultIfNoShareExisted)
        {
            // Returns the folder of the existing app data share. If there is none, it returns a
            // fixed default folder under the machine-wide application data folder when
            // useDefaultIfNoShareExisted is true, and null otherwise. The share lookup and the
            // fallback use separate try blocks, so a failing lookup still leads to the default.
            string resultFolder = null;

            try
            {
                Share appDataShare = FileSystemUtility.FindShare(AdminGuiFactory.AppDataShareName);
                if (appDataShare != null)
                {
                    resultFolder = appDataShare.Path0;
                    Logger.LogInfo("FindAndUpdateDataShare: Found existing share for '{0}'. Path: '{1}'", "BRANELIA Administration", resultFolder);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("FindAndUpdateDataShare error: {0}", e.ToString()));
            }
            
            try
            {
                // Share not available, use default path
                if (string.IsNullOrEmpty(resultFolder))
                {
                    // When the flag is false, the caller gets null and has to choose a folder
                    // itself.
                    if (useDefaultIfNoShareExisted)
                    {
                        // Default path on a client installation
                        resultFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        // The default path is ProgramData\BRANELIA\BRANELIA Administration, whatever
                        // the product is.
                        resultFolder = Path.Combine(resultFolder, "BRANELIA");
                        resultFolder = Path.Combine(resultFolder, "BRANELIA Administration");
                        Logger.LogInfo("FindAndUpdateDataShare: No existing share for BRANELIA Administration was found. Using default path: {0}", resultFolder);
                    }
                    else
                    {
                        Logger.LogInfo("FindAndUpdateDataShare: No existing share for BRANELIA Administration was found.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("FindAndUpdateDataShare: Unexpected exception: {0}", e.ToString());
            }

            // Null only when no share was found and no default was asked for, or when building the
            // default path threw.
            return resultFolder;
        }
    }
}
