using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using TeldaLin.Assist.Client.Properties;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// Offers to send the text report to the report receiver before the program ends.
    /// </summary>
    public partial class SubmitReport : UserControl
    {
        public event EventHandler MoveToNext;

        // Set once a send has been tried, so Next goes on even after a failed send.
        private bool sendTried;

        public SubmitReport()
        {
            InitializeComponent();
            this.titleLabel.Text = string.Format(Texts.SubmitTitle, GlobalState.Instance.ProductTitle, GlobalState.Instance.ProductVersion);
            this.descriptionLabel.Text = string.Format(Texts.SubmitDescription, Settings.Default.BrandApplication);
            this.submitCheckBox.Text = Texts.SubmitCheckbox;
            this.policyLabel.Text = string.Format(Texts.SubmitPolicyText, Texts.SubmitPolicyLink);
            this.nextButton.Text = Texts.ButtonNext;
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            if (!this.submitCheckBox.Checked || this.sendTried)
            {
                OnMoveToNext();
                return;
            }

            this.sendTried = true;
            this.nextButton.Enabled = false;
            this.submitCheckBox.Enabled = false;
            this.statusLabel.Text = Texts.SubmitSending;
            this.statusLabel.Refresh();

            // The same text the Save button writes.
            string reportFile = Path.GetTempFileName();
            new TxtSummaryReport().Generate(reportFile);
            string report = File.ReadAllText(reportFile);
            File.Delete(reportFile);

            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.ContentType] = "text/plain; charset=utf-8";
            client.UploadStringCompleted += Client_UploadStringCompleted;
            client.UploadStringAsync(new Uri(Settings.Default.ReportUrl), "POST", report);
        }

        /// <summary>
        /// Runs on the UI thread. A refusal shows the HTTP status code, an unreachable receiver
        /// the kind of failure; the user may then go on with Next.
        /// </summary>
        private void Client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error == null)
            {
                Logger.LogInfo("Status report sent to {0}.", Settings.Default.ReportUrl);
                OnMoveToNext();
                return;
            }

            object code = e.Error.Message;
            WebException webError = e.Error as WebException;
            if (webError != null)
            {
                HttpWebResponse response = webError.Response as HttpWebResponse;
                code = response != null ? (object)(int)response.StatusCode : webError.Status;
            }
            this.statusLabel.Text = string.Format(Texts.SubmitError, code, Settings.Default.ReportUrl);
            Logger.LogError(this.statusLabel.Text);
            this.nextButton.Enabled = true;
        }

        private void OnMoveToNext()
        {
            if (MoveToNext != null)
            {
                MoveToNext(this, EventArgs.Empty);
            }
        }
    }
}
