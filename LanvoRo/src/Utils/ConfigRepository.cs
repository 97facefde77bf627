/*
 * Loads the connector configuration, meaning the company list and the app settings, from
 * Config.xml in the application's base directory when constructed, and keeps it in memory.
 * Companies and AppConfig hand out the live objects, so callers edit them directly and then call
 * UpdateCompanies or WriteAppConfig to save. Every saving method serializes the whole in-memory
 * configuration and replaces the file's contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ObveBex.Models;

namespace LanvoRo.Utils
{
    public class ConfigRepository
    {
        const string ConfigurationFileName = "Config.xml";
        private ConnectorConfiguration _connectorConfiguration = null;
        public List<Company> Companies { get => _connectorConfiguration?.Companies; }
        public AppConfigModel AppConfig { get => _connectorConfiguration?.Settings; }
        public ConfigRepository()
        {
            ReadConfig();
        }

        static string GetConfigurationFilePath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationFileName);
        }

        public void AddCompany(Company companyConfig)
        {
            _connectorConfiguration.Companies.Add(companyConfig);
            WriteConfig();
        }

        /// <summary>
        /// Saves whatever edits callers have already made to the objects in Companies; nothing here
        /// changes the list.
        /// </summary>
        public void UpdateCompanies()
        {
            WriteConfig();
        }

        public void DeleteCompany(string oldCompanyName)
        {
            // Removes every company with that exact name, so duplicates all go; with no match the
            // file is still rewritten unchanged.
            _connectorConfiguration.Companies.RemoveAll((x) => x.CompanyName == oldCompanyName);
            WriteConfig();
        }

        public void WriteAppConfig()
        {
            WriteConfig();
        }

        private void ReadConfig()
        {
            var path = GetConfigurationFilePath();
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(ConnectorConfiguration));
                // OpenOrCreate leaves an empty file when none exists; deserializing it throws, and
                // the filter below turns that into defaults.
                using (var stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
                using (var streamReader = new StreamReader(stream))
                {
                    _connectorConfiguration = (ConnectorConfiguration)xmlSerializer.Deserialize(streamReader);
                }
            }
            // Only a missing or empty file gets the defaults. A file that holds data but cannot be
            // read or parsed throws, so that no later write overwrites its companies and settings.
            catch when (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                _connectorConfiguration = new ConnectorConfiguration();
            }
        }
        private void WriteConfig()
        {
            var xmlSerializer = new XmlSerializer(typeof(ConnectorConfiguration));
            // Truncate needs the file to exist, which ReadConfig's OpenOrCreate normally ensures;
            // if the file is deleted afterwards, this throws.
            using (var stream = File.Open(GetConfigurationFilePath(), FileMode.Truncate, FileAccess.Write, FileShare.None))
            using (var streamWriter = new StreamWriter(stream))
            {
                xmlSerializer.Serialize(streamWriter, _connectorConfiguration);
            }
        }
    }
}
