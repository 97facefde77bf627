/*
 * Drives the client window through a sequence of panels placed over the designer's ctrlContainer
 * area: a loading screen, then either a task chooser or a direct task start, then progress, a
 * summary, optional details, and an optional report-submission step. Each panel is created lazily,
 * copied to ctrlContainer's bounds and added to Controls, and earlier panels are hidden rather
 * than removed, except the loading screen. A chosen ITask runs on its own thread through a Worker,
 * and the form reacts through the threadFinished and taskLoadingComplete delegate fields. Shared
 * state lives in GlobalState.Instance, and the allowExit flag decides whether a user close is
 * cancelled.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TeldaLin.Assist.Client.GUI;
using TeldaLin.Assist.Client.Properties;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client
{
    /// <summary>
    /// Signature of the handler called when a task's run has ended; it receives the task that ran.
    /// </summary>
    public delegate void ThreadFinishedDelegate(ITask task);

    public delegate void TaskLoadingCompleteDelegate();

    public partial class MainForm : Form
    {
        /// <summary>
        /// Public fields that expose the private ThreadFinished and TaskLoadingComplete methods, so
        /// code holding a reference to this form can call them.
        /// </summary>
        public ThreadFinishedDelegate threadFinished;
        public TaskLoadingCompleteDelegate taskLoadingComplete;

        /// <summary>
        /// Panels are created on first use and kept, so returning to a step reuses the same
        /// instance.
        /// </summary>
        ConfigurationProgress ctrlProgress;
        ConfigurationSummary ctrlSummary;
        ConfigurationResults ctrlResults;
        LoadingScreen ctrlLoadingScreen;
        TaskChooser ctrlTaskChooser;
        private SubmitReport ctrlSubmitReport;

        /// <summary>
        /// While false, a close started by the user is cancelled in MainForm_FormClosing; other
        /// close reasons are not blocked.
        /// </summary>
        bool allowExit;
        private TaskLoader loader = new TaskLoader();

        public MainForm()
        {
            // The delegates are bound before InitializeComponent, so they are set before any event
            // wired there can fire.
            threadFinished = ThreadFinished;
            taskLoadingComplete = TaskLoadingComplete;

            InitializeComponent();

            // Banner and title branding are applied only when a GUI is shown; otherwise the window
            // stays minimized, as the designer set it.
            if (GlobalState.Instance.ShowGUI == true)
            {
                // Restore window (could be hidden if shutting down computer)
                try
                {
                    this.WindowState = FormWindowState.Normal;

                    // Exe folder
                    string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    // Change logo on top if file exists
                    if (File.Exists(Path.Combine(executablePath, Settings.Default.BrandBanner)) == true)
                    {
                        bannerPictureBox.Load(Path.Combine(executablePath, Settings.Default.BrandBanner));
                        bannerPictureBox.Visible = true;
                        // The layout assumes an 85-pixel banner. For a 120-pixel image, diff is
                        // 35: the banner grows to 120, the container moves from 91 down to 126 and
                        // shrinks from 383 to 348, keeping its bottom edge. A shorter image gives
                        // a negative diff, which moves the container up and makes it taller.
                        int diff = bannerPictureBox.Image.Height - 85;
                        bannerPictureBox.Size = new System.Drawing.Size(bannerPictureBox.Size.Width, bannerPictureBox.Size.Height + diff);
                        ctrlContainer.Location = new System.Drawing.Point(ctrlContainer.Location.X, ctrlContainer.Location.Y + diff);
                        ctrlContainer.Size = new System.Drawing.Size(ctrlContainer.Size.Width, ctrlContainer.Size.Height - diff);
                    }
                    else
                    {
                        // A missing banner file is only logged; the hidden designer banner stays
                        // in place and the title is still changed below.
                        Logger.LogError("Error loading banner. {0} does not exist.", Path.Combine(executablePath, Settings.Default.BrandBanner));
                    }

                    // Change title
                    this.Text = Settings.Default.BrandApplication;
                }
                catch (Exception ex)
                {
                    // Any failure while loading the banner is logged and swallowed, so
                    // construction continues. Steps after the failure point, such as the title
                    // change, are skipped.
                    Logger.LogError("Exception loading banner {0}.\n{1}", Settings.Default.BrandBanner, ex.ToString());
                }
            }
        }
        /// <summary>
        /// Click handler for the chooser's task buttons. A button is matched to a task by comparing
        /// the button's Name with the task's Name, and the first match starts.
        /// </summary>
        public void Button_Click_Task(object sender, EventArgs e)
        {
            if (ctrlTaskChooser != null)
            {
                ctrlTaskChooser.Visible = false;
            }

            Button clickedButton = (Button)sender;
            foreach (ITask task in loader.Plugins)
            {
                if (task.Name == clickedButton.Name)
                {
                    // Disabling the button means a further click on it cannot start the same task
                    // again.
                    clickedButton.Enabled = false;
                    StartTask(task);
                    break;
                }
            }
        }
        /// <summary>
        /// Writes every discovered issue to the log in fixed English text, with severity, title,
        /// code, description, details and solution. A severity not listed in the switch is logged
        /// as an empty line.
        /// </summary>
        private static void LogResults()
        {
            Logger.Log("\nTASKRESULTS");
            if (GlobalState.Instance.Results.Issues.Count > 0)
            {
                foreach (IDiscoveredIssue result in GlobalState.Instance.Results.Issues)
                {
                    // Severity
                    string severityTXT = string.Empty;
                    switch (result.Severity)
                    {
                        case IssueSeverity.Repaired:
                            severityTXT = "Repaired problem"; break;
                        case IssueSeverity.Information:
                            severityTXT = "Information"; break;
                        case IssueSeverity.Warning:
                            severityTXT = "Warning"; break;
                        case IssueSeverity.Error:
                            severityTXT = "Error"; break;
                        case IssueSeverity.InternalQA:
                            severityTXT = "Internal QA"; break;
                    }
                    Logger.Log(severityTXT); // English always
                    Logger.Log(string.Format("\tTitle: {0} (Code {1})", result.Title, result.GetIdText()));
                    Logger.Log("\tDescription: " + result.Description);

                    if (result.DetailsList != null && result.DetailsList.Count > 0)
                    {
                        foreach (string detail in result.DetailsList)
                        {
                            Logger.Log("\t\t* {0}", detail);
                        }
                    }

                    if (!string.IsNullOrEmpty(result.Solution))
                    {
                        Logger.Log("\tSolution: " + result.Solution);
                    }
                }
            }
            else
            {
                Logger.Log("Task completed cleanly.");
            }
        }
        /// <summary>
        /// Runs after a task ends. It logs the results, shows the summary panel over the progress
        /// panel, then decides whether to wait for the user or close at once.
        /// </summary>
        private void ThreadFinished(ITask task)
        {
            if (GlobalState.Instance.ShowGUI == true)
            {
                this.Activate();
                this.BringToFront();
            }
            this.Cursor = Cursors.Default;

            // Log results.
            if (GlobalState.Instance.Results.Issues.Count > 0)
            {
                LogResults();
            }
            Logger.Log("\nConfiguration has ended.");


            // Load and show summary
            // -------------------------------------
            if (ctrlSummary == null)
            {
                ctrlSummary = new ConfigurationSummary();
            }
            // These handlers are attached each time this method runs, while the panel itself is
            // created only once.
            ctrlSummary.DetailsLinkClicked += CtrlSummary_DetailsLinkClicked;
            ctrlSummary.MoveToInstallEndClicked += CtrlSummary_MoveToInstallEndClicked;

            ctrlSummary.Width = ctrlContainer.Width;
            ctrlSummary.Height = ctrlContainer.Height;
            ctrlSummary.Left = ctrlContainer.Left;
            ctrlSummary.Top = ctrlContainer.Top;

            if (ctrlProgress != null)
            {
                ctrlProgress.Visible = false;
            }
            this.Controls.Add(ctrlSummary);

            // Without public reporting there is no report step, so the user may close right away.
            // With reporting on, allowExit stays false until the summary's move-to-end action is
            // used.
            if (Settings.Default.PublicReporting == false)
            {
                // Never process report. Witch to exit button now.
                allowExit = true;
            }

            // Exit immediately, if condition matches
            // --------------------------------------
            bool okToExitDirectlyAfterScan = false;

            // With no GUI, the form always closes after the scan. In SilentIfNoAction mode it
            // closes only when no issue has Warning or Error severity. For example, issues rated
            // Repaired and Information exit, while one Warning keeps the window open.
            if (GlobalState.Instance.ShowGUI == false)
            {
                okToExitDirectlyAfterScan = true;
            }
            else if (GlobalState.Instance.SilentMode == SilentModes.SilentIfNoAction)
            {
                okToExitDirectlyAfterScan = true;
                foreach (IDiscoveredIssue tmpIssue in GlobalState.Instance.Results.Issues)
                {
                    BaseIssue issue = (BaseIssue)tmpIssue;
                    if (issue.Severity == IssueSeverity.Warning || issue.Severity == IssueSeverity.Error)
                    {
                        okToExitDirectlyAfterScan = false;
                        break;
                    }
                }
            }

            if (okToExitDirectlyAfterScan == true)
            {
                this.ExitPIC();
            }
        }

        /// <summary>
        /// Shared by the summary and results panels. With public reporting on, it hides both and
        /// shows a new SubmitReport panel, which exits via MoveToNext. With reporting off, it
        /// closes at once.
        /// </summary>
        private void CtrlSummary_MoveToInstallEndClicked(object sender, EventArgs e)
        {
            if (Settings.Default.PublicReporting == true)
            {
                this.ctrlSubmitReport = new SubmitReport();

                ctrlSubmitReport.Width = ctrlContainer.Width;
                ctrlSubmitReport.Height = ctrlContainer.Height;
                ctrlSubmitReport.Left = ctrlContainer.Left;
                ctrlSubmitReport.Top = ctrlContainer.Top;

                ctrlSubmitReport.MoveToNext += CtrlSubmitReport_MoveToNext;

                if (this.ctrlSummary != null)
                {
                    this.ctrlSummary.Visible = false;
                }
                if (this.ctrlResults != null)
                {
                    this.ctrlResults.Visible = false;
                }

                this.Controls.Add(this.ctrlSubmitReport);
                this.allowExit = true;
            }
            else
            {
                this.ExitPIC();
            }
        }

        private void CtrlSubmitReport_MoveToNext(object sender, EventArgs e)
        {
            ExitPIC();
        }

        /// <summary>
        /// Sets allowExit before Close, so MainForm_FormClosing does not cancel a close that the
        /// program itself requested.
        /// </summary>
        private void ExitPIC()
        {
            this.allowExit = true;
            this.Close();
        }

        /// <summary>
        /// Called once the loader has finished. It removes the loading screen, then either starts
        /// the only task or shows the chooser.
        /// </summary>
        private void TaskLoadingComplete()
        {
            if (GlobalState.Instance.ShowGUI == true)
            {
                this.Activate();
                this.BringToFront();
            }

            if (ctrlLoadingScreen != null)
            {
                // Must remove loading screen
                ctrlLoadingScreen.Visible = false;
                Controls.Remove(ctrlLoadingScreen);
                ctrlLoadingScreen = null;
            }

            // When no task was found, the method logs and returns with no panel shown; allowExit
            // is left unchanged.
            if (loader.Plugins.Count < 1)
            {
                Logger.LogError("No tasks found. Nothing to do here.");
                return;
            }

            // A single task starts directly unless LoadingMode is AutomaticTask. In that mode, and
            // whenever there are several tasks, the chooser is shown and closing is allowed while
            // the user chooses.
            if (loader.Plugins.Count == 1 && GlobalState.Instance.LoadingMode != LoadingModes.AutomaticTask)
            {
                StartTask(loader.Plugins[0]);
            }
            else
            {
                allowExit = true;

                // Default choice, task chooser or PIC task
                if (ctrlTaskChooser == null)
                {
                    ctrlTaskChooser = new TaskChooser();
                }

                this.SuspendLayout(); // bulk changes
                ctrlTaskChooser.Width = ctrlContainer.Width;
                ctrlTaskChooser.Height = ctrlContainer.Height;
                ctrlTaskChooser.Left = ctrlContainer.Left;
                ctrlTaskChooser.Top = ctrlContainer.Top;
                Controls.Add(ctrlTaskChooser);

                ctrlTaskChooser.AddTaskButtons(loader.Plugins);

                ctrlTaskChooser.Visible = true;

                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Builds the results panel on its first use, wires its back and move-to-end events, and
        /// fills its text once. Later clicks only switch which of the two panels is visible.
        /// </summary>
        private void CtrlSummary_DetailsLinkClicked(object obj, EventArgs args)
        {
            SuspendLayout();
            if (ctrlResults == null)
            {
                ctrlResults = new ConfigurationResults();
                ctrlResults.Width = ctrlContainer.Width;
                ctrlResults.Height = ctrlContainer.Height;
                ctrlResults.Left = ctrlContainer.Left;
                ctrlResults.Top = ctrlContainer.Top;
                Controls.Add(ctrlResults);

                ctrlResults.OverviewLinkClicked += CtrlResults_OverviewLinkClicked;
                ctrlResults.MoveToInstallEndClicked += CtrlSummary_MoveToInstallEndClicked;
                ctrlResults.UpdateTextBox();
            }
            ctrlSummary.Visible = false;
            ctrlResults.Visible = true;
            ResumeLayout(true);
        }

        private void CtrlResults_OverviewLinkClicked(object sender, EventArgs e)
        {
            SuspendLayout();
            if (ctrlResults != null)
            {
                ctrlResults.Visible = false;
            }
            if (ctrlSummary != null)
            {
                ctrlSummary.Visible = true;
            }
            ResumeLayout(true);
        }

        /// <summary>
        /// Shows the loading screen when a GUI is shown, then starts loading tasks from the
        /// application folder. The loader gets this form as its owner before Load is called.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            if (GlobalState.Instance.ShowGUI == true)
            {
                this.Activate();
                this.BringToFront();
                if (ctrlLoadingScreen == null)
                {
                    ctrlLoadingScreen = new LoadingScreen();
                }
                this.SuspendLayout(); // bulk changes
                ctrlLoadingScreen.Width = ctrlContainer.Width;
                ctrlLoadingScreen.Height = ctrlContainer.Height;
                ctrlLoadingScreen.Left = ctrlContainer.Left;
                ctrlLoadingScreen.Top = ctrlContainer.Top;
                ctrlLoadingScreen.Visible = true;
                Controls.Add(ctrlLoadingScreen);
                this.ResumeLayout(true);
            }
            loader.OwnerForm = this;
            loader.Load(Application.StartupPath);
        }

        /// <summary>
        /// Records the task's product data in GlobalState and shows the progress panel. It then
        /// runs worker.Perform on a new named thread, with the wait cursor set until ThreadFinished
        /// restores it.
        /// </summary>
        private void StartTask(ITask task)
        {
            if (GlobalState.Instance.ShowGUI == true)
            {
                // Bring form to foreground
                this.Activate();
                this.BringToFront();
            }
            // Closing by the user is blocked from here until ThreadFinished or a later step sets
            // allowExit again.
            this.allowExit = false;

            // Start task
            // ----------
            if (task.ProductVersion != string.Empty && task.ProductVersion != null)
            {
                Logger.Log("\nStarting task {0} v{1}.\n", task.Name, task.ProductVersion);
            }
            else
            {
                Logger.Log("\nStarting task {0}.\n", task.Name);
            }
            GlobalState.Instance.SelectedTask = task;
            GlobalState.Instance.SelectedTaskType = task.TaskType;
            GlobalState.Instance.ProductCountryId = task.ProductCountryId;
            GlobalState.Instance.ProductId = task.ProductId;
            GlobalState.Instance.ProductTitle = task.ProductName;
            GlobalState.Instance.ProductVariantId = task.ProductVariantId;
            GlobalState.Instance.ProductVersion = task.ProductVersion;
            GlobalState.Instance.UpgradeFrom = task.UpgradeFrom;
            this.Text = GlobalState.Instance.ProductTitle;

            if (ctrlProgress == null)
            {
                ctrlProgress = new ConfigurationProgress();
            }
            this.SuspendLayout(); // bulk changes
            ctrlProgress.Width = ctrlContainer.Width;
            ctrlProgress.Height = ctrlContainer.Height;
            ctrlProgress.Left = ctrlContainer.Left;
            ctrlProgress.Top = ctrlContainer.Top;
            ctrlProgress.Visible = true;
            Controls.Add(ctrlProgress);
            this.ResumeLayout(true);

            Worker worker = new Worker();
            worker.Task = task;
            worker.Form = this;

            // Progress events from the task update the matching item in the progress panel by
            // name.
            task.ProgressStatusChanged += Task_ProgressStatusChanged;

            Thread childThread = new Thread(worker.Perform);
            childThread.Name = "Task Thread " + task.Name;
            this.Cursor = Cursors.WaitCursor;
            childThread.Start();
        }

        private void Task_ProgressStatusChanged(object sender, TaskProgressEventArgs e)
        {
            if (ctrlProgress != null)
            {
                ctrlProgress.SetItemStatus(e.Name, e.Status);
            }
        }

        /// <summary>
        /// Load has already run by the time Shown fires, so task loading has begun even though a
        /// windowless run hides the form here.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Not visible window, hide again after we have been to the load event
            if (GlobalState.Instance.ShowGUI == false)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// When the close goes ahead and a GUI is shown, the window is hidden first, then a reboot
        /// prompt is shown as a modal dialog if GlobalState requests a reboot.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel exit while in progress
            if (e.CloseReason == CloseReason.UserClosing && allowExit == false)
            {
                // Cancel close
                e.Cancel = true;
            }
            else
            {
                // Hide window now
                if (GlobalState.Instance.ShowGUI == true)
                {
                    this.Hide();

                    // Request reboot is set in GlobalState.Instance.Result when for example messing with the boot.ini file
                    if (GlobalState.Instance.RequestReboot == true)
                    {
                        RebootMessageBox box = new RebootMessageBox();
                        box.ShowDialog();
                    }
                }
            }
        }
    }
}
