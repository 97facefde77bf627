// Stand-in for SMO's Backup and Restore (SmoExtended): a backup copies the database's .mdf file to
// the device file, a restore copies the device file to <data folder>\<Database>.mdf.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum DeviceType
    {
        LogicalDevice = 0,
        Tape = 1,
        File = 2,
        Pipe = 3,
        VirtualDevice = 4,
        Url = 5
    }

    public enum BackupActionType
    {
        Database = 0,
        Files = 1,
        Log = 2
    }

    public enum RestoreActionType
    {
        Database = 0,
        Files = 1,
        OnlinePage = 2,
        OnlineFiles = 3,
        Log = 4
    }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; private set; }
        public DeviceType DeviceType { get; private set; }
    }

    public class BackupDeviceList : List<BackupDeviceItem>
    {
        public void AddDevice(string name, DeviceType deviceType)
        {
            Add(new BackupDeviceItem(name, deviceType));
        }
    }

    public abstract class BackupRestoreBase
    {
        protected BackupRestoreBase()
        {
            Devices = new BackupDeviceList();
        }

        public string Database { get; set; }
        public BackupDeviceList Devices { get; private set; }

        internal string DeviceFile()
        {
            // Only one file device is accepted in this stub, while SMO also takes several devices
            // and other device types.
            if (Devices.Count != 1 || Devices[0].DeviceType != DeviceType.File)
            {
                throw new NotSupportedException("The stand-in handles one file device.");
            }
            return Devices[0].Name;
        }
    }

    public class Backup : BackupRestoreBase
    {
        public BackupActionType Action { get; set; }

        /// <summary>
        /// Action is ignored in this stub: a Files or Log backup also copies the whole .mdf, unlike
        /// SMO.
        /// </summary>
        public void SqlBackup(Server server)
        {
            Database database = server.Databases[Database];
            if (database == null)
            {
                throw new InvalidOperationException(string.Format("Backup failed: database '{0}' does not exist.", Database));
            }
            File.Copy(database.FileName, DeviceFile(), true);
        }
    }

    public class Restore : BackupRestoreBase
    {
        public RestoreActionType Action { get; set; }
        public bool ReplaceDatabase { get; set; }

        /// <summary>
        /// Action is ignored here as well.
        /// </summary>
        public void SqlRestore(Server server)
        {
            string target = Path.Combine(server.DataFolder, Database + ".mdf");
            File.Copy(DeviceFile(), target, ReplaceDatabase);
        }
    }
}
