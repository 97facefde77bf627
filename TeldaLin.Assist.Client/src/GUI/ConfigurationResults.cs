/*
 * Writes the run's issues, the logger's counts and the log text into a read-only text box, and
 * saves a text report through a save dialog. UpdateTextBox reads GlobalState and Logger at the
 * moment it is called, so it must be called again to show anything added later. The link and the
 * finish button do no work of their own: they raise OverviewLinkClicked and
 * MoveToInstallEndClicked for whatever hosts the control. The finish button reads Next instead of
 * Finish when the PublicReporting setting is on.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TeldaLin.Assist.Client.Properties;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// The details of the run: every issue and the log, with a way to save them as a text report.
    /// </summary>
    public partial class ConfigurationResults : UserControl
    {
        public event EventHandler OverviewLinkClicked;
        public event EventHandler MoveToInstallEndClicked;

        public ConfigurationResults()
        {
            InitializeComponent();
            this.titleLabel.Text = Texts.ReportConfigurationResults;
            this.overviewLinkLabel.Text = Texts.OverviewLink;
            this.saveButton.Text = Texts.ButtonSave;
            this.finishButton.Text = Settings.Default.PublicReporting ? Texts.ButtonNext : Texts.ButtonFinish;
        }

        /// <summary>
        /// Fills the text box with the issues, the log's counts and the log itself.
        /// </summary>
        public void UpdateTextBox()
        {
            StringBuilder text = new StringBuilder();
            foreach (IDiscoveredIssue issue in GlobalState.Instance.Results.Issues)
            {
                // Each issue block holds the title with its code, the description, any detail
                // bullets, the solution if one is given, and then a blank line.
                text.AppendLine(string.Format("{0} (Code {1})", issue.Title, issue.GetIdText()));
                text.AppendLine(string.Format("{0}: {1}", Texts.ProblemDescriptionTitle, issue.Description));
                if (issue.DetailsList != null)
                {
                    foreach (string detail in issue.DetailsList)
                    {
                        text.AppendLine("  * " + detail);
                    }
                }
                if (!string.IsNullOrEmpty(issue.Solution))
                {
                    text.AppendLine(string.Format("{0}: {1}", Texts.ProblemSolutionTitle, issue.Solution));
                }
                text.AppendLine();
            }

            Logger logger = Logger.Instance;
            text.AppendLine(Texts.LogWindowTitle.ToUpper());
            text.AppendLine(CountText(logger.ErrorCount, Texts.LogErrorSingular, Texts.LogErrorPlural));
            text.AppendLine(CountText(logger.WarningCount, Texts.LogWarningSingular, Texts.LogWarningPlural));
            text.AppendLine(CountText(logger.MessageCount, Texts.LogMessageSingular, Texts.LogMessagePlural));
            text.AppendLine();
            text.Append(logger.ToString());

            // Line ends are first folded to \n and then expanded, so both \r\n and bare \n from
            // the log become Environment.NewLine, which the multiline TextBox needs to break
            // lines.
            this.resultsTextBox.Text = text.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        /// <summary>
        /// For example, a count of 1 returns the singular text unchanged, while 0 or 3 is put into
        /// {0} of the plural text, so the plural text must hold that placeholder.
        /// </summary>
        private static string CountText(int count, string singular, string plural)
        {
            return count == 1 ? singular : string.Format(plural, count);
        }

        private void overviewLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The null check skips raising the event when no handler is attached.
            if (OverviewLinkClicked != null)
            {
                OverviewLinkClicked(this, EventArgs.Empty);
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Text (*.txt)|*.txt";
                dialog.FileName = "ValneRa " + GlobalState.Instance.ProductTitle + ".txt";
                // Cancelling or closing the dialog returns without writing anything.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Generate logs its own failures and throws none, so a missing file tells of one.
                new TxtSummaryReport().Generate(dialog.FileName);
                if (!File.Exists(dialog.FileName))
                {
                    MessageBox.Show(this, string.Format(Texts.FailedToSaveReport, dialog.FileName), GlobalState.Instance.ProductTitle);
                }
            }
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            if (MoveToInstallEndClicked != null)
            {
                MoveToInstallEndClicked(this, EventArgs.Empty);
            }
        }
    }
}
