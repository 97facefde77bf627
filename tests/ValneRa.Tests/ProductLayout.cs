using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Addon.Administration;
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using Xunit;

namespace ValneRa.Tests
{
    /// <summary>
    /// A product laid out by the installer stand-in in a fresh temp folder and removed again with
    /// --remove; ValneRa.exe run on it as a process, or a plug-in task performed on the test thread.
    /// </summary>
    internal sealed class ProductLayout : IDisposable
    {
        public static readonly string Bin = FindBin(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory));
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "ValneRa Galbemex Administration.log");
        // One folder for every layout: a process keeps the product's libraries loaded from where it first found them.
        public readonly string Root = Path.Combine(Path.GetTempPath(), "valnera-product") + "/";

        static ProductLayout()
        {
            // The plug-in is not copied beside the tests: it is used from beside ValneRa.exe, as the program finds it.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith("Addon.Administration,") ? Plugin : null;
        }

        public ProductLayout(string options)
        {
            try
            {
                Mono(Path.Combine(Bin, "stubs", "ProductInstaller.exe"), Root + " " + options);
                ForgetRegistryCache();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public static Assembly Plugin
        {
            get { return Assembly.LoadFrom(Path.Combine(Bin, "ValneRa", "Addon.Administration.dll")); }
        }

        public string SqlData
        {
            get { return Root + "MSSQL12.GALBEMEX/MSSQL/Data/"; }
        }

        public static object AppPathsValue(string name)
        {
            using (RegistryKey key = SystemUtility.GetLocalMachineSoftwareKey32().OpenSubKey(@"Microsoft\Windows\CurrentVersion\App Paths\BraneliaAdm.Exe"))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>Runs ValneRa.exe with the switches and returns the log it saved on closing.</summary>
        public static string Run(string arguments)
        {
            File.Delete(LogFile);
            Mono(Path.Combine(Bin, "ValneRa", "ValneRa.exe"), arguments);
            return File.ReadAllText(LogFile);
        }

        /// <summary>Creates the plug-in task of the type as TaskLoader does, performs it as the worker does and returns the steps it reported.</summary>
        public static List<KeyValuePair<string, StatusTypes>> Perform(TaskType type)
        {
            ITask task = Plugin.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(ITask).IsAssignableFrom(t))
                .Select(t => (ITask)Activator.CreateInstance(t, true)).Single(t => t.TaskType == type);
            var steps = new List<KeyValuePair<string, StatusTypes>>();
            task.ProgressStatusChanged += (sender, e) => steps.Add(new KeyValuePair<string, StatusTypes>(e.Name, e.Status));
            GlobalState.Instance.SelectedTaskType = type;
            GlobalState.Instance.ProductTitle = task.ProductName;
            task.Perform(Logger.Instance, GlobalState.Instance);
            return steps;
        }

        /// <summary>Test classes call this in their constructor, before a test method naming plug-in types is compiled.</summary>
        public static void UsePlugin()
        {
        }

        public static bool HasIssue(AdminIssueFactory.AdminIssueType type, int detail = 0)
        {
            return GlobalState.Instance.Results.Issues.OfType<BaseIssue>().Any(i => i.Id == 3000 + (int)type && (detail == 0 || i.DetailsList.Contains("Felkod: " + i.Id + "-" + detail)));
        }

        public void Dispose()
        {
            Mono(Path.Combine(Bin, "stubs", "ProductInstaller.exe"), Root + " --remove");
            File.Delete(LogFile);
        }

        /// <summary>
        /// Mono serves a registry key from memory while any handle to it is open in the process, and the
        /// tasks leave some open; forgetting those copies lets this process see what the installer wrote.
        /// </summary>
        private static void ForgetRegistryCache()
        {
            Type keyHandler = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler");
            var cache = (System.Collections.Hashtable)keyHandler.GetField("dir_to_handler", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (keyHandler)
            {
                cache.Clear();
            }
        }

        private static string FindBin(DirectoryInfo folder)
        {
            return File.Exists(Path.Combine(folder.FullName, "Enterprise.sln")) ? Path.Combine(folder.FullName, "bin") : FindBin(folder.Parent);
        }

        private static void Mono(string program, string arguments)
        {
            var info = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments) { UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    process.WaitForExit();
                }
                Assert.True(process.HasExited && process.ExitCode == 0, Path.GetFileName(program) + " " + arguments + " failed or timed out");
            }
        }
    }
}
