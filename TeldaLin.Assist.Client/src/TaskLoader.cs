/*
 * Scans a folder's DLLs on a background thread, creates every concrete class that implements
 * ITask, and appends to Plugins the tasks the current loading mode wants. When the scan ends it
 * invokes the owner form's taskLoadingComplete on the UI thread. Plugins is filled from the loader
 * thread, so the form should read it only after that callback. OwnerForm has to be set before
 * Load, or no completion is signalled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client
{
    /// <summary>
    /// Finds the tasks in the plug-in assemblies beside the program, off the UI thread, and tells
    /// the owner form when it is done.
    /// </summary>
    public class TaskLoader
    {
        private readonly List<ITask> plugins = new List<ITask>();

        public MainForm OwnerForm { get; set; }

        public List<ITask> Plugins
        {
            get { return plugins; }
        }

        public void Load(string folder)
        {
            Thread loadThread = new Thread(() => LoadTasks(folder));
            loadThread.Name = "Task Loader";
            // A background thread does not keep the process alive if the program closes during the
            // scan.
            loadThread.IsBackground = true;
            loadThread.Start();
        }

        private void LoadTasks(string folder)
        {
            string[] files = Directory.GetFiles(folder, "*.dll");
            // Sorting by file name, ignoring case, gives the files, and so the tasks of different
            // DLLs, the same order on every run.
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                try
                {
                    // An exception from loading the file, from GetTypes or from a task's
                    // constructor ends the scan of that file only. Tasks already added from it
                    // stay in the list, and a DLL that is not a .NET assembly is simply skipped.
                    foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(ITask).IsAssignableFrom(type))
                        {
                            // true allows a non-public parameterless constructor; a class without
                            // any parameterless constructor throws, which ends that file's scan.
                            ITask task = (ITask)Activator.CreateInstance(type, true);
                            if (IsWanted(task, GlobalState.Instance.LoadingMode))
                            {
                                Logger.LogDebug("Loaded task {0} from {1}.", task.Name, Path.GetFileName(file));
                                plugins.Add(task);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogDebug("Skipped {0}: {1}", Path.GetFileName(file), ex.Message);
                }
            }

            if (OwnerForm != null)
            {
                // Invoke blocks the loader thread until the delegate has run on the UI thread, and
                // it needs the form's window handle to exist at that moment.
                OwnerForm.Invoke(OwnerForm.taskLoadingComplete);
            }
        }

        /// <summary>
        /// Configure and AutomaticTask keep every task; a switch keeps the tasks of its type.
        /// </summary>
        private static bool IsWanted(ITask task, LoadingModes mode)
        {
            // RepairDatabase, RestoreDatabasePwd and SetFactoryDefault tasks match no case here,
            // so only modes that fall to default keep them.
            switch (mode)
            {
                case LoadingModes.Install:
                    return task.TaskType == TaskType.Install;
                case LoadingModes.Preinstall:
                    return task.TaskType == TaskType.PreInstall;
                case LoadingModes.Uninstall:
                    return task.TaskType == TaskType.Uninstall;
                case LoadingModes.Preuninstall:
                    return task.TaskType == TaskType.PreUninstall;
                case LoadingModes.Modify:
                    return task.TaskType == TaskType.Modify;
                case LoadingModes.Repair:
                    return task.TaskType == TaskType.Repair;
                case LoadingModes.Support:
                    return task.TaskType == TaskType.SupportFile;
                case LoadingModes.SysPreControl:
                    return task.TaskType == TaskType.SysPreControl;
                default:
                    return true;
            }
        }
    }
}
