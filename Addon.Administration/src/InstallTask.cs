/*
 * Runs the install-time configuration. Perform initializes the task and hands itself to
 * PerformInstall, which works through five status steps in a fixed order: basic settings,
 * database, network, file access and checks. Each step is first set to NotStarted and later to
 * InProgress, Completed or Skipped. Which steps do real work depends on the install type read at
 * the start and on the GetXSqlFromReg flag. ConnectToDatabase and SetWinSize pick a
 * variant-specific database name or ini file from the task's Variant and its registry paths.
 * PerformInstall is static and takes any AdministrationBaseTask, so RepairTask reuses it. Its
 * exceptions propagate to the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Security.Principal;

using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Client.Utilities;

using SMO = Microsoft.SqlServer.Management.Smo;


namespace Addon.Administration
{
    internal class InstallTask : AdministrationBaseTask
    {
        /// <summary>
        /// Does nothing in stand-alone mode or when InitTask returns false. Any exception from
        /// PerformInstall is logged and recorded as an UnexplainedError issue with code 105, so it
        /// does not propagate out of Perform.
        /// </summary>
        public override void Perform(Logger logger, GlobalState globalState)
        {
            if (!StandAlone)
            {
                if (!CommonTaskFunctions.InitTask())
                {
                    return;
                }

                try
                {
                    InstallTask.PerformInstall(this);
                }
                catch (Exception exc)
                {
                    Logger.LogError("Exception during install: {0}", exc.ToString());

					GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(
						AdminIssueFactory.AdminIssueType.UnexplainedError,
						105));
                }
            }
        }

		public override TaskType TaskType
		{
			get { return TaskType.Install; }
		}

		#region Static Misc Methods

        /// <summary>
        /// Only the second registry path, the common app path, is used; the single ignore variable
        /// absorbs the other three. Both library paths are built by plain concatenation, so that
        /// path must already end with a separator. The database name is chosen from the task's
        /// Variant.
        /// </summary>
        public static void ConnectToDatabase(AdministrationBaseTask task)
        {
            string database = String.Empty;
            string commonAppPath = "";
            string ignore = "";

            task.GetRegistryPaths(ref ignore, ref commonAppPath, ref ignore, ref ignore);

            string dataAccessLibrary = commonAppPath + "SafSQLProcedures.dll";
            string whDbAccessLibrary = commonAppPath + "SafWinHelper.dll";

            switch (task.Variant)
            {
                case AdmVariant.Administration:
                    database = "SPCSADM_COMMON";
                    break;
                case AdmVariant.Fakturering:
                    database = "SPCSFKT_COMMON";
                    break;
                case AdmVariant.Forening:
                    database = "SPCSFOR_COMMON";
                    break;
            }

			DatabaseHelper.ConnectToDatabase(dataAccessLibrary, database, whDbAccessLibrary);
        }

		/// <summary>
		/// Makes the application start maximized by writing to the variant's ini file in the
		/// install directory. Nothing happens if that directory does not exist or the Variant
		/// matches none of the three cases.
		/// </summary>
		public static void SetWinSize(AdministrationBaseTask task)
		{
			string installDir = "", ignore = "";
			task.GetRegistryPaths(ref installDir, ref ignore, ref ignore, ref ignore);

			if (Directory.Exists(installDir))
			{
				string iniFileName = "";

				switch (task.Variant)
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

				if (iniFileName != "")
				{
					string fullIniPath = Path.Combine(installDir, iniFileName);

					// The value is read with an empty default and a 16-character buffer, so a
					// missing key or file compares unequal to Y and the values are written.
					// Writing WMax=Y first means later calls leave the WinSize values alone.
					if (_GetPrivateProfileString("InstallSet", "WMax", "", 16, fullIniPath) != "Y") // If not already applied
					{
						_WritePrivateProfileString("InstallSet", "WMax", "Y", fullIniPath);
						_WritePrivateProfileString("WinSize", "MaximizedApp", "1", fullIniPath);
						_WritePrivateProfileString("WinSize", "MaximizedDoc", "1", fullIniPath);
					}
				}
			}
		}

        #endregion

        #region PerformInstall

        /// <summary>
        /// The install type is read once and reused by every step below. All five status entries
        /// are registered as NotStarted before any step starts, so each entry exists before the
        /// first one changes.
        /// </summary>
        public static void PerformInstall(AdministrationBaseTask task)
        {
			InstalledType installType = CommonTaskFunctions.GetInstalledType();

			// Delete previous installation status.
			CommonTaskFunctions.DeleteConfigurationInProgress();

			task.SetStatus("Konfigurerar grundinställningar",   StatusTypes.NotStarted);
			task.SetStatus("Konfigurerar databasen",               StatusTypes.NotStarted);
			task.SetStatus("Konfigurerar nätverket",               StatusTypes.NotStarted);
			task.SetStatus("Konfigurerar filåtkomst",              StatusTypes.NotStarted);
			task.SetStatus("Kontrollerar installationen",                   StatusTypes.NotStarted);

			task.SetStatus("Konfigurerar grundinställningar", StatusTypes.InProgress);

			// ------------ Steg 1 --------------
			// Lägg in important value i registret för IpcSafServer för att
			// visa vilken typ av installation det är ("Server", "Workstation"
			CommonTaskFunctions.DelShareExistsFromReg();
			CommonTaskFunctions.SetInstalledTypeInRegistry(installType);
			CommonTaskFunctions.AllowPublicSSO(installType);

			task.SetStatus("Konfigurerar grundinställningar", StatusTypes.Completed);
			task.SetStatus("Konfigurerar databasen", StatusTypes.InProgress);

			// Check if the user group exists.
            var UsergroupExists = CommonTaskFunctions.UserGroupExists("BraneliaUsers");

            // --------- Steg 2 ---------
			if (!CommonTaskFunctions.GetXSqlFromReg)
            {
				// Only Server and OldAccounting installs configure the local database. Any other
				// type, or a set GetXSqlFromReg flag, marks the database step Skipped.
				if ((installType == InstalledType.Server) || (installType == InstalledType.OldAccounting))
				{
					ConnectToDatabase(task);


                    // UsergroupExists was captured before ConnectToDatabase. If the group was
                    // absent then and exists now, a reboot is requested, so this comparison must
                    // stay on either side of that call.
                    if (!UsergroupExists)
                    {
                        if (CommonTaskFunctions.UserGroupExists("BraneliaUsers"))
                        {
                            GlobalState.Instance.RequestReboot = true;
                        }
                    }

                    // A failed restore is logged as a warning and recorded as an issue but does
                    // not stop the install. Only after a successful restore is the database repair
                    // run, reporting through this same task.
                    if (!DatabaseHelper.RestoreOvnBolDatabases())
                    {
                        GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.RestoreOvnbolDatabasesFail,1));
                        Logger.LogWarning("Failed to instal Ovnbol databases"); // Not fatal to installation, no need of error
                    }
                    else
                    {
                        Logger.LogInfo("Restored ovnbol databases. Starting repair of the databases.");
                        RepairDatabaseTask.PerformInstall(task);
                    }

					// Whatever status ConfigureDatabaseInstance returns is written straight to the
					// database step, so the step can end in a state other than Completed.
					var retval = DatabaseHelper.ConfigureDatabaseInstance();
					Logger.Log(
						string.Format("Konfigurerar databasen avslutades med status: {0}", retval.ToString()));
					task.SetStatus("Konfigurerar databasen", retval);

					if (retval == StatusTypes.Completed)
					{
						string pathTarget = MiscUtilities.GetDatabaseFilesTargetPath();
						Logger.LogInfo(string.Format("Regsitry value DatabaseTargetPath: {0}", pathTarget));

						string pathSource = MiscUtilities.GetDatabaseFilesOrgPath();
						Logger.LogInfo(string.Format("Registry value DatabaseFilesOrgPath: {0}", pathSource));

						// Both values are set only when PreInstallTask copied database files into
						// the SQL data folder and recorded the target; that move is then reported
						// as a DatabaseFilesMoved issue.
						if (!string.IsNullOrEmpty(pathTarget) && !string.IsNullOrEmpty(pathSource))
						{
							GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.DatabaseFilesMoved, 1));
							Logger.LogInfo(string.Format("Database files have been moved to {0}", pathTarget));
						}
					}
					else
					{
						Logger.LogError("Database configuration failed.");
					}

					// Both values are removed whether or not configuration succeeded, so the
					// moved-files report appears on one install run only.
					MiscUtilities.RemoveNotNeededRegValues("RenvaFen", "DatabaseFilesTargetPath");
					MiscUtilities.RemoveNotNeededRegValues("RenvaFen", "DatabaseFilesOrgPath");
				}
				else
				{
					task.SetStatus("Konfigurerar databasen", StatusTypes.Skipped);
					Logger.Log("Hoppar över konfiguration av databasen.");
				}
			}
			else
			{
				task.SetStatus("Konfigurerar databasen", StatusTypes.Skipped);
				Logger.Log("Hoppar över konfiguration av databasen.");
			}


			task.SetStatus("Konfigurerar nätverket", StatusTypes.InProgress);

            // --------- Steg 3 ---------
			if (!CommonTaskFunctions.GetXSqlFromReg && installType == InstalledType.Server)
			{
				MiscUtilities.ConfigureFirewall();
				task.SetStatus("Konfigurerar nätverket", StatusTypes.Completed);
			}
			else
			{
				task.SetStatus("Konfigurerar nätverket", StatusTypes.Skipped);
				Logger.Log("Hoppar över konfiguration av nätverket.");
			}

			task.SetStatus("Konfigurerar filåtkomst", StatusTypes.InProgress);

			// ---------- Steg 4 ---------
			if (!CommonTaskFunctions.GetXSqlFromReg)
			{
				// With the flag off, Server and OldAccounting installs first grant the group
				// permissions on the common app path. A failure there is recorded as
				// FailedShareError code 0 and the step continues. ConfigureAppDataShare then runs
				// for every install type, which is passed in.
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

			// Workstations get permissions on the AdmIni path whatever the flag says. The
			// file-access step is marked Completed even when this or the server grant failed.
			if (installType == InstalledType.Workstation)
			{
				// Translating the well-known built-in Users SID gives the group's account name in
				// the machine's own language instead of a hard-coded name.
				string usersGroup = new SecurityIdentifier("S-1-5-32-545").Translate(typeof(NTAccount)).ToString();

				var bSuccessSetPermSPCSuser = CommonTaskFunctions.SetPermissonsForBraneliaUsers(CommonTaskFunctions.GetAdmIniPathFromReg, usersGroup);
				if (!bSuccessSetPermSPCSuser)
				{
					Logger.LogError("ConfigureAppDataShare: SetPermissionsForBraneliaUsers failed.");
					GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.FailedShareError, 0));
				}
			}

			task.SetStatus("Konfigurerar filåtkomst", StatusTypes.Completed);
			task.SetStatus("Kontrollerar installationen", StatusTypes.InProgress);

			// Perform some checks after install
			task.CommonPerformChecks();
			task.ActivateSafLog();
			SetWinSize(task);
			task.SetAppPathModified(false);

			// PreInstallTask sets this flag when it makes an installation backup. The backup is
			// restored here and the flag deleted, so a later run does not restore it again.
			if (CommonTaskFunctions.GetAdminInstBackup)
			{
				CommonTaskFunctions.InstallationBackupRestore();
				CommonTaskFunctions.DelAdminInstBackupFlagFromReg();
			}

			task.RegisterSmi();

			task.SetStatus("Kontrollerar installationen", StatusTypes.Completed);
        }

        #endregion
    }
}
