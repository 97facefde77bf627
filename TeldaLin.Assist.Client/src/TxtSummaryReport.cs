/*
 * Builds a plain-text summary report of the current run and writes it to a given file. Generate
 * fills listOfLines with a header, machine facts, free space on fixed drives, security products
 * and the issue block, writes them, then appends the text of the logger. AddSummaryLine and
 * AddIssueBlock format the individual lines. Any exception is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client
{
    public class TxtSummaryReport
    {
        private List<string> listOfLines;

        public TxtSummaryReport()
        {
            listOfLines = new List<string>();
        }

        /// <summary>
        /// Clearing first means each call rebuilds the report from scratch, so repeated calls on
        /// one instance do not repeat lines. If AppendAllText fails after WriteAllLines succeeds,
        /// the file keeps the report lines without the log text.
        /// </summary>
        public void Generate(string fileName)
        {
            try
            {
                listOfLines.Clear();
                listOfLines.Add(string.Format("{0}: {1}", "SUMMARY REPORT", GlobalState.Instance.ProductTitle));
                listOfLines.Add("*********************");

                listOfLines.Add(AddSummaryLine(Texts.ReportDateTime, DateTime.Now.ToString()));
                listOfLines.Add(AddSummaryLine(Texts.ReportOperatingSystem, Environment.OSVersion.VersionString));
                listOfLines.Add(AddSummaryLine(Texts.ReportCPU, Environment.ProcessorCount.ToString()));
                listOfLines.Add(AddSummaryLine(Texts.ReportComputerName, Environment.MachineName));
                listOfLines.Add(AddSummaryLine(Texts.ReportUser, Environment.UserName));
                listOfLines.Add(AddSummaryLine(Texts.ReportProduct, GlobalState.Instance.ProductTitle));
                listOfLines.Add(AddSummaryLine(Texts.ReportTask, GlobalState.Instance.SelectedTaskType.ToString()));

                // Space info
                string spaceInfo = string.Empty;
                // Only ready fixed drives add text; other drives add an empty string. Each entry
                // ends with ", ", and the trailing separator is trimmed, so "A, B, " becomes "A,
                // B". With no matching drive, the value stays empty and AddSummaryLine turns it
                // into blank padding.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    string driveString = string.Empty;
                    if ((drive.IsReady == true) && (drive.DriveType == DriveType.Fixed))
                    {
                        driveString = string.Format("{0} {1} {2}, ", drive.Name, FileSystemUtility.GetFileSize(drive.TotalFreeSpace), Texts.ReportDiskAvailableSpace);
                    }

                    spaceInfo += driveString;
                }

                char[] charsToTrim = { ' ', ',' };
                spaceInfo = spaceInfo.TrimEnd(charsToTrim);
                listOfLines.Add(AddSummaryLine(Texts.ReportDiskSpace, spaceInfo));

                // The single space as data makes this line a heading for the three
                // security-product lines below.
                listOfLines.Add(AddSummaryLine(Texts.ReportSecurityApps, " "));
                listOfLines.Add(AddSummaryLine(Texts.ReportFirewall, SystemUtility.ActiveFirewall()));
                listOfLines.Add(AddSummaryLine(Texts.ReportAntivirus, SystemUtility.ActiveAntivirus()));
                listOfLines.Add(AddSummaryLine(Texts.ReportAntiSpyware, SystemUtility.ActiveAntiSpyware()));

                listOfLines.Add("*********************");

                // Config results
                listOfLines.Add(Texts.ReportConfigurationResults.ToUpper());
                listOfLines.AddRange(AddIssueBlock());

                listOfLines.Add("*********************");

                // Log window
                listOfLines.Add(Texts.LogWindowTitle.ToUpper());

                // The log-window heading is the last written line, and the logger's text is
                // appended directly after it.
                File.WriteAllLines(fileName, listOfLines);
                File.AppendAllText(fileName, Logger.Instance.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("TxtSummaryReport-Generate: Exception: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Null or empty data is replaced by two spaces, so the line still reads "Title:" followed
        /// by padding rather than nothing.
        /// </summary>
        private string AddSummaryLine(string title, string data)
        {
            if (string.IsNullOrEmpty(data) == true)
            {
                data = "  ";
            }
            return string.Format("{0}: {1}", title, data);
        }

        /// <summary>
        /// Produces three lines per issue: localized severity with title, description, and
        /// solution. Issues with Id 0 are skipped. InternalQA is shown as a warning, and a severity
        /// outside the switch gives an empty label.
        /// </summary>
        private List<string> AddIssueBlock()
        {
            List<string> issueString = new List<string>();

            if (GlobalState.Instance.Results.Issues.Count > 0)
            {
                foreach (IDiscoveredIssue issue in GlobalState.Instance.Results.Issues)
                {
                    // Allways skip information logs, no code
                    if (issue.Id != 0)
                    {
                        string severityTXT = string.Empty;
                        switch (issue.Severity)
                        {
                            case IssueSeverity.Repaired:
                                severityTXT = Texts.SeverityRepairedSingular; break;
                            case IssueSeverity.Information:
                                severityTXT = Texts.SeverityInformationSingular; break;
                            case IssueSeverity.Warning:
                            case IssueSeverity.InternalQA:
                                severityTXT = Texts.SeverityWarningSingular; break;
                            case IssueSeverity.Error:
                                severityTXT = Texts.SeverityErrorSingular; break;
                        }
                        issueString.Add(string.Format("{0}: {1}", severityTXT, issue.Title));
                        issueString.Add(issue.Description);
                        issueString.Add(string.Format("{0}: {1}", Texts.ProblemSolutionTitle, issue.Solution));
                    }
                }
            }

            return issueString;
        }
    }
}
