using System;
using System.Collections.Generic;
using System.Management;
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
    }
}
