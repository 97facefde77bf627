/*
 * Asks the user to restart now or later. Restart now runs shutdown.exe for an immediate restart,
 * logs any failure to start it, and closes the form in both cases. Later only logs the choice and
 * closes. The later button is the form's accept button, so pressing Enter chooses later.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// Asks whether to restart the computer now or later.
    /// </summary>
    public partial class RebootMessageBox : Form
    {
        public RebootMessageBox()
        {
            InitializeComponent();
            this.Text = Texts.RebootWindowTitle;
            // Only Uninstall gets its own text; PreUninstall and every other task type get the
            // general message.
            this.messageLabel.Text = GlobalState.Instance.SelectedTaskType == TaskType.Uninstall ? Texts.RebootUninstallMessage : Texts.BootMessage;
            this.rebootNowButton.Text = Texts.RebootRebootNow;
            this.rebootLaterButton.Text = Texts.RebootRebootLater;
        }

        private void rebootNowButton_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("User chose to restart now.");
            try
            {
                Process.Start("shutdown.exe", "/r /t 0");
            }
            catch (Exception ex)
            {
                Logger.LogError("Could not restart the computer. {0}", ex.Message);
            }
            this.Close();
        }

        private void rebootLaterButton_Click(object sender, EventArgs e)
        {
            Logger.LogInfo("User chose to restart later.");
            this.Close();
        }
    }
}
