using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using TeldaLin.Assist.Core.SupportFile;

namespace Addon.Administration
{
    /// <summary>
    /// Base of the plug-in's tasks: the product (variant) from AdmSettings and its paths from the
    /// product's App Paths key. Without that key the product is not installed and the task runs
    /// stand-alone, which most tasks treat as nothing to do.
    /// </summary>
    public abstract class AdministrationBaseTask : BaseTask
    {
        private const string AppPaths = @"Microsoft\Windows\CurrentVersion\App Paths\";

        // The ANSI code page as Windows writes ini files; where that is UTF-8, without a BOM.
        private static readonly Encoding IniEncoding = Encoding.Default is UTF8Encoding ? new UTF8Encoding(false) : Encoding.Default;

        protected AdministrationBaseTask()
        {
            ProductName = AdmSettings.Default.ProductName;
            switch (ProductName)
            {
                case "Galbemex Administration":
                    Variant = AdmVariant.Administration;
                    break;
                case "Galbemex Fakturering":
                    Variant = AdmVariant.Fakturering;
                    break;
                case "Galbemex Förening":
                    Variant = AdmVariant.Forening;
                    break;
                default:
                    Variant = AdmVariant.Unknown;
                    break;
            }
        }

        public AdmVariant Variant { get; private set; }

        /// <summary>
        /// The version of the installed product program, from the App Paths Path folder as
        /// CommonTaskFunctions.IsInstallationBackupNeeded reads it; empty when it is not installed.
        /// </summary>
        public override string ProductVersion
        {
            get
            {
                using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(AppPaths + GetExeFileName()))
                {
                    string program = key == null ? null : Path.Combine(key.GetValue("Path", string.Empty).ToString(), GetExeFileName());
                    return program != null && File.Exists(program) ? FileVersionInfo.GetVersionInfo(program).ProductVersion : string.Empty;
                }
            }
        }

        public bool StandAlone
        {
            get
            {
                using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(AppPaths + GetExeFileName()))
                {
                    return key == null;
                }
            }
        }

        public string GetExeFileName()
        {
            switch (Variant)
            {
                case AdmVariant.Administration:
                    return "BraneliaAdm.Exe";
                case AdmVariant.Fakturering:
                    return "BraneliaFkt.Exe";
                case AdmVariant.Forening:
                    return "BraneliaFor.Exe";
            }
            return string.Empty;
        }

        public string GetIniFileName()
        {
            switch (Variant)
            {
                case AdmVariant.Administration:
                    return "spcsadm.ini";
                case AdmVariant.Fakturering:
                    return "spcsfkt.ini";
                case AdmVariant.Forening:
                    return "spcsfor.ini";
            }
            return string.Empty;
        }

        public string GetUpgradeCode()
        {
            return AdmSettings.Default.UpgradeCode;
        }

        public string GetProductCode()
        {
            return AdmSettings.Default.ProductCode;
        }

        /// <summary>
        /// The App Paths values AdmIni (folder of the ini file), Path (program folder), CommonFiles
        /// and CommonApp (data folder). Missing values leave the arguments as they are.
        /// </summary>
        public void GetRegistryPaths(ref string iniPath, ref string programPath, ref string commonFilesPath, ref string commonAppPath)
        {
            using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(AppPaths + GetExeFileName()))
            {
                if (key == null)
                {
                    Logger.LogWarning("GetRegistryPaths: The App Paths key of {0} is missing.", GetExeFileName());
                    return;
                }
                iniPath = (string)key.GetValue("AdmIni", iniPath);
                programPath = (string)key.GetValue("Path", programPath);
                commonFilesPath = (string)key.GetValue("CommonFiles", commonFilesPath);
                commonAppPath = (string)key.GetValue("CommonApp", commonAppPath);
            }
        }

        /// <summary>
        /// Where the product keeps its data: from the ini file in the AdmIni folder, the company
        /// data folder ([Company] Path), the product's files folder ([Prog] ADMPath) and the local
        /// backup folder ([Backup] Path). The waiter spaces the look-ups for the progress display.
        /// </summary>
        public void GetWhereIsPaths(ref string dataPath, ref string filesPath, ref string backupPath, ref Waiter waiter)
        {
            string iniPath = "", ignore = "";
            GetRegistryPaths(ref iniPath, ref ignore, ref ignore, ref ignore);
            string iniFile = Path.Combine(iniPath, GetIniFileName());

            waiter.Start();
            dataPath = _GetPrivateProfileString("Company", "Path", "", 512, iniFile);
            filesPath = _GetPrivateProfileString("Prog", "ADMPath", "", 512, iniFile);
            backupPath = _GetPrivateProfileString("Backup", "Path", "", 512, iniFile);
            Logger.LogInfo("GetWhereIsPaths: data '{0}', files '{1}', backup '{2}'.", dataPath, filesPath, backupPath);
            waiter.Wait(1000);
        }

        /// <summary>
        /// Logs whether the folders of the installation exist.
        /// </summary>
        public void CommonPerformChecks()
        {
            string ini = "", program = "", commonFiles = "", commonApp = "";
            GetRegistryPaths(ref ini, ref program, ref commonFiles, ref commonApp);
            foreach (KeyValuePair<string, string> folder in new Dictionary<string, string> { { "AdmIni", ini }, { "Path", program }, { "CommonFiles", commonFiles }, { "CommonApp", commonApp } })
            {
                if (Directory.Exists(folder.Value))
                {
                    Logger.LogInfo("CommonPerformChecks: {0} = {1}", folder.Key, folder.Value);
                }
                else
                {
                    Logger.LogWarning("CommonPerformChecks: {0} folder '{1}' does not exist.", folder.Key, folder.Value);
                }
            }
        }

        /// <summary>
        /// The product logs its database calls when SafLog.skv exists in the common files folder.
        /// </summary>
        public void ActivateSafLog()
        {
            string ignore = "", commonFiles = "";
            GetRegistryPaths(ref ignore, ref ignore, ref commonFiles, ref ignore);
            try
            {
                string logFile = Path.Combine(commonFiles, "SafLog.skv");
                if (Directory.Exists(commonFiles) && !File.Exists(logFile))
                {
                    File.WriteAllText(logFile, string.Empty);
                    Logger.LogInfo("ActivateSafLog: Created {0}", logFile);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("ActivateSafLog: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Sets the App Paths value "modified" (a DWORD) that ModifyTask raises after a path change.
        /// </summary>
        public void SetAppPathModified(bool modified)
        {
            try
            {
                using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(AppPaths + GetExeFileName(), true))
                {
                    if (key != null)
                    {
                        key.SetValue("modified", modified ? 1 : 0, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SetAppPathModified: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Registers the product's COM server: smi32.exe, and on 64-bit Windows smi64.exe, from the
        /// shared Galbemex Smi folder (where PreUninstallTask unregisters it) with /regserver.
        /// </summary>
        public void RegisterSmi()
        {
            string program = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Galbemex Smi\";
            var servers = new List<string> { "smi32.exe" };
            if (SystemUtility.IsWow64())
            {
                servers.Add("smi64.exe");
            }
            foreach (string server in servers)
            {
                try
                {
                    using (Process process = Process.Start(Path.Combine(program, server), "/regserver"))
                    {
                        process.WaitForExit();
                        Logger.LogInfo("RegisterSmi: {0} /regserver exited with {1}.", server, process.ExitCode);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("RegisterSmi: {0}: {1}", server, e.ToString());
                }
            }
        }

        /// <summary>
        /// Reads key in [section] of an ini file like GetPrivateProfileString: the default when the
        /// file, section or key is missing, and at most size - 1 characters.
        /// </summary>
        public static string _GetPrivateProfileString(string section, string key, string defaultValue, int size, string fileName)
        {
            string value = defaultValue;
            if (File.Exists(fileName))
            {
                bool inSection = false;
                foreach (string line in File.ReadAllLines(fileName, IniEncoding))
                {
                    string text = line.Trim();
                    if (text.StartsWith("["))
                    {
                        inSection = text.TrimEnd(']').Substring(1).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (inSection && text.Contains("=") && text.Substring(0, text.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = text.Substring(text.IndexOf('=') + 1).Trim();
                        break;
                    }
                }
            }
            return value.Length < size ? value : value.Substring(0, Math.Max(size - 1, 0));
        }

        /// <summary>
        /// Writes key=value in [section] of an ini file like WritePrivateProfileString, creating the
        /// file and the section when missing.
        /// </summary>
        public static bool _WritePrivateProfileString(string section, string key, string value, string fileName)
        {
            try
            {
                var lines = new List<string>(File.Exists(fileName) ? File.ReadAllLines(fileName, IniEncoding) : new string[0]);
                int sectionLine = lines.FindIndex(l => l.Trim().StartsWith("[") && l.Trim().TrimEnd(']').Substring(1).Trim().Equals(section, StringComparison.OrdinalIgnoreCase));
                if (sectionLine < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    int insertAt = sectionLine + 1;
                    for (int i = sectionLine + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                    {
                        string text = lines[i].Trim();
                        if (text.Contains("=") && text.Substring(0, text.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            lines[i] = key + "=" + value;
                            insertAt = -1;
                            break;
                        }
                        if (text.Length > 0)
                        {
                            insertAt = i + 1;
                        }
                    }
                    if (insertAt >= 0)
                    {
                        lines.Insert(insertAt, key + "=" + value);
                    }
                }
                File.WriteAllLines(fileName, lines.ToArray(), IniEncoding);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError("WritePrivateProfileString {0}: {1}", fileName, e.Message);
                return false;
            }
        }
    }
}
