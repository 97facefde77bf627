/*
 * Repairs by rerunning InstallTask.PerformInstall on this task once InitTask succeeds.
 * PerformInstall skips the permission and share step when GetXSqlFromReg is set, so that step is
 * done here afterwards. Server and OldAccounting get the group permissions, and the share is
 * configured for any type. Exceptions become an UnexplainedError issue with code 105, as in
 * InstallTask.
 */
using System;

using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.Misc;

namespace Addon.Administration
{
	internal class RepairTask : AdministrationBaseTask
	{
		public override void Perform(Logger logger, GlobalState globalState)
		{
			// Unlike InstallTask, InitTask is called here before the StandAlone check, so it also
			// runs in stand-alone mode.
			if (!CommonTaskFunctions.InitTask())
			{
				return;
			}

			if (!StandAlone)
			{
				try
				{
					InstallTask.PerformInstall(this);

					if (CommonTaskFunctions.GetXSqlFromReg)
					{
						InstalledType installType = CommonTaskFunctions.GetInstalledType();

						if ((installType == InstalledType.OldAccounting) || (installType == InstalledType.Server))
						{
                            var bSuccessSetPermSPCSuser = CommonTaskFunctions.SetPermissonsForBraneliaUsers(CommonTaskFunctions.GetCommonAppPathFromReg, "BraneliaUsers");
                            if (!bSuccessSetPermSPCSuser)
                            {
                                Logger.LogError("ConfigureAppDataShare: SetPermissionsForBraneliaUsers failed.");
                                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.FailedShareError, 0));
                            }
                        }

						CommonTaskFunctions.ConfigureAppDataShare(installType);
					}
				}
				catch (Exception exc)
				{
                    Logger.LogError("Exception during repair: {0}", exc.ToString());
                    
					GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(
						AdminIssueFactory.AdminIssueType.UnexplainedError,
						105));
				}
			}
		}

		public override TaskType TaskType
		{
			get { return TaskType.Repair; }
		}
	}
}
