// Stand-in for SMO's Server, Settings, Information and AttachDatabase: the instance is read from the
// registry and its databases are the .mdf files in <SQLDataRoot>\Data (see InstanceRegistry).
using System;
using System.Collections.Specialized;
using System.IO;
using Microsoft.Win32;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum ServerLoginMode
    {
        Normal = 0,
        Integrated = 1,
        Mixed = 2,
        Unknown = 9
    }

    public class Server
    {
        public Server(string name)
        {
            Name = name;
            int slash = name.IndexOf('\\');
            // A name without a backslash gives "MSSQLSERVER" here, where SMO reports an empty
            // InstanceName for the default instance.
            InstanceName = slash < 0 ? "MSSQLSERVER" : name.Substring(slash + 1);
            Settings = new Settings(this);
            Information = new Information(this);
        }

        public string Name { get; private set; }
        public string InstanceName { get; private set; }
        public Settings Settings { get; private set; }
        public Information Information { get; private set; }

        public DatabaseCollection Databases
        {
            // Each get rereads the data folder into a new collection, while SMO keeps one
            // collection per Server.
            get { return new DatabaseCollection(this); }
        }

        public void Alter()
        {
            Settings.Save();
        }

        /// <summary>Attaching puts the first (.mdf) file into the data folder under the database's name.</summary>
        public void AttachDatabase(string name, StringCollection files, string owner)
        {
            // Only the first file is attached and owner is ignored in this stub, unlike SMO, which
            // attaches every listed file.
            string target = Path.Combine(DataFolder, name + ".mdf");
            if (!string.Equals(Path.GetFullPath(files[0]), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(files[0], target, false);
            }
        }

        internal string DataFolder
        {
            get
            {
                Connect();
                return InstanceRegistry.DataFolder(InstanceName);
            }
        }

        /// <summary>Like a real connection, this fails when the instance is missing or stopped.</summary>
        internal void Connect()
        {
            if (InstanceRegistry.InstanceId(InstanceName) == null || !InstanceRegistry.IsRunning(InstanceRegistry.ServiceName(InstanceName)))
            {
                throw new InvalidOperationException(string.Format("Failed to connect to server {0}.", Name));
            }
        }
    }

    public class Settings
    {
        private readonly Server server;
        private ServerLoginMode? loginMode;

        internal Settings(Server server)
        {
            this.server = server;
        }

        /// <summary>Kept where Windows keeps it: MSSQLServer\LoginMode (1 Windows only, 2 mixed).</summary>
        public ServerLoginMode LoginMode
        {
            get
            {
                if (loginMode.HasValue)
                {
                    return loginMode.Value;
                }
                server.Connect();
                using (RegistryKey key = InstanceRegistry.OpenInstanceKey(server.InstanceName, "MSSQLServer", false))
                {
                    return (ServerLoginMode)Convert.ToInt32(key == null ? 1 : key.GetValue("LoginMode", 1));
                }
            }
            set { loginMode = value; }
        }

        internal void Save()
        {
            if (loginMode.HasValue)
            {
                server.Connect();
                using (RegistryKey key = InstanceRegistry.OpenInstanceKey(server.InstanceName, "MSSQLServer", true))
                {
                    key.SetValue("LoginMode", (int)loginMode.Value, RegistryValueKind.DWord);
                }
                loginMode = null;
            }
        }
    }

    public class Information
    {
        private readonly Server server;

        internal Information(Server server)
        {
            this.server = server;
        }

        /// <summary>From the instance id: MSSQL12.GALBEMEX is version 12.0.</summary>
        public Version Version
        {
            get
            {
                server.Connect();
                string id = InstanceRegistry.InstanceId(server.InstanceName);
                // Only major and minor are set here, with minor always 0, while SMO gives the full
                // build number the server reports.
                string number = id.Substring(5, id.IndexOf('.') - 5);
                return new Version(int.Parse(number), 0);
            }
        }

        public string MasterDBPath
        {
            get { return server.DataFolder; }
        }
    }
}
