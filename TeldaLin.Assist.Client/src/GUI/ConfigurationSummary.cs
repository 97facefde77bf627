/*
 * Builds the end-of-task summary once, in the constructor, from the issues in GlobalState. It
 * counts them by severity, picks a success or failure title from the task type and whether any
 * error was found, and lists the four counts. Nothing is recomputed later, so issues added after
 * construction do not appear. The link and the finish button only raise DetailsLinkClicked and
 * MoveToInstallEndClicked for the owner to act on.
 */
using System;
using System.Windows.Forms;
using TeldaLin.Assist.Client.Properties;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// The outcome of the task: a title, the issues counted by severity, a link to the details and
    /// the button that ends the run.
    /// </summary>
    public partial class ConfigurationSummary : UserControl
    {
        public event EventHandler DetailsLinkClicked;
        public event EventHandler MoveToInstallEndClicked;

        public ConfigurationSummary()
        {
            InitializeComponent();

            int repaired = 0, information = 0, warnings = 0, errors = 0;
            foreach (IDiscoveredIssue issue in GlobalState.Instance.Results.Issues)
            {
                switch (issue.Severity)
                {
                    case IssueSeverity.Repaired:
                        repaired++; break;
                    case IssueSeverity.Information:
                        information++; break;
                    case IssueSeverity.Error:
                        errors++; break;
                    // Any severity other than Repaired, Information and Error is counted as a
                    // warning, so new severity values land here.
                    default:
                        warnings++; break;
                }
            }

            // Only errors mark the run as failed, so warnings alone still give the success title.
            // For example, 0 errors and 3 warnings give the success title.
            this.titleLabel.Text = GetTitle(GlobalState.Instance.SelectedTaskType, errors > 0);
            // Each of the four lines goes through CountText, in the order errors, warnings,
            // repaired, information, so a zero count still gets a line from its plural text.
            this.countsLabel.Text = string.Join(Environment.NewLine, new string[] {
                CountText(errors, Texts.SeverityErrorSingular, Texts.SeverityErrorPlural),
                CountText(warnings, Texts.SeverityWarningSingular, Texts.SeverityWarningPlural),
                CountText(repaired, Texts.SeverityRepairedSingular, Texts.SeverityRepairedPlural),
                CountText(information, Texts.SeverityInformationSingular, Texts.SeverityInformationPlural) });
            this.detailsLinkLabel.Text = Texts.DetailsLink;
            this.finishLabel.Text = Texts.ClickFinishToExit;
            // With PublicReporting on, the button reads Next instead of Finish; it raises the same
            // event either way.
            this.finishButton.Text = Settings.Default.PublicReporting ? Texts.ButtonNext : Texts.ButtonFinish;
        }

        private static string CountText(int count, string singular, string plural)
        {
            // For example, 1 returns the singular text, while 0 or 2 is put into {0} in the plural
            // text.
            return count == 1 ? singular : string.Format(plural, count);
        }

        /// <summary>
        /// Install, PreInstall and SysPreControl share the configuration titles, and Repair and
        /// RepairDatabase share the repair titles. Any task type not listed takes the unknown
        /// titles.
        /// </summary>
        private static string GetTitle(TaskType taskType, bool failed)
        {
            switch (taskType)
            {
                case TaskType.Install:
                case TaskType.PreInstall:
                case TaskType.SysPreControl:
                    return failed ? Texts.TitleConfigurationFailed : Texts.TitleConfigurationSuccess;
                case TaskType.Modify:
                    return failed ? Texts.TitleModifyFailed : Texts.TitleModifySuccess;
                case TaskType.Repair:
                case TaskType.RepairDatabase:
                    return failed ? Texts.TitleRepairFailed : Texts.TitleRepairSuccess;
                case TaskType.RestoreDatabasePwd:
                    return failed ? Texts.TitleRestoreDatabasePwdFailed : Texts.TitleRestoreDatabasePwdSuccess;
                case TaskType.SupportFile:
                    return failed ? Texts.TitleSupportFailed : Texts.TitleSupportSuccess;
                case TaskType.Uninstall:
                case TaskType.PreUninstall:
                    return failed ? Texts.TitleUninstallFailed : Texts.TitleUninstallSuccess;
                default:
                    return failed ? Texts.TitleUnknownFailed : Texts.TitleUnknownSuccess;
            }
        }

        private void detailsLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (DetailsLinkClicked != null)
            {
                DetailsLinkClicked(this, EventArgs.Empty);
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
