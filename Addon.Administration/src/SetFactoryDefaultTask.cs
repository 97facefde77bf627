/*
 * Restores default access on the product's data folder and, for two variants, recreates the
 * network share that points at it, reporting progress in the settings section. Perform runs only
 * when InitTask succeeds and only outside stand-alone mode. It reads the data path from the
 * registry, prunes the folder's access rules, re-grants the user group, then finds the share on
 * that folder, deletes it and creates it again under the same name. Failures add issues and set
 * the section to error, and a failed group grant returns before the share step.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace Addon.Administration
{
    class SetFactoryDefaultTask : AdministrationBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.SetFactoryDefault; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            if (CommonTaskFunctions.InitTask() == false)
                return;

            try
            {
                // In stand-alone mode nothing is done and no status is set.
                if (StandAlone == false)
                {
                    // Resets the section, then marks it running; it is set to its final value at
                    // the end of this block.
                    SetStatus(AdminGuiFactory.SectionSettings, StatusTypes.notStarted);
                    SetStatus(AdminGuiFactory.SectionSettings, StatusTypes.inProgress);

                    string unusedStr = "";
                    string dataPath = "";
                    StatusTypes sectionStatus = StatusTypes.ok;

                    // Only the fourth output, the data folder, is used; the first three share one
                    // throwaway variable.
                    GetRegistryPaths(ref unusedStr, ref unusedStr, ref unusedStr, ref dataPath);

                    //Remove "\" at the end of string 
                    if (dataPath.EndsWith("\\"))
                        dataPath = dataPath.Remove(dataPath.Length - 1);

                    if (Directory.Exists(dataPath))
                    {
                        DirectorySecurity ds = Directory.GetAccessControl(dataPath);

                        // Inherited and explicit rules are both enumerated; any rule whose rights
                        // do not include FullControl is dropped, and the result is written back.
                        foreach (FileSystemAccessRule fsar in ds.GetAccessRules(true, true, typeof(NTAccount)))
                        {
                            FileSystemRights rights = fsar.FileSystemRights;
                            // Rights are matched by their enum text, so a rule shown as
                            // "ReadAndExecute, Synchronize" lacks FullControl and is removed,
                            // while a FullControl rule keeps it and stays.
                            if (rights.ToString().Contains("FullControl") == false)
                                ds.RemoveAccessRule(fsar);
                        }
                        // The pruned rules are written back before the group is re-granted, so the
                        // grant is applied to the reduced list.
                        Directory.SetAccessControl(dataPath, ds);

                        //Reset the permissions for BraneliaUsers
                        if (CommonTaskFunctions.SetPermissonsForBraneliaUsers(dataPath, "BraneliaUsers") == false)
                        {
                            // On a failed grant the task stops here, so the share is not
                            // recreated.
                            GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.RestoreFailedAccesPermissionError));
                            SetStatus(AdminGuiFactory.SectionSettings, StatusTypes.error);
                            return;
                        }
                    }
                    else
                    {
                        GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.RestoreFailedDirNotExistError));
                        SetStatus(AdminGuiFactory.SectionSettings, StatusTypes.error);
                        // A missing folder does not stop the task; the share step still runs with
                        // the same path and the final status stays error.
                        sectionStatus = StatusTypes.error;
                        Logger.LogInfo("RestoreFaliledDirNotExistError path: {0}", dataPath);
                    }

                    //Following items are only relevant for the advanced and club variant

                    if (Variant == AdmVariant.Administration || Variant == AdmVariant.Forening)
                    {
                        //Recreate shared folder
                        ROOT.CIMV2.Win32.Share shareToDelete = null;
                        foreach (ROOT.CIMV2.Win32.Share share in ROOT.CIMV2.Win32.Share.GetInstances())
                        {
                            // Compared case-insensitively, as Windows paths are; the trailing
                            // backslash removed above lets a registry value D:\Data\ match a share
                            // recorded as D:\Data.
                            if (share.Path0.Equals(dataPath, StringComparison.OrdinalIgnoreCase))
                            {
                                shareToDelete = share;
                                // Only the first matching share is recreated.
                                break;
                            }
                        }

                        // With no share on the folder, nothing is created.
                        if (shareToDelete != null)
                        {
                            // The name is read before deletion so the new share keeps it.
                            string shareName = shareToDelete.Name;
                            FileSystemUtility.DeleteShare(shareToDelete);

                            if (CommonTaskFunctions.CreateShareForUserGroup("BraneliaUsers", shareName, "Share created by Galbemex BRANELIA", dataPath, true) == false)
                            {
                                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.RestoreFailedShareError));
                                SetStatus(AdminGuiFactory.SectionSettings, StatusTypes.error);
                                sectionStatus = StatusTypes.error;
                            }
                        }
                    }

                    // A missing data folder or a failed share leaves the section in error.
                    SetStatus(AdminGuiFactory.SectionSettings, sectionStatus);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Exception in SetFactoryDefault: {0}", e.ToString());
                // The exception is logged and turned into an issue, not rethrown, so callers see
                // the failure only through the issue list.
                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.UnexplainedError, 106));
            }
        }
    }
}
