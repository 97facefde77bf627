/*
 * Checks the rules the tasks are built on. These include how the installed type is detected, which
 * tasks the loader keeps per loading mode, reading and writing ini files, how Modify derives
 * CommonFiles and CommonApp, database backup and restore, and the .reg text the support file
 * collector writes. Some tests drive ValneRa through ProductLayout.Run and parse its log. Others
 * call static helpers such as AdministrationBaseTask._GetPrivateProfileString directly. State
 * outside a test, such as GlobalState.LoadingMode, temp files and registry keys, is reset or
 * removed in finally blocks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Addon.Administration;
using Microsoft.Win32;
using TeldaLin.Assist.Client;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.Misc;
using TeldaLin.Assist.Core.SupportFile;
using Xunit;

namespace ValneRa.Tests
{
    /// <summary>
    /// The rules the tasks rest on: the installed type, the loader's choice of tasks, ini files,
    /// Modify's path handling, the database backup and restore, and the support file's .reg form.
    /// </summary>
    public class TaskRulesTests
    {
        public TaskRulesTests()
        {
            ProductLayout.UsePlugin();
        }

        // Read from the log of a run: the plug-in leaves the App Paths key open, and Mono's registry
        // then keeps serving that key's old values to this process.
        [Theory]
        [InlineData("--type Server", InstalledType.Server)]
        [InlineData("--type StandAlone", InstalledType.OldAccounting)]
        [InlineData("--type Klient", InstalledType.Workstation)]
        [InlineData(null, InstalledType.None)]
        public void GetInstalledTypeFollowsInstallTypeAndShare(string layout, InstalledType expected)
        {
            // A using on null is allowed and disposes nothing, so the null case runs with no
            // product layout and expects InstalledType.None.
            using (layout == null ? null : new ProductLayout(layout))
            {
                string log = ProductLayout.Run("/preinstall /qn");

                // Takes the single log line holding "GetInstalledType returning: " and its last
                // word. For "... GetInstalledType returning: Server" that is "Server", which is
                // then parsed into the enum.
                string type = log.Split('\n').Single(l => l.Contains("GetInstalledType returning: ")).Split(' ').Last().Trim();
                Assert.Equal(expected, (InstalledType)Enum.Parse(typeof(InstalledType), type));
            }
        }

        [Theory]
        [InlineData(LoadingModes.Configure, 11)]
        [InlineData(LoadingModes.Modify, 1)]
        public void TaskLoaderKeepsAllTasksInConfigureAndTheSwitchsTypeOtherwise(LoadingModes mode, int count)
        {
            // LoadingMode is process-wide state, so it is restored to Configure in finally for the
            // other tests.
            GlobalState.Instance.LoadingMode = mode;
            try
            {
                var loader = new TaskLoader();
                loader.Load(Path.Combine(ProductLayout.Bin, "ValneRa"));
                // The loader fills Plugins over time. The test waits up to 30 seconds for the
                // expected count, then sleeps a further second so that any extra task still
                // loading would show up and fail the equality below.
                Assert.True(SpinWait.SpinUntil(() => loader.Plugins.Count >= count, 30000));
                Thread.Sleep(1000);

                var names = loader.Plugins.Select(t => t.Name).OrderBy(n => n);
                // Configure must yield one task per TaskType name (11 in the data), while Modify
                // must yield only "Modify".
                Assert.Equal(mode == LoadingModes.Configure ? Enum.GetNames(typeof(TaskType)).OrderBy(n => n).ToArray() : new[] { "Modify" }, names);
            }
            finally
            {
                GlobalState.Instance.LoadingMode = LoadingModes.Configure;
            }
        }

        [Fact]
        public void IniReadGivesTheDefaultForAMissingFileSectionOrKeyAndCutsToSize()
        {
            string ini = Path.GetTempFileName();
            try
            {
                File.WriteAllText(ini, "[Company]\r\nPath = C:\\Data\\\r\n");

                // A missing file, a missing section and a missing key each return the default.
                Assert.Equal("none", AdministrationBaseTask._GetPrivateProfileString("Company", "Path", "none", 64, ini + ".missing"));
                Assert.Equal("none", AdministrationBaseTask._GetPrivateProfileString("Backup", "Path", "none", 64, ini));
                // "company" still matches [Company], since sections match without regard to case,
                // but the key Name is absent.
                Assert.Equal("none", AdministrationBaseTask._GetPrivateProfileString("company", "Name", "none", 64, ini));
                // Section and key match regardless of case, and the spaces around '=' are dropped
                // from the value.
                Assert.Equal("C:\\Data\\", AdministrationBaseTask._GetPrivateProfileString("COMPANY", "path", "none", 64, ini));
                // A size of 4 keeps 3 characters, "C:\" from "C:\Data\", leaving room for a
                // terminator as GetPrivateProfileString does.
                Assert.Equal("C:\\", AdministrationBaseTask._GetPrivateProfileString("Company", "Path", "", 4, ini));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void IniWriteCreatesTheFileThenUpdatesInPlaceKeepingOtherLines()
        {
            // A fresh GUID name guarantees the file does not exist, so the first write must create
            // it.
            string ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                Assert.True(AdministrationBaseTask._WritePrivateProfileString("InstallSet", "WMax", "Y", ini));
                // A comment, a blank line and a second section are appended so the test can show
                // that unrelated lines survive later writes.
                File.AppendAllText(ini, "; note\r\n\r\n[WinSize]\r\nMaximizedApp=0\r\n");

                // "winsize" finds [WinSize] regardless of case and replaces MaximizedApp's value
                // on its existing line.
                AdministrationBaseTask._WritePrivateProfileString("winsize", "MaximizedApp", "1", ini);
                // A new key goes at the end of its section's lines: after "; note", but before the
                // blank line that precedes [WinSize].
                AdministrationBaseTask._WritePrivateProfileString("InstallSet", "Done", "1", ini);

                Assert.Equal(new[] { "[InstallSet]", "WMax=Y", "; note", "Done=1", "", "[WinSize]", "MaximizedApp=1" }, File.ReadAllLines(ini));
                Assert.Equal("Y", AdministrationBaseTask._GetPrivateProfileString("InstallSet", "WMax", "", 16, ini));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void ModifyKeepsAPathEndingInASeparatorAndTakesItsParentAsCommonApp()
        {
            using (var product = new ProductLayout(""))
            {
                // The C# literal ends in two backslashes. They collapse to a single trailing
                // backslash in CommonFiles, and CommonApp becomes the parent, i.e. Root without
                // its '/' plus '\'.
                ProductLayout.Run("/modify /qn common=" + product.Root + "Ini\\\\");

                Assert.Equal(product.Root + "Ini\\", ProductLayout.AppPathsValue("CommonFiles"));
                Assert.Equal(product.Root.TrimEnd('/') + "\\", ProductLayout.AppPathsValue("CommonApp"));
            }
        }

        [Fact]
        public void ModifyToAMissingFolderReportsDetail3AndChangesNothing()
        {
            using (var product = new ProductLayout(""))
            {
                string log = ProductLayout.Run("/modify /qn common=" + product.Root + "Saknas");

                // The missing folder is reported as code 3002, and its "Felkod" line carries
                // detail 3.
                Assert.Contains("(Code 3002)", log);
                Assert.Contains("* Felkod: 3002-3", log);
                Assert.Equal(product.Root + "Data/Gemensamma filer/", ProductLayout.AppPathsValue("CommonFiles"));
                // The "modified" value may be absent after a failed Modify, so null is treated as
                // 0.
                Assert.Equal(0, ProductLayout.AppPathsValue("modified") ?? 0);
            }
        }

        [Fact]
        public void BackupCopiesEveryUserDatabaseAndRestoreBringsOneBack()
        {
            using (var product = new ProductLayout("--sql"))
            {
                File.WriteAllText(product.SqlData + "Firma.mdf", "firma");
                // master.mdf is a system database, so the backup must skip it and produce only
                // Firma.bak.
                File.WriteAllText(product.SqlData + "master.mdf", "master");
                string backups = product.Root + "Backup";

                Assert.True(SqlServerUtility.BackupAllDatabases(MiscUtilities.GetSQLServer(), backups));
                Assert.Equal(new[] { "Firma.bak" }, Directory.GetFiles(backups).Select(Path.GetFileName));

                // Overwriting the database file and then restoring must bring the backed-up
                // content "firma" back.
                File.WriteAllText(product.SqlData + "Firma.mdf", "changed");
                Assert.True(SqlServerUtility.RestoreDatabase(MiscUtilities.GetSQLServer(), backups + "/Firma.bak"));
                Assert.Equal("firma", File.ReadAllText(product.SqlData + "Firma.mdf"));
            }
        }

        [Fact]
        public void SupportFileWritesRegistryValuesInTheRegFileForm()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            bool hadDesktop = Directory.Exists(desktop);
            // The collector is created without a product layout because only the registry text is
            // checked.
            var collector = new SupportFileCollector();
            collector.Initialize();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ValneRaTests"))
                {
                    key.SetValue("Path", @"C:\Program\");
                    // The quotes in the value name test escaping, and DWord tests the dword form.
                    key.SetValue("Say \"hi\"", 1, RegistryValueKind.DWord);
                    key.SetValue("Lines", new[] { "a", "b" });
                    collector.AddKey(key);
                }

                using (ZipArchive archive = ZipFile.OpenRead(collector.FileName))
                using (var reader = new StreamReader(archive.Entries.Single().Open(), Encoding.Unicode))
                {
                    string text = reader.ReadToEnd();
                    // Backslashes and quotes in names and data are doubled or escaped as in .reg
                    // files.
                    Assert.Contains("\"Path\"=\"C:\\\\Program\\\\\"\r\n", text);
                    Assert.Contains("\"Say \\\"hi\\\"\"=dword:00000001\r\n", text);
                    // Multi-strings are written as hex(7) UTF-16LE bytes with each string
                    // null-terminated plus a closing null. "a" gives 61,00 then 00,00, "b" gives
                    // 62,00,00,00, and the list ends with 00,00.
                    Assert.Contains("\"Lines\"=hex(7):61,00,00,00,62,00,00,00,00,00\r\n", text);
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\ValneRaTests", false);
                File.Delete(collector.FileName);
                if (!hadDesktop)
                {
                    Directory.Delete(desktop);
                }
            }
        }
    }
}
