/*
 * Fills the shared GlobalState with one issue per severity and checks the text that
 * TxtSummaryReport.Generate writes: the header lines with empty values, and the coded issues under
 * CONFIGURATION RESULTS.
 */
using System.IO;
using TeldaLin.Assist.Client;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using Xunit;

namespace ValneRa.Tests
{
    public class TxtSummaryReportTests
    {
        [Fact]
        public void GenerateWritesCodedIssuesWithSeverityWordsAndPadsEmptyValues()
        {
            GlobalState state = GlobalState.Instance;
            // A null title still yields the header lines, with empty values after their labels.
            state.ProductTitle = null;
            state.Results.Issues.Clear();
            // Issue code 0 must not appear in the report, which is why the expected block starts
            // with "Disk full".
            state.Results.Issues.Add(new BaseIssue(0, IssueSeverity.Error, "Uncoded", "Left out", "None"));
            state.Results.Issues.Add(new BaseIssue(11, IssueSeverity.Error, "Disk full", "No space", ""));
            // InternalQA is worded as "warning", Repaired as "item repaired" and Information as
            // "item".
            state.Results.Issues.Add(new BaseIssue(12, IssueSeverity.InternalQA, "QA check", "Seen", "Look"));
            state.Results.Issues.Add(new BaseIssue(13, IssueSeverity.Repaired, "Share", "Made", "Done"));
            state.Results.Issues.Add(new BaseIssue(14, IssueSeverity.Information, "Note", "Said", "Read"));
            string file = Path.GetTempFileName();
            try
            {
                new TxtSummaryReport().Generate(file);
                string[] lines = File.ReadAllLines(file);

                Assert.Equal("SUMMARY REPORT: ", lines[0]);
                Assert.Contains("Product::   ", lines);
                // Each issue takes three lines (count and title, description, proposed solution),
                // so four issues plus the separator and "LOG" make 14 lines.
                int first = System.Array.IndexOf(lines, "CONFIGURATION RESULTS") + 1;
                Assert.Equal(new[] {
                    "1 error: Disk full", "No space", "Proposed Solution: ",
                    "1 warning: QA check", "Seen", "Proposed Solution: Look",
                    "1 item repaired: Share", "Made", "Proposed Solution: Done",
                    "1 item: Note", "Said", "Proposed Solution: Read",
                    "*********************", "LOG" }, new System.ArraySegment<string>(lines, first, 14));
            }
            finally
            {
                // Issues live in the shared GlobalState, so they are cleared again to keep other
                // tests unaffected.
                state.Results.Issues.Clear();
                File.Delete(file);
            }
        }
    }
}
