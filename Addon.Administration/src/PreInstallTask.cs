/*
 * Prepares for installation. It clears earlier issues and the in-progress status. Outside
 * stand-alone mode it records the share state and, when needed, an installation backup together
 * with a registry flag for InstallTask to act on. On non-workstation installs with a recorded
 * original database folder, it copies user database files into the SQL Server data folder. It then
 * records the target path and renames the source folder with a _Backup suffix.
 */
using System;
using System.Linq;
using System.IO;

using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

using TeldaLin.Assist.Client.Utilities.Misc;

using Microsoft.Win32;

namespace Addon.Administration
{
	internal class PreInstallTask : AdministrationBaseTask
	{
		public override void Perform(Logger logger, GlobalState globalState)
		{
            GlobalState.Instance.Results.Issues.Clear();

			CommonTaskFunctions.DeleteConfigurationInProgress();

			InstalledType installType = CommonTaskFunctions.GetInstalledType();

			if (!StandAlone)
			{
				SystemUtility.UpdateRegOwnRegOrgValues();

				CommonTaskFunctions.WriteShareExistsToReg();

				// remove admin installation restore flag from registry if that exists
				if (CommonTaskFunctions.GetAdminInstBackup)
				{
					// A stale backup flag is removed first, so only a backup made in this run is
					// restored later by InstallTask.
					CommonTaskFunctions.DelAdminInstBackupFlagFromReg();
				}

				if (CommonTaskFunctions.IsInstallationBackupNeeded())
				{
					CommonTaskFunctions.WriteAdminInstBackupFlagToReg();
					CommonTaskFunctions.InstallationBackup();
				}

				string pathSource = MiscUtilities.GetDatabaseFilesOrgPath();
				Logger.LogInfo(string.Format("DatabaseFilesOrgPath: {0}", pathSource));

				if (installType != InstalledType.Workstation)
				{
					if (!string.IsNullOrEmpty(pathSource))
					{
						string pathTarget = Path.Combine(SqlServerUtility.GetSqlServerDataRoot(), "Data");
						Logger.LogInfo(string.Format("SqlDataRoot: {0}", pathTarget));

						if (!string.IsNullOrEmpty(pathSource))
						{
							Logger.LogInfo("Starting to restore database files");

							// Only top-level .mdf and .ldf files are taken, matched
							// case-insensitively. The master, model, msdb and tempdb system files
							// are skipped by substring match.
							var filesSource = Directory
								.EnumerateFiles(pathSource, "*.*", SearchOption.TopDirectoryOnly)
								.Where(s => s.ToLower().EndsWith(".mdf") || s.ToLower().EndsWith(".ldf"))
								.Where(s => !s.ToLower().Contains("master.mdf") && !s.ToLower().Contains("mastlog.ldf"))
								.Where(s => !s.ToLower().Contains("model.mdf") && !s.ToLower().Contains("modellog.ldf"))
								.Where(s => !s.ToLower().Contains("msdbdata.mdf") && !s.ToLower().Contains("msdblog.ldf"))
								.Where(s => !s.ToLower().Contains("tempdb.mdf") && !s.ToLower().Contains("templog.ldf"));

							int filesMoved = 0;

							try
							{
								foreach (string file in filesSource)
								{
									string target = Path.Combine(pathTarget, Path.GetFileName(file));

									// Files already present in the target are left untouched and
									// are not counted.
									if (!File.Exists(target))
									{
										File.Copy(file, target);

										filesMoved = filesMoved + 1;
									}
								}
							}
							catch (Exception exc)
							{
								Logger.LogError(string.Format("Exception while copying database files: {0}", exc.ToString()));
								// Files copied before the exception remain in the target folder
								// even though the count is reset.
								filesMoved = 0;
							}

							// The source folder is renamed only when at least one file was copied
							// and none failed, and the target path is recorded for InstallTask to
							// report.
							if (filesMoved > 0)
							{
								Logger.LogInfo(string.Format("Successfully copied {0} database files.", filesMoved));

								MiscUtilities.SetDatabaseFilesTargetPath(pathTarget);

								string pathBackup = pathSource + "_Backup";

								// For example, C:\OldData becomes C:\OldData_Backup.
								// Directory.Move throws IOException if a folder with that name
								// already exists.
								Directory.Move(pathSource, pathBackup);

								Logger.LogInfo(string.Format("Old database files moved to folder {0}", pathBackup));
							}
							else
							{
								Logger.LogInfo("No database files restored.");
							}
						}
					}
				}
			}
		}

		public override TaskType TaskType
		{
			get { return TaskType.PreInstall; }
		}
	}
}
