/*
 * Prepares for uninstalling. Outside stand-alone mode it copies the configuration tool to a temp
 * folder, removes the installed-type registry value, and unregisters the smi COM servers whose
 * SharedDLLs reference count is 1. It then removes the app-data share. Each stage logs its own
 * exceptions; only a failure to get the software key skips the share removal.
 */
using System;
using System.Linq;
using System.IO;

using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Client.Utilities;

using Microsoft.Win32;

namespace Addon.Administration
{
	internal class PreUninstallTask : AdministrationBaseTask
	{
		public override void Perform(Logger logger, GlobalState globalState)
		{
            GlobalState.Instance.Results.Issues.Clear();

			if (!StandAlone)
			{
				string tempPath = Path.GetTempPath() + "AdminValneRa";

				// Copy the AssistTool to a temporary location 
				CommonTaskFunctions.CopyValneRa(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\SPCS\Galbemex Administration\Tools\Configuration\", tempPath);

				CommonTaskFunctions.DelInstalledTypeInRegistry();

				// "Microsoft\Windows\CurrentVersion\SharedDLLs"
				string microsoftWindowsCurrentVersionSharedDLLs = @"Microsoft\Windows\CurrentVersion\SharedDLLs";

				try
				{
					RegistryKey localMachine = SystemUtility.GetLocalMachineSoftwareKey32();

					try
					{
						RegistryKey sharedDllsKey = localMachine.OpenSubKey(microsoftWindowsCurrentVersionSharedDLLs);

						// Unregister smi32.exe
						string filename32 = "smi32.exe";
						string configSmiPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Galbemex Smi" + @"\";
						try
						{
							// The count is stored under the file's full path as the value name. A
							// missing or non-integer value makes the cast throw, which is logged
							// and skips the unregister. A count above 1 leaves the server
							// registered.
							int refCounter32 = (int)sharedDllsKey.GetValue(configSmiPath + filename32);

							if (refCounter32 == 1) // Read from registry
							{
								MiscUtilities.UnRegisterComServer(filename32, configSmiPath, false);
							}
						}
						catch (Exception exc)
						{
							Logger.LogError("Exception getting reference counter for smi32.exe from registry.\n{0}", exc.ToString());
						}

						// The 64-bit server is handled only under WOW64, from the same folder and
						// the same SharedDLLs key.
						if (SystemUtility.IsWow64())
						{
							string filename64 = "smi64.exe";

							try
							{
								int refCounter64 = (int)sharedDllsKey.GetValue(configSmiPath + filename64);

								if (refCounter64 == 1) // Read from registry
								{
									MiscUtilities.UnRegisterComServer(filename64, configSmiPath, false);
								}
							}
							catch (Exception exc)
							{
								Logger.LogError("Exception getting reference counter for smi64.exe from registry.\n{0}", exc.ToString());
							}
						}
						sharedDllsKey.Close();
					}
					catch (Exception exc)
					{
						Logger.LogError("Exception opening HKLM/Software.\n{0}", exc.ToString());
					}

					// Try to remove share registered by IpcSafServer, but don't try if upgrade is in progress
					if (MiscUtilities.RemoveShareButPreserveIfUpgrade(AdminGuiFactory.AppDataShareName))
					{
						Logger.LogInfo(string.Format("Succesfully removed share {0}", AdminGuiFactory.AppDataShareName));
					}
					else
					{
						Logger.LogError(string.Format("Unable to remove share {0}", AdminGuiFactory.AppDataShareName));
					}
					localMachine.Close();
				}
				catch (Exception exc)
				{
					Logger.LogError("Exception getting HKLM/Software.\n{0}", exc.ToString());
				}
			}
		}

		public override TaskType TaskType
		{
			get { return TaskType.PreUninstall; }
		}
	}

}
