/*
 * End-to-end checks of each ValneRa task. Most tests build a ProductLayout with options such as
 * "--sql" inside a using block. They run the program through ProductLayout.Run with a task switch
 * and "/qn", then assert on the returned log text, on App Paths values read through
 * ProductLayout.AppPathsValue, on files under the layout's Root and SqlData folders, and on the
 * smi32 log. Tasks started only from the chooser go through ProductLayout.Perform with a TaskType;
 * it returns the section/status steps, and ProductLayout.HasIssue checks what was reported.
 * Registry keys, backup folders, copies and zip files that a test creates outside the layout are
 * removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Addon.Administration;
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Utilities.CommonIssues;
using TeldaLin.Assist.Core;
using Xunit;

namespace ValneRa.Tests
{
    /// <summary>
    /// Each task run as its users run it: ValneRa.exe with the task's switch on an installed product,
    /// or, for the tasks only the chooser starts, the task performed as the program's worker does.
    /// </summary>
    public class TaskEndToEndTests
    {
        /// <summary>
        /// Shared log of smi32 runs; the install and pre-uninstall tests search it for the
        /// '/regserver' and '/unregserver' arguments to show which registration was started.
        /// </summary>
        private static readonly string SmiLog = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "/Galbemex Smi/smi32.log";

        /// <summary>
        /// xUnit builds a new instance for every test method, so UsePlugin runs before each test.
        /// </summary>
        public TaskEndToEndTests()
        {
            ProductLayout.UsePlugin();
        }

        [Fact]
        public void InstallConfiguresTypeDatabaseIniAndSmi()
        {
            using (var product = new ProductLayout("--sql"))
            {
                // Run returns the run's log as text; the assertions below read both that log and
                // the side effects left in the layout.
                string log = ProductLayout.Run("/install /qn");

                Assert.Equal("Server", ProductLayout.AppPathsValue("InstalledTypeForSql"));
                // A plain install leaves "modified" at 0; the Modify test expects 1 after a
                // rewrite, so the two tests together pin the flag's meaning.
                Assert.Equal(0, ProductLayout.AppPathsValue("modified"));
                Assert.True(File.Exists(product.SqlData + "BRANELIA_Adm_Ovnbol.mdf"));
                Assert.Contains("WMax=Y", File.ReadAllText(product.Root + "Ini/spcsadm.ini"));
                Assert.Contains("'/regserver'", File.ReadAllText(SmiLog));
                // The log lists each reported issue as a "Title:" line with its code; install is
                // expected to raise code 1000.
                Assert.Contains("Title: Inloggningsläget för SQL Server har ändrats (Code 1000)", log);
                Assert.Contains("Starting task Install v18.0.0.0.", log);
            }
        }

        [Fact]
        public void PreInstallMovesOldDatabaseFilesIntoTheInstance()
        {
            using (var product = new ProductLayout("--sql"))
            {
                string old = product.Root + "OldData";
                Directory.CreateDirectory(old);
                File.WriteAllText(old + "/Firma.mdf", "firma");
                File.WriteAllText(old + "/master.mdf", "master");
                // The pre-install task reads DatabaseFilesOrgPath from the 32-bit view's RenvaFen
                // key, so the value is planted there before the run.
                RegistryKey software = SystemUtility.GetLocalMachineSoftwareKey32();
                try
                {
                    using (RegistryKey key = software.CreateSubKey("RenvaFen"))
                    {
                        key.SetValue("DatabaseFilesOrgPath", old);
                    }

                    ProductLayout.Run("/preinstall /qn");

                    // Firma.mdf must arrive in the instance folder with its content intact, while
                    // master.mdf stays behind: only the user database is moved.
                    Assert.Equal("firma", File.ReadAllText(product.SqlData + "Firma.mdf"));
                    Assert.False(File.Exists(product.SqlData + "master.mdf"));
                    // The old folder is kept as a sibling named with the "_Backup" suffix, e.g.
                    // Root + "OldData_Backup".
                    Assert.True(Directory.Exists(old + "_Backup"));
                    using (RegistryKey key = software.OpenSubKey("RenvaFen"))
                    {
                        // SqlData ends with '/', but the task stores the target path without a
                        // trailing separator, hence the TrimEnd.
                        Assert.Equal(product.SqlData.TrimEnd('/'), key.GetValue("DatabaseFilesTargetPath"));
                    }
                }
                finally
                {
                    // Passing false keeps the cleanup from throwing when the key is already gone,
                    // e.g. if CreateSubKey failed.
                    software.DeleteSubKeyTree("RenvaFen", false);
                }
            }
        }

        [Fact]
        public void UninstallRemovesTheAppPathsKey()
        {
            using (var product = new ProductLayout(""))
            {
                string log = ProductLayout.Run("/uninstall /qn");

                Assert.Null(ProductLayout.AppPathsValue("Path"));
                Assert.Contains("Starting uninstall.", log);
            }
        }

        [Fact]
        public void PreUninstallUnregistersSmiDropsTheInstalledTypeAndCopiesValneRa()
        {
            // Pre-uninstall copies ValneRa and its plug-in here, outside the layout, so the folder
            // is removed in the finally block.
            string copy = Path.Combine(Path.GetTempPath(), "AdminValneRa");
            using (var product = new ProductLayout("--sql"))
            {
                try
                {
                    // Install runs first so that InstalledTypeForSql exists and the pre-uninstall
                    // has something to drop.
                    ProductLayout.Run("/install /qn");
                    string log = ProductLayout.Run("/preuninstall /qn");

                    Assert.Null(ProductLayout.AppPathsValue("InstalledTypeForSql"));
                    Assert.Contains("'/unregserver'", File.ReadAllText(SmiLog));
                    Assert.Contains("UnRegisterComServer: Started smi32.exe /unregserver.", log);
                    Assert.True(File.Exists(Path.Combine(copy, "ValneRa.exe")));
                    Assert.True(File.Exists(Path.Combine(copy, "Addon.Administration.dll")));
                }
                finally
                {
                    if (Directory.Exists(copy))
                    {
                        Directory.Delete(copy, true);
                    }
                }
            }
        }

        [Fact]
        public void ModifyRewritesTheCommonPathsAndMarksModified()
        {
            using (var product = new ProductLayout(""))
            {
                Directory.CreateDirectory(product.Root + "Ny data/Gemensamma");

                // The value is quoted because the path contains a space ("Ny data").
                ProductLayout.Run("/modify /qn common=\"" + product.Root + "Ny data/Gemensamma\"");

                // CommonFiles gets the given folder with a trailing backslash, and CommonApp gets
                // its parent. For Root + "Ny data/Gemensamma", that gives Root + "Ny
                // data/Gemensamma\" and Root + "Ny data\".
                Assert.Equal(product.Root + "Ny data/Gemensamma\\", ProductLayout.AppPathsValue("CommonFiles"));
                Assert.Equal(product.Root + "Ny data\\", ProductLayout.AppPathsValue("CommonApp"));
                Assert.Equal(1, ProductLayout.AppPathsValue("modified"));
            }
        }

        [Fact]
        public void RepairRestoresAndRepairsTheDemoDatabase()
        {
            using (var product = new ProductLayout("--sql"))
            {
                // Repair needs the "--sql" layout because it both restores the demo database file
                // and runs the repair procedure.
                string log = ProductLayout.Run("/repair /qn");

                Assert.Contains("Starting task Repair v18.0.0.0.", log);
                Assert.True(File.Exists(product.SqlData + "BRANELIA_Adm_Ovnbol.mdf"));
                // The procedure log names the server instance and the demo database that the
                // repair connected to.
                Assert.Contains("ConnectRepairDB server '(local)\\GALBEMEX', database 'BRANELIA_Adm_Ovnbol'", File.ReadAllText(product.Root + "Program/SafSQLProcedures.log"));
            }
        }

        [Fact]
        public void SysPreControlBacksTheDatabasesUp()
        {
            // The backup root may already hold folders from other runs; the snapshot lets the test
            // find its own folder as the set difference.
            string backups = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/Galbemex database backup";
            string[] before = Directory.Exists(backups) ? Directory.GetDirectories(backups) : new string[0];
            using (var product = new ProductLayout("--sql"))
            {
                try
                {
                    File.WriteAllText(product.SqlData + "Firma.mdf", "firma");

                    string log = ProductLayout.Run("/sysprecontrol /qn");

                    // Single() also asserts that the task made exactly one new backup folder.
                    string folder = Directory.GetDirectories(backups).Except(before).Single();
                    // The backup of Firma.mdf is written as Firma.bak with the same content.
                    Assert.Equal("firma", File.ReadAllText(folder + "/Firma.bak"));
                    Assert.Contains("SysPreControl returned SysPreControl_Success", log);
                }
                finally
                {
                    if (Directory.Exists(backups))
                    {
                        // Only folders this run added are deleted, so earlier backups survive.
                        Array.ForEach(Directory.GetDirectories(backups).Except(before).ToArray(), d => Directory.Delete(d, true));
                        // The root folder itself is deleted only if it held no folders before and
                        // is now empty.
                        if (before.Length == 0 && Directory.GetFileSystemEntries(backups).Length == 0)
                        {
                            Directory.Delete(backups);
                        }
                    }
                }
            }
        }

        [Fact]
        public void AllErrorsListsEveryIssueTypeAndConfiguresNothing()
        {
            using (var product = new ProductLayout(""))
            {
                string log = ProductLayout.Run("/install /qn /allerrors");

                // One "\tTitle: " line is expected per value of both issue enums, e.g. 20 admin
                // types and 8 common types give 28 lines.
                int types = Enum.GetValues(typeof(AdminIssueFactory.AdminIssueType)).Length + Enum.GetValues(typeof(CommonIssueType)).Length;
                Assert.Equal(types, log.Split('\n').Count(line => line.StartsWith("\tTitle: ")));
                // /allerrors makes the task list every issue and stop before doing any work, which
                // is why InstalledTypeForSql stays unset.
                Assert.Contains("InitTask: Action aborted due to parameter '/allerrors'", log);
                Assert.Null(ProductLayout.AppPathsValue("InstalledTypeForSql"));
            }
        }

        // The support task asks for consent in a message box, so a process run never ends without a
        // click: it is performed here and the dialog's OK button is clicked. On Mono it stops where it
        // looks for the Windows folder (Environment.SystemDirectory is empty) and reports that.
        [Fact]
        public void SupportFileCollectsIntoAZipAfterConsent()
        {
            // The support file can create the desktop folder; it is deleted afterwards only if it
            // did not exist before.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            bool hadDesktop = Directory.Exists(desktop);
            using (var product = new ProductLayout(""))
            {
                // Started before the task so it is already polling when the consent box opens. It
                // is a background thread, so it cannot keep the test process alive if no box ever
                // appears.
                var clicker = new Thread(ClickOk) { IsBackground = true };
                clicker.Start();

                // Its dialog runs on the one UI thread that the GUI tests use too.
                GuiFlow.OnUiThread(() => ProductLayout.Perform(TaskType.SupportFile));

                // The zip's path is read from the shared GlobalState after the task returns, so it
                // can be opened and then deleted.
                string zip = GlobalState.Instance.SupportFile.FileName;
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(zip))
                    {
                        // Files are collected before the step that fails on Mono, so the program's
                        // executable is already in the archive.
                        Assert.Contains(archive.Entries, e => e.FullName.IndexOf("braneliaadm.exe", StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                    Assert.True(ProductLayout.HasIssue(AdminIssueFactory.AdminIssueType.CreateSupportFileError));
                }
                finally
                {
                    File.Delete(zip);
                    if (!hadDesktop)
                    {
                        Directory.Delete(desktop);
                    }
                }
            }
        }

        [Fact]
        public void RepairDatabaseRepairsAllDatabases()
        {
            using (var product = new ProductLayout("--sql"))
            {
                // Perform returns the section/status pairs in the order they were set.
                var steps = ProductLayout.Perform(TaskType.RepairDatabase);

                // The sequence must be exactly NotStarted, InProgress, Completed; a Failed step or
                // any extra step would break this equality.
                Assert.Equal(new[] { StatusTypes.NotStarted, StatusTypes.InProgress, StatusTypes.Completed }, steps.Select(s => s.Value).ToArray());
                Assert.Contains("ConnectRepairAllDB server '(local)\\GALBEMEX', common database 'SPCSADM_COMMON'", File.ReadAllText(product.Root + "Program/SafSQLProcedures.log"));
            }
        }

        [Fact]
        public void RestoreDatabasePwdStartsTheProgramWithPwdAdm()
        {
            using (var product = new ProductLayout(""))
            {
                var steps = ProductLayout.Perform(TaskType.RestoreDatabasePwd);

                Assert.Equal(StatusTypes.Completed, steps.Last().Value);
                // The task is expected to start the program with the /PWDADM switch, which the
                // program's own log records.
                Assert.Contains("started with '/PWDADM'", File.ReadAllText(product.Root + "Program/BraneliaAdm.log"));
            }
        }

        // Reading folder permissions is not supported on Mono; the task reports that as its error.
        [Fact]
        public void SetFactoryDefaultReportsWhatItCouldNotReset()
        {
            using (var product = new ProductLayout(""))
            {
                var steps = ProductLayout.Perform(TaskType.SetFactoryDefault);

                // The last step is still InProgress: the task stopped inside the settings section
                // when permissions could not be read.
                Assert.Equal(new KeyValuePair<string, StatusTypes>(AdminGuiFactory.SectionSettings, StatusTypes.InProgress), steps.Last());
                // Reported as UnexplainedError with the extra value 106, alongside the exception
                // text in the logger.
                Assert.True(ProductLayout.HasIssue(AdminIssueFactory.AdminIssueType.UnexplainedError, 106));
                Assert.Contains("Exception in SetFactoryDefault: System.PlatformNotSupportedException", Logger.Instance.ToString());
            }

            // The invoicing product has no share to recreate, so a missing data folder is its only fault.
            var settings = (System.Configuration.SettingsBase)ProductLayout.Plugin.GetType("Addon.Administration.AdmSettings").GetProperty("Default").GetValue(null);
            // AdmSettings.Default is shared by the whole process, so ProductName is set inside try
            // and restored in finally, keeping later tests on the administration product.
            using (var product = new ProductLayout("--product \"Galbemex Fakturering\""))
            {
                try
                {
                    settings["ProductName"] = "Galbemex Fakturering";
                    // Removing the Data folder produces the one fault this product can hit, and
                    // RestoreFailedDirNotExistError reports it.
                    Directory.Delete(product.Root + "Data", true);
                    var steps = ProductLayout.Perform(TaskType.SetFactoryDefault);

                    Assert.Equal(new KeyValuePair<string, StatusTypes>(AdminGuiFactory.SectionSettings, StatusTypes.Failed), steps.Last());
                    Assert.True(ProductLayout.HasIssue(AdminIssueFactory.AdminIssueType.RestoreFailedDirNotExistError));
                }
                finally
                {
                    settings["ProductName"] = "Galbemex Administration";
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms for up to 600 rounds, about 60 seconds, for an open form whose type
        /// name is MessageBoxForm. It sets DialogResult through Invoke because the form belongs to
        /// the UI thread, and setting DialogResult closes a modal dialog.
        /// InvalidOperationException, raised for example when OpenForms changes during enumeration
        /// or the handle does not exist yet, is ignored and the next round tries again.
        /// </summary>
        private static void ClickOk()
        {
            for (int i = 0; i < 600; i++)
            {
                Thread.Sleep(100);
                try
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        box.Invoke((Action)(() => box.DialogResult = DialogResult.OK));
                        return;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }
}
