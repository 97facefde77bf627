using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// Facts about the machine that the program and the tasks ask for.
    /// </summary>
    public static class SystemUtility
    {
        public static string GetOSServicePack()
        {
            return Environment.OSVersion.ServicePack;
        }

        public static bool IsOs64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static string ActiveFirewall()
        {
            return SecurityCenterProducts("FirewallProduct");
        }

        public static string ActiveAntivirus()
        {
            return SecurityCenterProducts("AntiVirusProduct");
        }

        public static string ActiveAntiSpyware()
        {
            return SecurityCenterProducts("AntiSpywareProduct");
        }

        /// <summary>
        /// The display names of the products Windows Security Center knows of that class, joined
        /// with ", "; empty when none are found or WMI cannot be asked.
        /// </summary>
        private static string SecurityCenterProducts(string wmiClass)
        {
            List<string> names = new List<string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT displayName FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject product in searcher.Get())
                    {
                        names.Add(Convert.ToString(product["displayName"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Could not read {0} from the Security Center. {1}", wmiClass, ex.Message);
            }
            return string.Join(", ", names.ToArray());
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// The true Windows version (Environment.OSVersion stops at 6.2 without a manifest); where
        /// there is no ntdll, the runtime's version.
        /// </summary>
        public static OSVERSIONINFOEX GetOSVersionInfo()
        {
            var info = new OSVERSIONINFOEX();
            info.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                RtlGetVersion(ref info);
            }
            catch (DllNotFoundException)
            {
                Version version = Environment.OSVersion.Version;
                info.dwMajorVersion = version.Major;
                info.dwMinorVersion = version.Minor;
                info.dwBuildNumber = version.Build;
                info.szCSDVersion = Environment.OSVersion.ServicePack;
            }
            return info;
        }

        /// <summary>
        /// True for a 32-bit process on a 64-bit Windows.
        /// </summary>
        public static bool IsWow64()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        /// <summary>
        /// HKLM\SOFTWARE in the 32-bit view (Wow6432Node on 64-bit Windows), writable.
        /// </summary>
        public static RegistryKey GetLocalMachineSoftwareKey32()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE", true);
        }

        public static RegistryKey GetCurrentUserSoftwareKey32()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey("Software", true);
        }

        /// <summary>
        /// Copies RegisteredOwner and RegisteredOrganization from the 64-bit Windows NT key to the
        /// 32-bit one where they are missing, so a 32-bit installer shows the owner.
        /// </summary>
        public static void UpdateRegOwnRegOrgValues()
        {
            const string path = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            try
            {
                using (RegistryKey key64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path))
                using (RegistryKey key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(path, true))
                {
                    if (key64 == null || key32 == null)
                    {
                        return;
                    }
                    foreach (string name in new[] { "RegisteredOwner", "RegisteredOrganization" })
                    {
                        object value = key64.GetValue(name);
                        if (value != null && string.IsNullOrEmpty(key32.GetValue(name) as string))
                        {
                            key32.SetValue(name, value, RegistryValueKind.String);
                            Logger.LogInfo("UpdateRegOwnRegOrgValues: Copied {0}.", name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("UpdateRegOwnRegOrgValues: {0}", e.ToString());
            }
        }
    }
}
