/*
 * Applies a new common application folder, passed on the command line as common=, by writing the
 * new paths into the program's App Paths registry key, then runs the shared post-change checks. A
 * registry failure marks the change step Failed and returns before the checks. A missing folder or
 * parent folder only adds an issue, and the run still completes with checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using System.IO;
using TeldaLin.Assist.Client.Utilities.Misc;

namespace Addon.Administration
{
    internal class ModifyTask : AdministrationBaseTask
    {
        public override void Perform(Logger logger, GlobalState globalState)
        {
            // Issues from earlier runs are cleared, so only this run's issues are reported.
            GlobalState.Instance.Results.Issues.Clear();

            if (!StandAlone)
            {
				// Delete previous installation status.
				CommonTaskFunctions.DeleteConfigurationInProgress();

				SetStatus("Ändrar installationen", StatusTypes.NotStarted);
				SetStatus("Kontrollerar installationen", StatusTypes.NotStarted);

				SetStatus("Ändrar installationen", StatusTypes.InProgress);

				InstalledType installType = CommonTaskFunctions.GetInstalledType();

				// The key is found in a lower-cased copy but the value is cut from the original
				// command line, keeping the path's casing. This relies on both strings having the
				// same length, so the index lines up.
				string commandLine = Environment.CommandLine.ToLower();

				if (commandLine.Contains("common="))
				{
					int index = commandLine.IndexOf("common=");
					// Everything after the 7-character key up to the end of the command line is
					// taken. For example, common="C:\Data\Common" becomes C:\Data\Common\ after
					// stripping the quotes and adding the trailing backslash.
					var commonAppPath = Environment.CommandLine.Substring(index + 7);

					if (commonAppPath.StartsWith("\""))
						commonAppPath = commonAppPath.Remove(0, 1);
					if (commonAppPath.EndsWith("\""))
						commonAppPath = commonAppPath.Remove(commonAppPath.Length - 1);
					if (!commonAppPath.EndsWith(@"\"))
						commonAppPath = commonAppPath + @"\";

					// Dropping the trailing backslash first makes GetDirectoryName return the
					// parent folder, e.g. C:\Data\Common\ gives C:\Data.
					string commonAppDir = Path.GetDirectoryName(commonAppPath.Remove(commonAppPath.Length - 1));

					if (Directory.Exists(commonAppPath))
					{
						if (Directory.Exists(commonAppDir))
						{
							if (!commonAppDir.EndsWith(@"\")) commonAppDir += @"\";

							string fileName = GetExeFileName();
							string appPaths = @"Microsoft\Windows\CurrentVersion\App Paths\";

							try
							{
								// The key is opened writable in the 32-bit software view. If it is
								// missing, the call returns null and the paths are left unchanged
								// without an issue.
								RegistryKey BRANELIAKey = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(appPaths + fileName, true);

								if (BRANELIAKey != null)
								{
									bool updateAdmIni = false;

									try
									{
										// For Server and OldAccounting only, AdmIni is repointed
										// to the parent folder when its current value is not an
										// existing directory. A read error is logged and leaves
										// AdmIni alone.
										if (installType == InstalledType.Server || installType == InstalledType.OldAccounting)
										{
											// Is "AdmIni" really set (for servers)?

											if (!Directory.Exists((string)BRANELIAKey.GetValue("AdmIni")))
												updateAdmIni = true;
										}
									}
									catch (Exception exc)
									{
										Logger.LogInfo("Error reading from registry (App Paths).\n{0}", exc.ToString());
									}

									try
									{
										BRANELIAKey.SetValue("CommonFiles", commonAppPath);
										BRANELIAKey.SetValue("CommonApp", commonAppDir);

										if (updateAdmIni)
											BRANELIAKey.SetValue("AdmIni", commonAppDir);

										BRANELIAKey.SetValue("modified", 1, RegistryValueKind.DWord);
										BRANELIAKey.Close();
									}
									catch (Exception exc)
									{
										Logger.LogInfo("Error writing to registry (App Paths).\n{0}", exc.ToString());
										BRANELIAKey.Close();
										// Codes distinguish the cases: 0 is a failed value write,
										// 1 a failure opening the key, 2 a missing parent folder,
										// 3 a missing folder.
										GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.ModifyWriteRegistryError, 0));
										SetStatus("Ändrar installationen", StatusTypes.Failed);
										return;
									}

									if (updateAdmIni)
									{
										string iniFileName = "";

										switch (Variant)
										{
											case AdmVariant.Administration:
												iniFileName = "spcsadm.ini";
												break;
											case AdmVariant.Fakturering:
												iniFileName = "spcsfkt.ini";
												break;
											case AdmVariant.Forening:
												iniFileName = "spcsfor.ini";
												break;
										}

										// After AdmIni is repointed, the ADMPath entry is cleared
										// in the variant's ini file in the new parent folder.
										_WritePrivateProfileString("Prog", "ADMPath", "", Path.Combine(commonAppDir, iniFileName));
									}
								}
							}
							catch (Exception exc)
							{
								Logger.LogInfo("Error writing to registry (App Paths).\n{0}", exc.ToString());
								GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.ModifyWriteRegistryError, 1));
								SetStatus("Ändrar installationen", StatusTypes.Failed);
								return;
							}
						}
						else
						{
							GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.ModifyWriteRegistryError, 2));
						}
					}
					else
					{
						GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.ModifyWriteRegistryError, 3));
					}
				}

				SetStatus("Ändrar installationen", StatusTypes.Completed);
				SetStatus("Kontrollerar installationen", StatusTypes.InProgress);

				// Perform some checks after modification
				CommonPerformChecks();

				SetStatus("Kontrollerar installationen", StatusTypes.Completed);
            }
        }

		public override TaskType TaskType
		{
			get { return TaskType.Modify; }
		}
    }

}
