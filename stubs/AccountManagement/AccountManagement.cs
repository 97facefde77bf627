// Stand-in for System.DirectoryServices.AccountManagement (missing from Mono): only what the
// plug-in calls. Groups are the machine's local groups in /etc/group.
using System;
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
        }

        public void Dispose()
        {
        }
    }

    public class GroupPrincipal
    {
        private const string GroupFile = "/etc/group";

        private GroupPrincipal()
        {
        }

        /// <summary>
        /// Finds a local group by name; a "DOMAIN\" prefix is dropped and case is ignored, as
        /// Windows account names compare. Returns null when no such group exists.
        /// </summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string name = identityValue.Substring(identityValue.LastIndexOf('\\') + 1);

            foreach (string line in File.ReadAllLines(GroupFile))
            {
                if (string.Equals(line.Split(':')[0], name, StringComparison.OrdinalIgnoreCase))
                {
                    return new GroupPrincipal();
                }
            }

            return null;
        }
    }
}
