/*
 * Each test starts its own EvravanApi.exe receiver that stores posted reports in a folder unique
 * to the test, and switches PublicReporting on in the settings GuiFlow shares. Submit runs the
 * task, goes from the summary to the submit page and posts, and each test then checks the report
 * folder and, for a refused post, the status text. Dispose reloads the settings and stops the
 * receiver, so later tests see the settings as they were saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using TeldaLin.Assist.Client;
using TeldaLin.Assist.Client.GUI;
using Xunit;

namespace ValneRa.Tests
{
    // With PublicReporting on, Finish on the summary leads to the submit page, which posts the text report
    // to ReportUrl (here the receiver stand-in on a free loopback port).
    public class SubmitReportTests : IDisposable
    {
        readonly string reports = Path.Combine(Path.GetTempPath(), "valnera-reports-" + Guid.NewGuid().ToString("N"));
        readonly string receiverUrl;
        readonly Process receiver;

        public SubmitReportTests()
        {
            // A free loopback port is found as in FreePort: bind to port 0, read the chosen port,
            // release it for the receiver.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            receiver = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvravanApi.exe"),
                "--port " + port + " --reports \"" + reports + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The receiver writes a line starting with "Listening" once it accepts requests; the
            // test reads that first line before going on.
            if (!receiver.StandardOutput.ReadLine().StartsWith("Listening"))
                throw new InvalidOperationException("The receiver stand-in did not start");
            receiverUrl = "http://127.0.0.1:" + port + "/";
            // An indexer write changes only the in-memory value; Reload in Dispose replaces it
            // with the saved one again.
            GuiFlow.Settings["PublicReporting"] = true;
        }

        public void Dispose()
        {
            GuiFlow.Settings.Reload();
            receiver.Kill();
            receiver.WaitForExit(5000);
            receiver.Dispose();
            // The folder is checked first because the refused test expects it never to be created.
            if (Directory.Exists(reports))
                Directory.Delete(reports, true);
        }

        // Runs a task, goes on from the summary, ticks the box and presses Next, then does the further steps.
        static void Submit(params Func<MainForm, bool>[] after)
        {
            var steps = new Func<MainForm, bool>[] {
                GuiFlow.On<TaskChooser>(page => GuiFlow.Find<Button>(page, "RepairDatabase").PerformClick()),
                GuiFlow.On<ConfigurationSummary>(page =>
                {
                    var finish = GuiFlow.Find<Button>(page, "finishButton");
                    // With PublicReporting on, the summary's finish button reads "Next >" rather
                    // than the "Finish" GuiFlowTests expects.
                    Assert.Equal("Next >", finish.Text);
                    finish.PerformClick();
                }),
                GuiFlow.On<SubmitReport>(page =>
                {
                    GuiFlow.Find<CheckBox>(page, "submitCheckBox").Checked = true;
                    GuiFlow.Find<Button>(page, "nextButton").PerformClick();
                }) };
            // Steps from the test follow the submit page; with none, the press of Next there must
            // close the form for Run to succeed.
            GuiFlow.Run(steps.Concat(after).ToArray());
        }

        [Fact]
        public void TickedReportIsPostedAndTheFormCloses()
        {
            GuiFlow.Settings["ReportUrl"] = receiverUrl + "report";
            Submit();

            string[] files = Directory.GetFiles(reports);
            Assert.Single(files);
            string report = File.ReadAllText(files[0]);
            Assert.StartsWith("SUMMARY REPORT", report);
            Assert.Contains("Task:: RepairDatabase", report);
        }

        [Fact]
        public void RefusedPostShowsErrorAndNextStillCloses()
        {
            // The receiver refuses this path; the test expects a 401 in the status text.
            string url = receiverUrl + "refused";
            GuiFlow.Settings["ReportUrl"] = url;
            string status = null;
            Submit(GuiFlow.When<SubmitReport>(page =>
            {
                status = GuiFlow.Find<Label>(page, "statusLabel").Text;
                var next = GuiFlow.Find<Button>(page, "nextButton");
                // Returning false makes GuiFlow poll this step again on its next 100 ms tick,
                // until Next is enabled after the post has ended; the status is read on every
                // pass, so the last text is kept.
                if (!next.Enabled)
                    return false;
                next.PerformClick();
                return true;
            }));

            Assert.Equal("Error code 401 received from HTTP POST to " + url + ".", status);
            // A refused post stores nothing, so the report folder must not exist.
            Assert.False(Directory.Exists(reports));
        }
    }
}
