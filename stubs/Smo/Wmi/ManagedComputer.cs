// Stand-in for SMO's WMI provider (SqlWmiManagement): the services of the installed instances and the
// SQL Browser, with their start mode in HKLM\SYSTEM\CurrentControlSet\Services\<name>\Start (as on
// Windows) and their running state in RunState there.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.SqlServer.Management.Smo.Wmi
{
    public enum ServiceState
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        Unknown = 8
    }

    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Auto = 2,
        Manual = 3,
        Disabled = 4
    }

    public class ManagedComputer
    {
        public ManagedComputer()
        {
            Services = new ServiceCollection();
        }

        public ServiceCollection Services { get; private set; }
    }

    public class ServiceCollection : IEnumerable<Service>
    {
        private readonly List<Service> services = new List<Service>();

        internal ServiceCollection()
        {
            List<string> instances = InstanceRegistry.InstanceNames();
            foreach (string instance in instances)
            {
                services.Add(new Service(InstanceRegistry.ServiceName(instance)));
            }
            if (instances.Count > 0)
            {
                services.Add(new Service("SQLBrowser"));
            }
        }

        /// <summary>Null when no such service is installed.</summary>
        public Service this[string name]
        {
            get { return services.Find(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Service> GetEnumerator()
        {
            return services.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Service
    {
        private ServiceStartMode? startMode;

        internal Service(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ServiceState ServiceState
        {
            get { return InstanceRegistry.IsRunning(Name) ? ServiceState.Running : ServiceState.Stopped; }
        }

        public ServiceStartMode StartMode
        {
            get
            {
                if (startMode.HasValue)
                {
                    return startMode.Value;
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstanceRegistry.ServicesKey + Name))
                {
                    return (ServiceStartMode)Convert.ToInt32(key == null ? InstanceRegistry.DefaultStart(Name) : key.GetValue("Start", InstanceRegistry.DefaultStart(Name)));
                }
            }
            set { startMode = value; }
        }

        public void Alter()
        {
            if (startMode.HasValue)
            {
                Write("Start", (int)startMode.Value);
                startMode = null;
            }
        }

        public void Start()
        {
            if (StartMode == ServiceStartMode.Disabled)
            {
                throw new InvalidOperationException(string.Format("The service {0} is disabled and cannot be started.", Name));
            }
            Write("RunState", "Running");
        }

        public void Stop()
        {
            Write("RunState", "Stopped");
        }

        /// <summary>
        /// Empty here, unlike SMO, which rereads the service; a StartMode set without Alter stays
        /// pending.
        /// </summary>
        public void Refresh()
        {
        }

        private void Write(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstanceRegistry.ServicesKey + Name))
            {
                key.SetValue(name, value);
            }
        }
    }
}
