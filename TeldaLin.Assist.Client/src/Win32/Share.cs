using System;
using System.Collections.Generic;
using System.Management;

namespace ROOT.CIMV2.Win32
{
    /// <summary>
    /// The WMI class Win32_Share (root\CIMV2). Path0 is the share's Path property, renamed as the
    /// class generator does.
    /// </summary>
    public class Share
    {
        private const string ClassPath = @"root\CIMV2:Win32_Share";
        private readonly ManagementObject instance;

        public Share(ManagementObject instance)
        {
            this.instance = instance;
        }

        public string Name
        {
            get { return (string)instance["Name"]; }
        }

        public string Path0
        {
            get { return (string)instance["Path"]; }
        }

        public static List<Share> GetInstances()
        {
            var shares = new List<Share>();
            using (var shareClass = new ManagementClass(ClassPath))
            {
                // Name and Path0 read the values fetched here; they are not refreshed afterwards.
                foreach (ManagementObject share in shareClass.GetInstances())
                {
                    shares.Add(new Share(share));
                }
            }
            return shares;
        }

        /// <summary>
        /// Win32_Share.Create; returns its code, 0 on success.
        /// </summary>
        public static uint Create(ManagementBaseObject Access, string Description, uint MaximumAllowed, string Name, string Password, string Path, uint Type)
        {
            using (var shareClass = new ManagementClass(ClassPath))
            {
                ManagementBaseObject inParams = shareClass.GetMethodParameters("Create");
                inParams["Access"] = Access;
                inParams["Description"] = Description;
                inParams["MaximumAllowed"] = MaximumAllowed;
                inParams["Name"] = Name;
                inParams["Password"] = Password;
                inParams["Path"] = Path;
                inParams["Type"] = Type;
                ManagementBaseObject outParams = shareClass.InvokeMethod("Create", inParams, null);
                // A share that cannot be created comes back as a nonzero code, not an exception,
                // so callers must test the result.
                return Convert.ToUInt32(outParams["ReturnValue"]);
            }
        }

        /// <summary>
        /// Win32_Share.Delete; returns its code, 0 on success.
        /// </summary>
        public uint Delete()
        {
            // This deletes the share this object wraps. After a 0 result, the object refers to a
            // share that no longer exists.
            ManagementBaseObject outParams = instance.InvokeMethod("Delete", null, null);
            return Convert.ToUInt32(outParams["ReturnValue"]);
        }
    }
}
