/*
 * Entry point of the client: it sets up Windows Forms rendering, writes a diagnostic header to the
 * shared Logger, and turns command-line switches into the loading mode, silent mode and reboot
 * request kept on the GlobalState singleton. It then shows MainForm. A /preload run exits right
 * after the header is logged, before any window appears. When the form closes, normally or by
 * exception, the collected log is written to the temporary folder.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Properties;

namespace TeldaLin.Assist.Client
{
    public static class ValneRa
    {
        /// <summary>
        /// Windows Forms needs its UI thread in a single-threaded COM apartment, which this
        /// attribute gives the main thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Start
            Application.EnableVisualStyles();
            // This must be called before any window is created, or Windows Forms throws an
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);

            Logger instance = Logger.Instance;
            GlobalState state = GlobalState.Instance;

            // Check for administrative privileges
            try
            {
                // If reading the machine name throws, the run ends here, showing a message unless
                // the command line holds /preload; nothing is logged because AddLogHeader has not
                // run yet.
                string testAdmin = Environment.MachineName;
            }
            catch
            {
                if (!Environment.CommandLine.Contains("/preload"))
                {
                    MessageBox.Show("Not enough priviliges to run configuration.");
                }
                return;
            }

            // This should come first in log file
            AddLogHeader();

            // The header above is logged before this check, so a /preload run still records its
            // start, then returns without showing any window.
            if (Environment.CommandLine.Contains("/preload"))
            {
                // This is a trick to have Windows Installer preload the EXE to save some time
                // during installation
                return;
            }

            // Load product title
            GlobalState.Instance.ProductTitle = Settings.Default.BrandApplication;

            // Current modes
            GlobalState.Instance.LoadingMode = LoadingModes.Configure;
            // Mode switches are matched case-sensitively as substrings anywhere in the raw command
            // line, and the chain stops at the first match in this order. So a line holding both
            // /uninstall and /install gets Uninstall, and with none the mode stays Configure.
            if (Environment.CommandLine.Contains("/uninstall"))
            {
                Logger.LogDebug("Found /uninstall argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Uninstall;
            }
            else if (Environment.CommandLine.Contains("/preuninstall"))
            {
                Logger.LogDebug("Found /preuninstall argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Preuninstall;
            }
            else if (Environment.CommandLine.Contains("/modify"))
            {
                Logger.LogDebug("Found /modify argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Modify;
            }
            else if (Environment.CommandLine.Contains("/install"))
            {
                Logger.LogDebug("Found /install argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Install;
            }
            else if (Environment.CommandLine.Contains("/support"))
            {
                Logger.LogDebug("Found /support argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Support;
            }
            else if (Environment.CommandLine.Contains("/repair"))
            {
                Logger.LogDebug("Found /repair argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Repair;
            }
            else if (Environment.CommandLine.Contains("/preinstall"))
            {
                Logger.LogDebug("Found /preinstall argument.");
                GlobalState.Instance.LoadingMode = LoadingModes.Preinstall;
            }
            else if (Environment.CommandLine.Contains("/sysprecontrol"))
            {
                Logger.LogDebug("Found /sysprecontrol argument");
                GlobalState.Instance.LoadingMode = LoadingModes.SysPreControl;
            }

            // Silent modes
            if (GlobalState.Instance.LoadingMode != LoadingModes.Configure && GlobalState.Instance.LoadingMode != LoadingModes.Support)
            {
                // Silent flags are matched after lower-casing, so /QN works too, and /qn takes
                // precedence over /qb; in Configure and Support modes both are ignored and
                // SilentMode is left unchanged.
                if (Environment.CommandLine.ToLower().Contains("/qn"))
                {
                    Logger.LogDebug("Found /qn argument.");
                    GlobalState.Instance.SilentMode = SilentModes.Fully;
                }
                else if (Environment.CommandLine.ToLower().Contains("/qb"))
                {
                    Logger.LogDebug("Found /qb argument.");
                    GlobalState.Instance.SilentMode = SilentModes.Partially;
                }
            }

            // Requirest to reboot?
            if (Environment.CommandLine.Contains("/requestreboot"))
            {
                Logger.LogDebug("Found /requestreboot argument.");
                GlobalState.Instance.RequestReboot = true;
            }

            // Check with user
            if (!WindowsUserRunAsAdmin.CheckAdminAndRestartIfNeeded())
                return;

            // Run application
            try
            {
                // Blocks until MainForm closes, running the message loop on this STA thread with
                // the modes and title already set on GlobalState.
                Application.Run(new MainForm());
            }
            catch (Exception x)
            {
                // The exception is logged and rethrown with its original stack; the finally block
                // below still runs as it propagates.
                Logger.LogError("Unhandled exception caught!\n{0}", x.ToString());
                throw;
            }
            finally
            {
                // Runs on both normal exit and exception, writing the log under the temp folder
                // with a name built from the product title read from Settings above.
                Logger.Instance.Save(System.IO.Path.GetTempPath(), "ValneRa " + GlobalState.Instance.ProductTitle, false);
            }
        }

        /// <summary>
        /// Besides logging build, path, command line, cultures, uptime and OS details, this sets
        /// GlobalState.PreferredCulture and applies it to the main thread's UI culture, so it must
        /// run before any localized text is shown.
        /// </summary>
        private static void AddLogHeader()
        {
            // General
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Logger.LogDebug("ValneRa started.");
            Logger.LogDebug("Using {0} build {1}", assembly.ManifestModule, assembly.GetName().Version);
            Logger.LogDebug("Executable path is '{0}'.", assembly.Location);
            Logger.LogDebug("Command line: {0}.", Environment.CommandLine);
            Logger.LogDebug("Current culture is {0}, {1}.",
                Application.CurrentCulture.Name, Application.CurrentCulture.EnglishName);
            Logger.LogDebug("Current input culture is {0}, {1}.",
                Application.CurrentInputLanguage.Culture.Name, Application.CurrentInputLanguage.Culture.EnglishName);
            Logger.LogDebug("Current UI language is {0}, {1}.",
                Thread.CurrentThread.CurrentUICulture.Name, Thread.CurrentThread.CurrentUICulture.EnglishName);

            // Settings
            GlobalState.Instance.PreferredCulture = Settings.Default.DefaultCulture;
            // Presence is checked case-sensitively, but the position is found ignoring case. The
            // culture name is taken as exactly the five characters after the nine-character
            // switch, so /culture:de-DE yields de-DE. A name that is too short or is not accepted
            // by CultureInfo throws; the error is logged and the Settings default is kept.
            if (Environment.CommandLine.Contains("/culture:"))
            {
                int culturePosition = Environment.CommandLine.IndexOf("/culture:", StringComparison.InvariantCultureIgnoreCase);
                if (culturePosition > -1)
                {
                    Logger.LogDebug("Found /culture argument.");
                    try
                    {
                        string cultureName = Environment.CommandLine.Substring(culturePosition + 9, 5);
                        GlobalState.Instance.PreferredCulture = new System.Globalization.CultureInfo(cultureName);
                    }
                    catch
                    {
                        Logger.LogError("Invalid /culture.");
                    }
                }
            }
            // Only the UI culture of this thread changes, while the formatting culture stays as it
            // was; Worker.Perform repeats this step on the thread that runs it.
            if (Thread.CurrentThread.CurrentUICulture != GlobalState.Instance.PreferredCulture)
            {
                Thread.CurrentThread.CurrentUICulture = GlobalState.Instance.PreferredCulture;
                Logger.LogDebug("Changed UI culture to {0}, {1}.", Thread.CurrentThread.CurrentUICulture.Name, Thread.CurrentThread.CurrentUICulture.EnglishName);
            }

            // Time 
            Logger.LogDebug("Local time is {0}.", DateTime.Now.ToString());
            // Example: 5,400,000 ms is 1 hour 30 minutes, so the second branch logs "1 hours and
            // 30 minutes". Read unsigned, the tick count stays right past 24.9 days of uptime.
            TimeSpan uptime = TimeSpan.FromMilliseconds((uint)Environment.TickCount);
            // Only whole units are logged: under an hour shows minutes and seconds, under a day
            // hours and minutes, otherwise days, hours and minutes.
            if (uptime.TotalHours < 1)
            {
                Logger.LogDebug("Computer was last rebooted {0} minutes and {1} seconds ago.",
                    uptime.Minutes, uptime.Seconds);
            }
            else if (uptime.TotalDays < 1)
            {
                Logger.LogDebug("Computer was last rebooted {0} hours and {1} minutes ago.",
                    uptime.Hours, uptime.Minutes);
            }
            else
            {
                Logger.LogDebug("Computer was last rebooted {0} days, {1} hours and {2} minutes ago.",
                    uptime.Days, uptime.Hours, uptime.Minutes);
            }

            // System
            Logger.LogDebug("Local machine name is {0}.", Environment.MachineName);
            Logger.LogDebug("Launching user is {0}\\{1}.", Environment.UserDomainName, Environment.UserName);
            Logger.LogDebug("Operating system version is {0}.", Environment.OSVersion.ToString());
            Logger.LogDebug("Service pack level is {0}.", SystemUtility.GetOSServicePack());
            if (SystemUtility.IsOs64())
            {
                Logger.LogDebug("This is a 64bit OS.");
            }
            else
            {
                Logger.LogDebug("This is a 32bit OS.");
            }
        }
    }
}
