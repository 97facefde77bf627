/*
 * Checks how ConfigRepository stores settings and companies in Config.xml in the program's base
 * directory. xunit creates a new instance for every test, so the constructor and Dispose delete
 * the file around each test. Each test writes through one repository, then checks either the XML
 * directly with XDocument or what a fresh ConfigRepository reads back, so values must come from
 * disk and not from memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LanvoRo.Utils;
using ObveBex.Models;
using Xunit;

namespace LanvoRo.Tests
{
    // ConfigRepository keeps Config.xml beside the program, so these tests share one file and run one at a time.
    public class ConfigRepositoryTests : IDisposable
    {
        static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.xml");

        /// <summary>
        /// File.Delete does not throw when the file is absent, so this works for the first test
        /// too.
        /// </summary>
        public ConfigRepositoryTests() { File.Delete(ConfigFile); }

        public void Dispose() { File.Delete(ConfigFile); }

        /// <summary>
        /// The token and the company path carry the name, so a read-back value shows which company
        /// it came from.
        /// </summary>
        static Company NewCompany(string name)
        {
            return new Company
            {
                CompanyName = name, ApiUrl = "http://127.0.0.1:1/", ApiToken = "0123456789abcdef-" + name,
                CommonFilePath = "/tmp/gem", CompanyFilePath = "/tmp/" + name, DocumentFilePath = "/tmp/doc",
                GalbemexUsername = "user", GalbemexPassword = "pw"
            };
        }

        [Fact]
        public void SettingsSave_WritesSyncTimeAndReadsBack()
        {
            var repo = new ConfigRepository();
            repo.AppConfig.SyncWaitSeconds = 300;
            repo.AppConfig.WindowsUsername = "service";
            repo.AppConfig.WindowsPassword = "secret";
            repo.AppConfig.IsSettingsSet = true;
            repo.WriteAppConfig();

            // Read straight from the XML to pin the layout: a root named ObveBex, with the wait
            // seconds stored as text under Settings/SyncTime.
            var root = XDocument.Load(ConfigFile).Root;
            Assert.Equal("ObveBex", root.Name.LocalName);
            Assert.Equal("300", root.Element("Settings").Element("SyncTime").Value);

            var read = new ConfigRepository().AppConfig;
            Assert.Equal(300, read.SyncWaitSeconds);
            Assert.Equal("service", read.WindowsUsername);
            Assert.Equal("secret", read.WindowsPassword);
            Assert.True(read.IsSettingsSet);
        }

        [Fact]
        public void AddCompany_IsStoredAndReadBack()
        {
            new ConfigRepository().AddCompany(NewCompany("Alfa"));

            Assert.Single(XDocument.Load(ConfigFile).Root.Element("Companies").Elements("Company"));
            // Assert.Single both checks that exactly one company was read back and returns it.
            var company = Assert.Single(new ConfigRepository().Companies);
            Assert.Equal("Alfa", company.CompanyName);
            Assert.Equal("0123456789abcdef-Alfa", company.ApiToken);
            Assert.Equal("/tmp/Alfa", company.CompanyFilePath);
            Assert.Equal("pw", company.GalbemexPassword);
        }

        [Fact]
        public void EditCompany_UpdateThenDelete()
        {
            var repo = new ConfigRepository();
            repo.AddCompany(NewCompany("Alfa"));
            repo.AddCompany(NewCompany("Beta"));

            // As the edit view does: change the stored object in place, then save the list.
            var company = repo.Companies.First(x => x.CompanyName == "Alfa");
            company.CompanyName = "Alfa AB";
            company.ApiUrl = "http://127.0.0.1:2/";
            repo.UpdateCompanies();

            var read = new ConfigRepository();
            // The order is kept through the update: the edited company stays first, so the 0 index
            // below refers to it.
            Assert.Equal(new[] { "Alfa AB", "Beta" }, read.Companies.Select(x => x.CompanyName));
            Assert.Equal("http://127.0.0.1:2/", read.Companies[0].ApiUrl);

            // The deletion goes by the new name and is saved to the file, as a third repository
            // then reads only Beta.
            read.DeleteCompany("Alfa AB");
            Assert.Equal("Beta", Assert.Single(new ConfigRepository().Companies).CompanyName);
        }

        [Fact]
        public void ReadConfig_MissingFile_GivesDefaultsAndLetsWriteSucceed()
        {
            var repo = new ConfigRepository();

            // With no file, the repository starts with no companies, a wait of 900 seconds, a page
            // size of 10 and settings marked as not set.
            Assert.Empty(repo.Companies);
            Assert.Equal(900, repo.AppConfig.SyncWaitSeconds);
            Assert.Equal(10, repo.AppConfig.MaxAnswerPageSize);
            Assert.False(repo.AppConfig.IsSettingsSet);
            // The read created the file, which the truncating write needs.
            Assert.True(File.Exists(ConfigFile));
            repo.WriteAppConfig();
            Assert.Equal(900, new ConfigRepository().AppConfig.SyncWaitSeconds);
        }

        [Fact]
        public void ReadConfig_BrokenFile_ThrowsAndKeepsFile()
        {
            // Cut-off XML: reading it must throw InvalidOperationException and leave the file byte
            // for byte as it was, not replace it with defaults.
            const string broken = "<ObveBex><Settings><SyncTime>abc</Sync";
            File.WriteAllText(ConfigFile, broken);

            Assert.Throws<InvalidOperationException>(() => new ConfigRepository());
            Assert.Equal(broken, File.ReadAllText(ConfigFile));
        }
    }
}
