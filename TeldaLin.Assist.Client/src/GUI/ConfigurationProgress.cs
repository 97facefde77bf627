/*
 * Shows the task's steps in a list view, keyed by step name, with a status text beside each. The
 * constructor sets the title from the selected task type and the column headers from global state.
 * After that, SetItemStatus is the only method here that changes rows, and it moves itself onto
 * the UI thread before it touches the list. Status and task type values that the switches do not
 * name fall back to a waiting text and a generic configuration title.
 */
using System.Windows.Forms;
using TeldaLin.Assist.Client.Utilities;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// One row per step of the running task, with the step's state.
    /// </summary>
    public partial class ConfigurationProgress : UserControl
    {
        /// <summary>
        /// Has the same signature as SetItemStatus, so Invoke can re-enter that method on the UI
        /// thread.
        /// </summary>
        private delegate void SetItemStatusDelegate(string name, StatusTypes status);

        public ConfigurationProgress()
        {
            InitializeComponent();
            this.titleLabel.Text = GetTitle(GlobalState.Instance.SelectedTaskType);
            this.stepColumnHeader.Text = GlobalState.Instance.ProductTitle;
            this.statusColumnHeader.Text = Texts.ProgressStatus;
        }

        /// <summary>
        /// Adds the step's row the first time its name is seen, then updates its state. Called on
        /// the task thread, so it waits for the UI thread to do it.
        /// </summary>
        public void SetItemStatus(string name, StatusTypes status)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks this thread until the UI thread has run the call, so updates stay
                // in order; the return stops the calling thread from touching the list itself.
                this.Invoke(new SetItemStatusDelegate(SetItemStatus), new object[] { name, status });
                return;
            }

            // The string indexer looks up by item key, which the Add below sets to the step name.
            // It gives null for an unknown key, so a name seen twice updates its one row instead
            // of adding another.
            ListViewItem item = this.stepsListView.Items[name];
            if (item == null)
            {
                item = this.stepsListView.Items.Add(name, name, -1);
                // The empty sub-item creates column 1, which SubItems[1] below needs on a new row.
                item.SubItems.Add(string.Empty);
            }
            item.SubItems[1].Text = GetStatusText(status);
        }

        private static string GetStatusText(StatusTypes status)
        {
            switch (status)
            {
                case StatusTypes.InProgress:
                    return Texts.ProgressRunning;
                case StatusTypes.Completed:
                    return Texts.ProgressCompleted;
                case StatusTypes.Skipped:
                    return Texts.ProgressSkipped;
                case StatusTypes.Warn:
                    return Texts.ProgressWarning;
                case StatusTypes.Failed:
                    return Texts.ProgressFailed;
                default:
                    return Texts.ProgressWaiting;
            }
        }

        private static string GetTitle(TaskType taskType)
        {
            switch (taskType)
            {
                case TaskType.Modify:
                    return Texts.TitleModifyProgress;
                case TaskType.Repair:
                    return Texts.TitleRepairProgress;
                case TaskType.RepairDatabase:
                    return Texts.TitleRepairDatabaseProgress;
                case TaskType.RestoreDatabasePwd:
                    return Texts.TitleRestoreDatabasePwdProgress;
                case TaskType.SupportFile:
                    return Texts.TitleSupportProgress;
                case TaskType.Uninstall:
                case TaskType.PreUninstall:
                    return Texts.TitleUninstallProgress;
                default:
                    return Texts.TitleConfigurationProgress;
            }
        }
    }
}
