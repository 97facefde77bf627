/*
 * Drives MainForm through GuiFlow.Run: choose RepairDatabase, read the summary, open the details,
 * go back to the overview and press Finish. Each step stores what it reads in a local variable,
 * and the assertions run only after Run has returned, by which point the form has closed and every
 * step has run.
 */
using System.Linq;
using System.Windows.Forms;
using TeldaLin.Assist.Client.GUI;
using Xunit;

namespace ValneRa.Tests
{
    public class GuiFlowTests
    {
        [Fact]
        public void ChosenTaskShowsSummaryDetailsAndBackThenFinishCloses()
        {
            string title = null, counts = null, finish = null, details = null, rows = null;
            GuiFlow.Run(
                GuiFlow.On<TaskChooser>(page => GuiFlow.Find<Button>(page, "RepairDatabase").PerformClick()),
                GuiFlow.On<ConfigurationSummary>(page =>
                {
                    title = GuiFlow.Find<Label>(page, "titleLabel").Text;
                    counts = GuiFlow.Find<Label>(page, "countsLabel").Text;
                    // The progress page is looked up among the form's controls through the
                    // summary's parent, because GuiFlow.Page returns only the visible control of a
                    // type.
                    var progress = page.Parent.Controls.OfType<ConfigurationProgress>().Single();
                    rows = string.Join("; ", GuiFlow.Find<ListView>(progress, "stepsListView").Items.Cast<ListViewItem>()
                        .Select(item => item.Text + ": " + item.SubItems[1].Text));
                    GuiFlow.ClickLink(page, "detailsLinkLabel");
                }),
                GuiFlow.On<ConfigurationResults>(page =>
                {
                    details = GuiFlow.Find<TextBox>(page, "resultsTextBox").Text;
                    GuiFlow.ClickLink(page, "overviewLinkLabel");
                }),
                GuiFlow.On<ConfigurationSummary>(page =>
                {
                    var button = GuiFlow.Find<Button>(page, "finishButton");
                    finish = button.Text;
                    button.PerformClick();
                }));

            Assert.Equal("Repair completed", title);
            Assert.StartsWith("0 errors", counts);
            // One row is expected, built as the item text, ": " and its second column.
            Assert.Equal("Reparerar databaser: Completed", rows);
            Assert.Contains("Starting task RepairDatabase v18.0.0.0.", details);
            Assert.Contains("ConnectRepairAllDB returned True", details);
            Assert.Equal("Finish", finish);
        }
    }
}
