// Stand-in for the accounting product's SafWinHelper.dll: SetupDefaultGroup sets up the product's
// local user group BraneliaUsers (here a Linux group, made with groupadd when /etc/group lacks it)
// and gives its name back through the ref parameter.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SafWinHelper
{
    public class WindowsPerm
    {
        private const string DefaultGroup = "BraneliaUsers";

        public void SetupDefaultGroup(ref string groupName)
        {
            ProductLog.Write("SetupDefaultGroup asked with '{0}'", groupName);

            if (File.ReadAllLines("/etc/group").Any(line => line.Split(':')[0].Equals(DefaultGroup, StringComparison.OrdinalIgnoreCase)))
            {
                ProductLog.Write("group {0} exists", DefaultGroup);
            }
            else
            {
                try
                {
                    Process groupadd = Process.Start(new ProcessStartInfo("groupadd", DefaultGroup) { UseShellExecute = false });
                    groupadd.WaitForExit();
                    ProductLog.Write("groupadd {0} ended with exit code {1}", DefaultGroup, groupadd.ExitCode);
                }
                catch (Exception e)
                {
                    ProductLog.Write("groupadd {0} failed: {1}", DefaultGroup, e.Message);
                }
            }

            groupName = DefaultGroup;
        }
    }
}
