/*
 * Removes this product's registry registrations from the 32-bit local-machine software key: the
 * app path entry for its executable, its installer upgrade code and the variant's installation
 * records. Each deletion sits in its own try, so a failure is logged and the next deletion still
 * runs. The configuration-in-progress marker is deleted after the outer try, even when that try
 * caught an exception. In stand-alone mode only the issues are cleared and the marker is removed.
 */
using System;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace Addon.Administration
{
    class UninstallTask : AdministrationBaseTask
    {
        public override TaskType TaskType
        {
            get { return TaskType.Uninstall; }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            try
            {
                GlobalState.Instance.Results.Issues.Clear();
                Logger.LogInfo("Starting uninstall.");
    
                if (StandAlone == false)
                {
                    string exeFileName = GetExeFileName();
                    string path = @"Microsoft\Windows\CurrentVersion\App Paths\";
                    Microsoft.Win32.RegistryKey key = null;
                    try
                    {
                        key = SystemUtility.GetLocalMachineSoftwareKey32();
                        // Passing false makes a missing subkey a no-op rather than an error, so a
                        // repeated uninstall does not log failures here.
                        key.DeleteSubKey(path + exeFileName, false);
                    }
                    catch (Exception exc)
                    {
                        Logger.LogError("Exception deleting subkey (App Paths).\n{0}", exc.ToString());
                    }

                    // The key is closed outside the try so it is released whether or not the
                    // delete threw.
                    if (key != null)
                        key.Close();

                    // The variable now holds the upgrade code, not a file name.
                    exeFileName = GetUpgradeCode();
                    path = @"Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\";
                    key = null;
                    try
                    {
                        key = SystemUtility.GetLocalMachineSoftwareKey32();
                        key.DeleteSubKey(path + exeFileName, false);
                    }
                    catch (Exception exc)
                    {
                        Logger.LogError("Exception deleting subkey (UpgradeCodes).\n{0}", exc.ToString());
                    }

                    if (key != null)
                        key.Close();

                    if (Variant != AdmVariant.Unknown)
                    {
                        // Maps the variant to its installation record name: Administration gives
                        // Adm and then AdmNet below, Forening gives For and ForNet, and
                        // Fakturering gives only Fakturering.
                        switch (Variant)
                        {
                            case AdmVariant.Administration:
                                exeFileName = @"Adm";
                                break;
                            case AdmVariant.Fakturering:
                                exeFileName = @"Fakturering";
                                break;
                            case AdmVariant.Forening:
                                exeFileName = @"For";
                                break;
                        }

                        path = @"RenvaFen\Installation\";
                        key = null;
                        try
                        {
                            key = SystemUtility.GetLocalMachineSoftwareKey32();
                            key.DeleteSubKey(path + exeFileName, false);
                        }
                        catch (Exception exc)
                        {
                            Logger.LogError("Exception deleting subkey (BRANELIA\\Installation).\n{0}", exc.ToString());
                        }

                        // Fakturering has no Net record, so the second delete is skipped for it;
                        // the key opened above is reused.
                        if (Variant != AdmVariant.Fakturering)
                        {
                            exeFileName += @"Net";
                            try
                            {
                                key.DeleteSubKey(path + exeFileName, false);
                            }
                            catch (Exception exc)
                            {
                                Logger.LogError("Exception deleting subkey (BRANELIA\\Installation).\n{0}", exc.ToString());
                            }
                        }

                        if (key != null)
                            key.Close();
                    }
                }
            }
            catch (Exception anyException)
            {
                Logger.LogError(String.Format("Uninstall: {0}", anyException.ToString()));
            }

            // Runs after the outer try and catch, so the marker is cleared even when the uninstall
            // threw.
            CommonTaskFunctions.DeleteConfigurationInProgress();
        }
    }
}
