/*
 * Edits the sync interval and the Windows account kept in App.ConfigRepository.AppConfig.
 * Verifying the account checks it against the local machine and, if it is valid, makes it the
 * logon account of the ObveBex service through advapi32 calls. That step alone sets
 * WindowsCredentialsOK, and saving requires the flag. Saving writes the config and locks the view.
 * The Edit button switches between unlocking the form and reloading the stored values. A view that
 * was never saved opens unlocked, with no Edit button.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LanvoRo.Utils;
using LanvoRo.Repositories;


namespace LanvoRo.Views
{
    /// <summary>
    /// Interaction logic for settings.xaml
    /// </summary>
    public partial class settings : UserControl
    {
        public bool LoggedInOK;
        public bool ApiOk;

        /// <summary>
        /// Set true only by VerifyWindowsCreds once the service account has changed, and set false
        /// whenever the view is unlocked.
        /// </summary>
        public bool WindowsCredentialsOK;

        private const int SC_MANAGER_ALL_ACCESS = 983103; //SC_MANAGER_ALL_ACCESS
        /// <summary>
        /// Passed for each setting that ChangeServiceConfig must leave as it is.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        /// <summary>
        /// OR'd with SERVICE_CHANGE_CONFIG in OpenService to ask for read and change rights on the
        /// service.
        /// </summary>
        private const uint SERVICE_QUERY_CONFIG = 0x00000001;
        private const uint SERVICE_CHANGE_CONFIG = 0x00000002;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ChangeServiceConfig(IntPtr hService,

        uint nServiceType,

        uint nStartType,

        uint nErrorControl,

        // Name of the binary file that implements the service.

        String lpBinaryPathName,

        // Name of the load ordering group.

        String lpLoadOrderGroup,

        // Tag identifier.

        IntPtr lpdwTagId,

        // Array of dependency names.

        [In] char[] lpDependencies,

        // Account name.

        String lpServiceStartName,

        // Account password. 

        String lpPassword,
        // Display name.

        String lpDisplayName);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// Null machine and database names open the service control manager of the local machine
        /// and its default database.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(

        String machineName,

        String databaseName,

        UInt32 dwAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Reads App.ConfigRepository.AppConfig on every access, so values set through this
        /// property change the repository's object, which WriteAppConfig then writes.
        /// </summary>
        private AppConfigModel ServiceConfig { get { return App.ConfigRepository.AppConfig; } }

        /// <summary>
        /// InitializeComponent comes first because CheckIfXMLdataExists fills and locks controls it
        /// creates.
        /// </summary>
        public settings()
        {
            InitializeComponent();
            this.CheckIfXMLdataExists();
        }

        /// <summary>
        /// Fields are copied into ServiceConfig before the write, so after a failed write the
        /// in-memory config already holds the new values and has IsSettingsSet true.
        /// </summary>
        private bool WriteConfiguration()
    {
        if (string.IsNullOrEmpty(this.UppdateringsIntervallTextBox.Text) || string.IsNullOrEmpty(this.WindowsUsernameTextBox.Text)
        || string.IsNullOrEmpty(this.WindowsPasswordTextBox.Password))
        {
            System.Windows.MessageBox.Show("Vänligen fyll i samtliga fält för att slutföra konfigurationen");
            return false;
        }

        int syncWaitSeconds;
        // The interval must parse as a whole number: 60 is stored as 60 seconds, 1.5 or 60s fail,
        // and a negative value such as -5 parses and is accepted.
        if (!int.TryParse(this.UppdateringsIntervallTextBox.Text, out syncWaitSeconds))
        {
            System.Windows.MessageBox.Show("Vänligen ange uppdateringsintervall för att spara!");
            return false;
        }

        this.ServiceConfig.SyncWaitSeconds = syncWaitSeconds;
        this.ServiceConfig.WindowsUsername = this.WindowsUsernameTextBox.Text;
        this.ServiceConfig.WindowsPassword = this.WindowsPasswordTextBox.Password;

        this.ServiceConfig.IsSettingsSet = true;

        try
        {
            App.ConfigRepository.WriteAppConfig();
            MessageBox.Show("Inställningar för Evravan Galbemex Connector är nu sparade!");

        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine("Error:" + e);
            MessageBox.Show(e.ToString());
            return false;
        }
        // Runs only after a successful write, so the next read of appSettings through
        // ConfigurationManager loads it again from disk.
        ConfigurationManager.RefreshSection("appSettings");
        return true;
    }

        /// <summary>
        /// Sets the account and password of an installed service. Returns false on any failure and
        /// writes the error only to the console, so callers get no details.
        /// </summary>
        public static bool ChangeServiceAccountInfo(string serviceName, string username, string password)
        {
            // Both handles start as zero so the finally block can close whichever ones were
            // opened.
            IntPtr scman = IntPtr.Zero;
            IntPtr serviceHandle = IntPtr.Zero;
            try
            {

                scman = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS); // REQUIRES Admin!!! Must be run as Administrator 

                // Each failure throws so that control ends in the catch, which turns it into
                // false.
                if (scman == IntPtr.Zero)

                    throw new ExternalException("Open Service Manager Error");

                serviceHandle = OpenService(scman, serviceName, SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);

                if (serviceHandle == IntPtr.Zero)

                    throw new ExternalException("Open Service Error");

                // The three SERVICE_NO_CHANGE values and the null strings leave service type,
                // start type, error control, binary path, group, dependencies and display name
                // unchanged, so only the account and password are set.
                if (!ChangeServiceConfig(serviceHandle, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, username, password, null))
                {
                    // The last Win32 error is read right after the failing call and turned into
                    // its system message.
                    var win32Error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());

                    throw new ExternalException("Could not change user account and password: " + win32Error.Message);

                }
                Console.WriteLine("Service account information changed successfully");

                return true;
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                return false;
            }
            finally
            {
                // Closing a zero handle only fails, so no check is needed.
                CloseServiceHandle(serviceHandle);
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Puts the view in its saved state: Edit shown, Save hidden, all three fields read-only,
        /// and the verify button replaced by its image. WindowsCredentialsOK is left as it is.
        /// </summary>
        private void Hide_buttons_and_disable_typing()
        {
            this.Editsbutton.IsEnabled = true;
            this.Editsbutton.Visibility = Visibility.Visible;
            this.SaveButton.IsEnabled = false;
            this.SaveButton.Visibility = Visibility.Hidden;
            this.WindowsUsernameTextBox.IsEnabled = false;
            this.WindowsPasswordTextBox.IsEnabled = false;
            this.UppdateringsIntervallTextBox.IsEnabled = false;

            this.WindowsVerifyButton.IsEnabled = false;
            this.WindowsVerifyButton.Visibility = Visibility.Hidden;
            this.WindowsVerifyImage.IsEnabled = true;
            this.WindowsVerifyImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Puts the view in its editing state, the reverse of Hide_buttons_and_disable_typing, and
        /// also hides LoginImage.
        /// </summary>
        private void Show_buttons_and_enable_typing()
        {
            // Editing the account makes the earlier verification void.
            this.WindowsCredentialsOK = false;
            this.LoginImage.IsEnabled = true;
            this.LoginImage.Visibility = Visibility.Hidden;
            this.Editsbutton.IsEnabled = true;
            this.Editsbutton.Visibility = Visibility.Visible;
            this.SaveButton.IsEnabled = true;
            this.SaveButton.Visibility = Visibility.Visible;
            this.WindowsUsernameTextBox.IsEnabled = true;
            this.WindowsPasswordTextBox.IsEnabled = true;
            this.UppdateringsIntervallTextBox.IsEnabled = true;

            this.WindowsVerifyButton.IsEnabled = true;
            this.WindowsVerifyButton.Visibility = Visibility.Visible;
            this.WindowsVerifyImage.IsEnabled = false;
            this.WindowsVerifyImage.Visibility = Visibility.Hidden;
        }

        private void SaveButtonFunction(object sender, RoutedEventArgs e)
        {
            // WindowsCredentialsOK is set only by VerifyWindowsCreds, so the user must verify the
            // account before saving. The view is locked only when the settings were saved.
            if (this.WindowsCredentialsOK)
            {
                if (!this.WriteConfiguration())
                {
                    return;
                }
                this.Hide_buttons_and_disable_typing();
                // Editsbutton_Click compares its label with this exact text, so the two must
                // match.
                this.Editsbutton.Content = "Redigera";
            }
            else if (!this.WindowsCredentialsOK)
            {
                System.Windows.MessageBox.Show("Vänligen logga in med ditt Windowskonto för att spara!");
            }
        }

        /// <summary>
        /// Fills the form from ServiceConfig and sets the view's state. Editsbutton_Click also
        /// calls it to drop unsaved edits. Username and password load only when a password is
        /// stored; otherwise the boxes keep their current text.
        /// </summary>
        private void CheckIfXMLdataExists()
        {
            this.UppdateringsIntervallTextBox.Text = this.ServiceConfig.SyncWaitSeconds.ToString();

            if (this.ServiceConfig.WindowsPassword != null)
            {
                this.WindowsUsernameTextBox.Text = this.ServiceConfig.WindowsUsername;
                this.WindowsPasswordTextBox.Password = this.ServiceConfig.WindowsPassword;
            }

            // Settings that were never saved open for editing with Edit hidden, since there is no
            // saved state to go back to.
            if (this.ServiceConfig.IsSettingsSet == false)
            {
                this.Show_buttons_and_enable_typing();
                this.Editsbutton.IsEnabled = false;
                this.Editsbutton.Visibility = Visibility.Hidden;
                return;
            }
            this.Hide_buttons_and_disable_typing();
        }

        /// <summary>
        /// Checks the account against the local machine's accounts and, if it is valid, makes it
        /// the ObveBex logon account before anything is saved.
        /// </summary>
        public void VerifyWindowsCreds(object sender, RoutedEventArgs e)
        {
            System.DirectoryServices.AccountManagement.PrincipalContext pc =
                new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine);

            bool credentialsValid = pc.ValidateCredentials(this.WindowsUsernameTextBox.Text, this.WindowsPasswordTextBox.Password);
            // The result is held in credentialsValid, so the context can be disposed before the
            // result is used.
            pc.Dispose();
            if (credentialsValid)
            {
                // The name is upper-cased and prefixed, so a typed svcuser becomes .\SVCUSER.
                System.Diagnostics.Trace.WriteLine("Windows användarnamn o lösenord är ok");
                // The service needs a local account name in the form .\NAME. The view shows
                // verified only when the service now runs under that account.
                if (!ChangeServiceAccountInfo("ObveBex", @".\" + this.WindowsUsernameTextBox.Text.ToUpper(), this.WindowsPasswordTextBox.Password))
                {
                    MessageBox.Show("Kunde inte byta konto för tjänsten ObveBex");
                    return;
                }
                // Lock the account fields so the saved credentials are the ones now applied to the
                // service; the interval box stays editable.
                this.WindowsVerifyButton.Visibility = Visibility.Hidden;
                this.WindowsVerifyButton.IsEnabled = false;
                this.WindowsVerifyImage.Source = (ImageSource)(this.TryFindResource("Authorize"));
                this.WindowsVerifyImage.IsEnabled = true;
                this.WindowsVerifyImage.Visibility = Visibility.Visible;
                WindowsCredentialsOK = true;
                this.WindowsUsernameTextBox.IsEnabled = false;
                this.WindowsPasswordTextBox.IsEnabled = false;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Windows användarnamn o lösenord är ej ok");
                MessageBox.Show("Fel Windows användarnamn eller lösenord");
            }
        }

        /// <summary>
        /// Toggles on the button label: Redigera unlocks the form and relabels the button Återgå,
        /// and any other label reloads the stored values and relocks the view.
        /// </summary>
        private void Editsbutton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Editsbutton.Content.ToString() == "Redigera")
            {
                this.Editsbutton.Content = "Återgå";
                this.Show_buttons_and_enable_typing();
            }
            else
            {
                // A verification made during the edit has already changed the service account, and
                // going back here does not undo that.
                this.Editsbutton.Content = "Redigera";
                this.CheckIfXMLdataExists();
            }
        }
    }
}
