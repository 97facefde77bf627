/*
 * Collects diagnostic data into the shared support file after the user approves, reporting three
 * status sections in turn: base data, log files and settings. Perform clears old issues and the
 * configuration-in-progress marker, asks for consent, initializes the support file, then adds
 * registry keys, event logs, variant-specific log and ini files, and folder listings. Folder paths
 * come from the registry and a where-is lookup and are passed through ListFolderContent, and the
 * current-user update branch is walked by the AddKeyRecursive pair. Declining consent ends with an
 * error status and an issue, and any exception becomes a support-file issue.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using TeldaLin.Assist.Core.SupportFile;

namespace Addon.Administration
{
    class SupportTask : AdministrationBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.SupportFile; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            // Clears issues from earlier runs so the result lists only this run's problems.
            GlobalState.Instance.Results.Issues.Clear();
            CommonTaskFunctions.DeleteConfigurationInProgress();
            try
            {
                // All three sections start as notStarted; each then goes to inProgress and ok in
                // this order, with Waiter Start and Wait calls bracketing each step.
                SetStatus(AdminGuiFactory.SectionSupportBaseData, StatusTypes.notStarted);
                SetStatus(AdminGuiFactory.SectionSupportLogfiles, StatusTypes.notStarted);
                SetStatus(AdminGuiFactory.SectionSupportSettings, StatusTypes.notStarted);
                Waiter waiter = new Waiter();
                waiter.Start();
                SetStatus(AdminGuiFactory.SectionSupportBaseData, StatusTypes.inProgress);
                // The message text holds the two characters backslash and n, which are turned into
                // real line breaks here.
                string msg = AdminGuiFactory.DataCollectionApprovalMessage.Replace("\\n", "\n");
                DialogResult approval;
                // A temporary topmost form owns the dialog so it appears above other windows, and
                // it is disposed as soon as the user answers.
                using (Form owner = new Form() { TopMost = true })
                {
                    approval = MessageBox.Show(owner, msg, GlobalState.Instance.ProductTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0x40000);
                }
                // Only Cancel aborts; closing an OK and Cancel box with its close button also
                // returns Cancel, so that counts as refusal too.
                if (approval == DialogResult.Cancel)
                {
                    Logger.LogInfo("Data collection not approved by user. Support file creation aborted.");
                    SetStatus(AdminGuiFactory.SectionSupportBaseData, StatusTypes.error);
                    GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.DataCollectionDisapproved, 8));
                    return;
                }

                // Initialize is called once, after consent and before any Add call.
                GlobalState.Instance.SupportFile.Initialize();

                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\Shell Folders");
                GlobalState.Instance.SupportFile.AddKey(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");

                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\LanmanServer");
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\LanmanWorkstation");
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\mrxsmb");
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\mrxsmb10");
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\mrxsmb20");

                GlobalState.Instance.SupportFile.AddKey(Registry.CurrentUser, @"Control Panel\International"); 
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Policies\System"); 
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"); 
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print");
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Print");

                GlobalState.Instance.SupportFile.AddEventLogs(10);

                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\RenvaFen");
                GlobalState.Instance.SupportFile.AddKey(Registry.CurrentUser, @"SOFTWARE\RenvaFen");
                GlobalState.Instance.SupportFile.AddKey(Registry.CurrentUser, @"SOFTWARE\Galbemex Branelia");

                // Installer keys are addressed by appending this product's upgrade and product
                // codes to the base paths.
                GlobalState.Instance.SupportFile.AddKey(Registry.ClassesRoot, @"Installer\UpgradeCodes\" + GetUpgradeCode());
                GlobalState.Instance.SupportFile.AddKey(Registry.ClassesRoot, @"Installer\Products\" + GetProductCode());

                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\" + GetUpgradeCode());
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + GetExeFileName());

                // The Windows folder is taken as the parent of the system folder, e.g.
                // C:\Windows\System32 gives C:\Windows; it is reused later for the variant ini
                // file.
                string windowsFolder = Path.GetDirectoryName(Environment.SystemDirectory);
                GlobalState.Instance.SupportFile.AddFiles(windowsFolder, "kundkort.ini");
                // Update settings are added from both the 32-bit redirected branch and the native
                // branch, and the current-user branch is added with all its subkeys.
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\Galbemex Branelia\Galbemex Update");
                GlobalState.Instance.SupportFile.AddKey(Registry.LocalMachine, @"SOFTWARE\Galbemex Branelia\Galbemex Update");
                AddKeyRecursive(Registry.CurrentUser, @"SOFTWARE\Galbemex Branelia\Galbemex Update");

                // The base-data section is set to ok only after all these calls return, between
                // Wait calls of 5000 and 1000.
                waiter.Wait(5000);
                waiter.Start();
                SetStatus(AdminGuiFactory.SectionSupportBaseData, StatusTypes.ok);
                waiter.Wait(1000);

                waiter.Start();
                SetStatus(AdminGuiFactory.SectionSupportLogfiles, StatusTypes.inProgress);
                // Log patterns are searched in the temp folder; Unknown adds none, and Fakturering
                // takes an exact Fakturer.log with no wildcard.
                switch(Variant)
                {
                    case AdmVariant.Administration:
                        GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "Adm*.log");
                        GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "ValneRa Galbemex Administration*.log");
                        break;
                    case AdmVariant.Fakturering:
                        GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "Fakturer.log");
                        GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "ValneRa Galbemex Fakturering*.log");
                        break;
                    case AdmVariant.Forening:
                        GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "For*.log");
                        GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "ValneRa Galbemex Förening*.log");
                        break;
                }
                waiter.Wait(5000);
                waiter.Start();
                SetStatus(AdminGuiFactory.SectionSupportLogfiles, StatusTypes.ok);
                waiter.Wait(1000);

                waiter.Start();
                SetStatus(AdminGuiFactory.SectionSupportSettings, StatusTypes.inProgress);
                string programFilesPath = "";
                string commonFilesPath = "";
                string iniPath = "";
                string dataPath = "";

                // Outputs come back as ini, program files, common files and data paths, while
                // ListFolderContent takes program files, common files and ini, so the arguments
                // are reordered; the data path is not used here.
                GetRegistryPaths(ref iniPath, ref programFilesPath, ref commonFilesPath, ref dataPath);
                ListFolderContent(programFilesPath, commonFilesPath, iniPath);

                // Where-is paths and .out files are gathered only outside stand-alone mode.
                if (StandAlone == false)
                {
                    string braneliaFilesPath = "";
                    string locBackupPath = "";
                    string braneliaDataPath = "";

                    // The waiter is passed by reference so the lookup works with the same
                    // instance.
                    GetWhereIsPaths(ref braneliaDataPath, ref braneliaFilesPath, ref locBackupPath, ref waiter);

                    waiter.Start();
                    // The backup path fills the common-files slot, so the common-files patterns
                    // and listing are applied to the backup folder.
                    ListFolderContent(braneliaFilesPath, locBackupPath,  braneliaDataPath);
                    waiter.Wait(3000);

                    waiter.Start();
                    switch(Variant)
                    {
                        case AdmVariant.Administration:
                            GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "adm*.out");
                            break;
                        case AdmVariant.Fakturering:
                            GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "fkt*.out");
                            break;
                        case AdmVariant.Forening:
                            GlobalState.Instance.SupportFile.AddFiles(Path.GetTempPath(), "for*.out");
                            break;
                    }
                }

                // For Unknown the subfolder stays empty and Path.Combine returns the bare Program
                // Files and common application data folders, so those whole folders are listed.
                string subFolder = "";

                switch(Variant)
                {
                    case AdmVariant.Administration:
                        subFolder = @"BRANELIA\BRANELIA Administration";
                        break;
                    case AdmVariant.Fakturering:
                        subFolder = @"BRANELIA\Galbemex BRANELIA Fakturering";
                        break;
                    case AdmVariant.Forening:
                        subFolder = @"BRANELIA\BRANELIA Förening";
                        break;
                }

                var productFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), subFolder);
                var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), subFolder);
                // The common files live in a subfolder of the variant's data folder.
                var commonFilesFolder = Path.Combine(dataFolder, "Gemensamma Filer");

                // The product folder takes the program-files slot and the data folder the ini
                // slot, so the data folder's ini and log files and its Company Path entry are
                // read.
                ListFolderContent(productFolder, commonFilesFolder, dataFolder);
                waiter.Wait(5000);

                // The variant's ini file is taken from the Windows folder computed earlier;
                // Unknown adds none.
                switch(Variant)
                {
                    case AdmVariant.Administration:
                        GlobalState.Instance.SupportFile.AddFiles(windowsFolder, "spcsadm.ini");
                        break;
                    case AdmVariant.Fakturering:
                        GlobalState.Instance.SupportFile.AddFiles(windowsFolder, "spcsfkt.ini");
                        break;
                    case AdmVariant.Forening:
                        GlobalState.Instance.SupportFile.AddFiles(windowsFolder, "spcsfor.ini");
                        break;
                }

                waiter.Start();
                SetStatus(AdminGuiFactory.SectionSupportSettings, StatusTypes.ok);
                waiter.Wait(1000);
            }
            catch (Exception e)
            {
                // Any exception is logged with its full text and reported as one support-file
                // issue.
                Logger.LogError("Exception during support file creation.\n{0}", e.ToString());
                BaseIssue issue = AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.CreateSupportFileError);
                GlobalState.Instance.Results.Issues.Add(issue);
            }
        }

        /// <summary>
        /// Adds files and listings for up to three folders; an empty path skips its group, and each
        /// group uses its own file patterns.
        /// </summary>
        protected void ListFolderContent(String programFilesPath, String commonFilesPath, String iniPath)
        {
            if (iniPath.Length > 0)
            {
                GlobalState.Instance.SupportFile.AddFiles(iniPath, "*.ini");
                GlobalState.Instance.SupportFile.AddFiles(iniPath, "*.log");
                GlobalState.Instance.SupportFile.AddDirectory(iniPath);
                // The product ini may hold a Path value in its Company section; a missing file or
                // value skips this step, because the default is empty.
                string FileWithDataPath = Path.Combine(iniPath, GetIniFileName());
                if (File.Exists(FileWithDataPath))
                {
                    String DirPath = AdministrationBaseTask._GetPrivateProfileString("Company", "Path", "", 512, FileWithDataPath); // backslash at end
                    if (DirPath.Length > 0 && Directory.Exists(DirPath))
                    {
                        // GetDirectoryName only drops a trailing backslash, so the value
                        // C:\Data\Co1\ lists C:\Data\Co1 itself; a value without the backslash
                        // would list its parent.
                        String ParentDirPath = System.IO.Path.GetDirectoryName(DirPath);
                        GlobalState.Instance.SupportFile.AddDirectory(ParentDirPath);
                    }
                }
            }

            if (commonFilesPath.Length > 0)
            {
                GlobalState.Instance.SupportFile.AddFiles(commonFilesPath, "*.ini");
                GlobalState.Instance.SupportFile.AddFiles(commonFilesPath, "*.ipa");
                GlobalState.Instance.SupportFile.AddFiles(commonFilesPath, "DynamicMenu.xml");
                GlobalState.Instance.SupportFile.AddFiles(commonFilesPath, "SafLog.skv");
                GlobalState.Instance.SupportFile.AddDirectory(commonFilesPath);
            }

            if (programFilesPath.Length > 0)
            {
                // The configuration file is looked for in Tools\Configuration under the
                // program-files path, while the listing covers the program-files path itself.
                string subPath = Path.Combine(Path.Combine(programFilesPath, "Tools"), "Configuration");
                GlobalState.Instance.SupportFile.AddFiles(subPath, "ValneRa.exe.config");
                GlobalState.Instance.SupportFile.AddDirectory(programFilesPath);
            }
        }

        /// <summary>
        /// Opens the named branch under the current-user hive and walks it; any exception, such as
        /// from a missing branch, is logged so support file creation continues.
        /// </summary>
        protected void AddKeyRecursive(RegistryKey key, String subKeyName)
        {
            try
            {
                RegistryKey keyToAdd = Registry.CurrentUser.OpenSubKey(subKeyName);
                AddKeyRecursive(keyToAdd);
                keyToAdd.Close();
            }
            catch (Exception exc)
            {
                Logger.LogError(String.Format("AddKeyRecursive(RegistryKey, string) exception: {0}", exc.ToString()));
            }
        }

        /// <summary>
        /// Adds the key, then descends depth-first into each subkey and closes it after its
        /// subtree; a failing subkey is logged and its siblings are still visited. The key passed
        /// in is left for the caller to close.
        /// </summary>
        protected void AddKeyRecursive(RegistryKey key)
        {
            GlobalState.Instance.SupportFile.AddKey(key);

            foreach (string name in key.GetSubKeyNames())
            {
                try
                {
                    RegistryKey subKey = key.OpenSubKey(name);
                    AddKeyRecursive(subKey);
                    subKey.Close();
                }
                catch (Exception exc)
                {
                    Logger.LogError(String.Format("AddKeyRecursive(RegistryKey) exception: {0}", exc.ToString()));
                }
            }
        }
    }
}
