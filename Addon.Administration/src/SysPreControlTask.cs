/*
 * Runs a pre-install step that backs up the databases of a named local SQL Server instance when
 * its major version is 12 and the backup check allows it, reporting through the database section.
 * PerformInstall is static and takes the task whose status it sets, so it can run under any
 * BaseTask. Perform calls it with itself after InitTask succeeds and only logs the outcome. Backup
 * failure is shown by status and an issue, not by the returned value.
 */
using System;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Core;

namespace Addon.Administration
{
    class SysPreControlTask : AdministrationBaseTask
    {
        /// <summary>
        /// Perform logs these by name through ToString, so renaming a member changes the log text.
        /// </summary>
        public enum SysPreControlReturnTypes
        {
            SysPreControl_Success             = 0,
            SysPreControl_UnknownError        = 1,
            SysPreControl_UnsupportedOs       = 2,
            SysPreControl_PendingReboot       = 3,
            SysPreControl_UnsupportedSqlEdition = 4,
            SysPreControl_InvalidDatabaseInstance = 5,
            SysPreControl_UserEqualsMachineName = 6,
            SysPreControl_InvalidSqlServerVersion = 7,
        }

        public override TaskType TaskType
        {
            get { return TaskType.SysPreControl; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            if (CommonTaskFunctions.InitTask() == false)
                return;

            try
            {
                SysPreControlReturnTypes returnTypes = PerformInstall(this);

                if (returnTypes == SysPreControlReturnTypes.SysPreControl_Success)
                {
                    Logger.LogInfo("SysPreControl returned {0}", returnTypes.ToString());
                }
                else
                {
                    Logger.LogError("SysPreControl returned {0}", returnTypes.ToString());
                }

            }
            catch (Exception other)
            {
                Logger.LogError("Exception during sysprecontrol.\n{0}", other.ToString());
                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.UnexplainedError, 104));
            }
        }

        public static SysPreControlReturnTypes PerformInstall(BaseTask task)
        {
            // The result is Success unless an exception occurs; the catch is the only place it
            // changes, so a skipped or failed backup still returns Success.
            var result = SysPreControlReturnTypes.SysPreControl_Success;
            try
            {
                // If there is no local instance, the version is not 12 or the backup is skipped,
                // the section is left inProgress.
                task.SetStatus(AdminGuiFactory.SectionDatabase, StatusTypes.inProgress);

                //Backup Database
                if (SqlServerUtility.LocalInstanceExists("GALBEMEX"))
                {
                    var serverVersionNumber = MiscUtilities.GetSQLServer("GALBEMEX").Information.Version.Major;

                    if (serverVersionNumber == 12)
                    {
                        SystemUtility.GetOSVersionInfo();
                        Logger.LogInfo("Starting SQL Server backup");
                        if (CommonTaskFunctions.CheckShouldDatabaseBackupRun())
                        {
                            // The folder name appends the current local time as yyyy-MM-dd HHmmss
                            // under a fixed folder in common application data; the time part has
                            // no colons, which Windows file names forbid.
                            string backupRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Galbemex database backup\" + DateTime.Now.ToString("yyyy-MM-dd HHmmss");
                            if (SqlServerUtility.BackupAllDatabases(MiscUtilities.GetSQLServer(), backupRootFolder))
                            {
                                task.SetStatus(AdminGuiFactory.SectionDatabase, StatusTypes.ok);
                                Logger.Log("Databases was successfully backuped to folder: {0}.", backupRootFolder);
                            }
                            else
                            {
                                task.SetStatus(AdminGuiFactory.SectionDatabase, StatusTypes.error);
                                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.DatabaseBackupError, 20));
                                Logger.LogError("Backup of databases failed.");
                            }
                        }
                        else
                        {
                            Logger.LogWarning("Skipping database backup.");
                        }
                    }
                }
            }
            catch (Exception other)
            {
                // Any exception, including one from the instance checks, is logged and turned into
                // UnknownError; no issue is added here, unlike in Perform's own catch.
                Logger.LogError("Exception during configuration.\n{0}", other.ToString());
                result = SysPreControlReturnTypes.SysPreControl_UnknownError;
            }

            return result;
        }
    }
}
