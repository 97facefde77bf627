// Stand-in for SQL Server Management Objects (SMO): where the stand-in finds an instance. An instance
// exists when HKLM\SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL names it (GALBEMEX =
// MSSQL12.GALBEMEX); its settings live under that id's key as on Windows, its services under
// HKLM\SYSTEM\CurrentControlSet\Services\<service> (Start as on Windows, RunState kept by the stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Microsoft.SqlServer.Management.Smo
{
    internal static class InstanceRegistry
    {
        internal const string SqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        internal static List<string> InstanceNames()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SqlServerKey + @"\Instance Names\SQL"))
            {
                return key == null ? new List<string>() : new List<string>(key.GetValueNames());
            }
        }

        /// <summary>The instance id (MSSQL12.GALBEMEX), or null when the instance is not installed.</summary>
        internal static string InstanceId(string instanceName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SqlServerKey + @"\Instance Names\SQL"))
            {
                return key == null ? null : key.GetValue(instanceName) as string;
            }
        }

        internal static RegistryKey OpenInstanceKey(string instanceName, string subKey, bool writable)
        {
            string id = InstanceId(instanceName);
            if (id == null)
            {
                throw new InvalidOperationException(string.Format("SQL Server instance '{0}' is not installed.", instanceName));
            }
            string path = SqlServerKey + "\\" + id + "\\" + subKey;
            return writable ? Registry.LocalMachine.CreateSubKey(path) : Registry.LocalMachine.OpenSubKey(path);
        }

        internal static string DataFolder(string instanceName)
        {
            using (RegistryKey setup = OpenInstanceKey(instanceName, "Setup", false))
            {
                string root = setup == null ? null : setup.GetValue("SQLDataRoot") as string;
                if (string.IsNullOrEmpty(root))
                {
                    throw new InvalidOperationException("SQLDataRoot is missing for instance " + instanceName);
                }
                return Path.Combine(root, "Data");
            }
        }

        internal static string ServiceName(string instanceName)
        {
            return instanceName.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase) ? "MSSQLSERVER" : "MSSQL$" + instanceName;
        }

        internal static bool IsRunning(string serviceName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + serviceName))
            {
                string state = key == null ? null : key.GetValue("RunState") as string;
                if (state != null)
                {
                    return state == "Running";
                }
                // Unknown state: an automatic service runs after boot, others do not.
                int start = key == null ? DefaultStart(serviceName) : Convert.ToInt32(key.GetValue("Start", DefaultStart(serviceName)));
                return start == 2;
            }
        }

        internal static int DefaultStart(string serviceName)
        {
            // Setup installs the engine as automatic and the SQL Browser as disabled.
            return serviceName == "SQLBrowser" ? 4 : 2;
        }
    }
}
