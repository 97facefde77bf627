// Stand-in for SMO's Database and DatabaseCollection: one database per .mdf file in the instance's
// data folder; a compatibility level that was changed is kept under MSSQLServer\CompatibilityLevels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum CompatibilityLevel
    {
        Version80 = 80,
        Version90 = 90,
        Version100 = 100,
        Version110 = 110,
        Version120 = 120,
        Version130 = 130,
        Version140 = 140,
        Version150 = 150
    }

    public class Database
    {
        private static readonly string[] systemFiles = { "master", "model", "MSDBData", "tempdb" };
        private readonly Server server;
        private CompatibilityLevel? level;

        internal Database(Server server, string fileName)
        {
            this.server = server;
            FileName = fileName;
            string stem = Path.GetFileNameWithoutExtension(fileName);
            IsSystemObject = Array.Exists(systemFiles, s => s.Equals(stem, StringComparison.OrdinalIgnoreCase));
            Name = stem.Equals("MSDBData", StringComparison.OrdinalIgnoreCase) ? "msdb" : stem;
        }

        public string Name { get; private set; }
        public bool IsSystemObject { get; private set; }
        internal string FileName { get; private set; }

        public CompatibilityLevel CompatibilityLevel
        {
            get
            {
                if (level.HasValue)
                {
                    return level.Value;
                }
                using (RegistryKey key = InstanceRegistry.OpenInstanceKey(server.InstanceName, @"MSSQLServer\CompatibilityLevels", false))
                {
                    object stored = key == null ? null : key.GetValue(Name);
                    // When no level is stored, this stub derives it from the server version (major
                    // 12 gives Version120), where SMO reads the database's actual level.
                    return (CompatibilityLevel)(stored == null ? server.Information.Version.Major * 10 : Convert.ToInt32(stored));
                }
            }
            set { level = value; }
        }

        /// <summary>
        /// Only a changed compatibility level is saved in this stub, while SMO's Alter sends every
        /// changed property.
        /// </summary>
        public void Alter()
        {
            if (level.HasValue)
            {
                using (RegistryKey key = InstanceRegistry.OpenInstanceKey(server.InstanceName, @"MSSQLServer\CompatibilityLevels", true))
                {
                    key.SetValue(Name, (int)level.Value, RegistryValueKind.DWord);
                }
                level = null;
            }
        }
    }

    public class DatabaseCollection : IEnumerable<Database>
    {
        private readonly List<Database> databases = new List<Database>();

        internal DatabaseCollection(Server server)
        {
            string folder = server.DataFolder;
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.mdf"))
                {
                    databases.Add(new Database(server, file));
                }
            }
        }

        public int Count
        {
            get { return databases.Count; }
        }

        public Database this[int index]
        {
            get { return databases[index]; }
        }

        public Database this[string name]
        {
            get { return databases.Find(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Database> GetEnumerator()
        {
            return databases.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
