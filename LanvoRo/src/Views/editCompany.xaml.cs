/*
 * Lets the user pick a stored company by name, edit its API, folder and Galbemex settings, and
 * save or delete it through App.ConfigRepository. Picking a company copies its stored values into
 * the form and resets both check flags. The Evravan API check and the Galbemex login each set one
 * flag on success and lock the fields they validated. Saving needs both flags, copies the form
 * into the company matched by ActiveCompany or into a new one, then clears the form and resets the
 * flags. ActiveCompany is the shared key for every lookup, save and delete.
 */
using System;
using LanvoRo.Utils;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LanvoRo.Views;
using LanvoRo.Repositories;
using ObveBex.Models;


namespace LanvoRo.Views
{
    /// <summary>
    /// Interaction logic for editCompany.xaml
    /// </summary>
    public partial class editCompany : UserControl
    {
        /// <summary>
        /// Set true only by AuthorizeToEvravanAsync on a successful check, and reset to false on a
        /// selection change and after a save.
        /// </summary>
        public bool ApiOk;
        /// <summary>
        /// Set true only by LoginToGalbemex on a successful login, and reset like ApiOk.
        /// </summary>
        public bool LoggedInOK;

        /// <summary>
        /// Name picked in the combo box and used as the key for every lookup, save and delete. It
        /// is null when nothing is picked and after a delete. With duplicate names, lookups reach
        /// only the first company that has it.
        /// </summary>
        public string ActiveCompany;

        /// <summary>
        /// InitializeComponent must run first, because CheckCompanies fills CompanyComboBox, which
        /// exists only after it.
        /// </summary>
        public editCompany()
        {
            InitializeComponent();
            this.CheckCompanies();
        }

        /// <summary>
        /// Rebuilds the combo box from the stored company names, and is rerun after each save and
        /// delete so added, renamed or removed companies show. The items are plain names, so the
        /// selected value is the name string that becomes ActiveCompany.
        /// </summary>
        private void CheckCompanies ()
        {
            try
            {
                // Clearing first keeps a repeated call from listing each name twice.
                this.CompanyComboBox.Items.Clear();

                this.CompanyComboBox.Text = "Välj företag";

                if (App.ConfigRepository.Companies.Count > 0)
                {
                    foreach (var company in App.ConfigRepository.Companies)
                    {
                        this.CompanyComboBox.Items.Add(company.CompanyName);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("error" + ex.ToString());

            }

        }

        /// <summary>
        /// Does nothing for a null or empty name. First throws when no stored company has that
        /// name.
        /// </summary>
        public void PrintSelectedCompany ()
        {
            if (!string.IsNullOrEmpty(ActiveCompany))
            {
                var company = App.ConfigRepository.Companies.First(x => x.CompanyName == ActiveCompany);
                this.CompanyNameTextBox.Text = company.CompanyName;
                this.ApiUrlTextBox.Text = company.ApiUrl;
                this.ApiKeyTextBox.Text = company.ApiToken;

                this.CommonFilePathTextBox.Text = company.CommonFilePath;
                this.CompanyFilePathTextBox.Text = company.CompanyFilePath;
                this.DocumentFilePathTextBox.Text = company.DocumentFilePath;

                this.GalbemexUserNameTextBox.Text = company.GalbemexUsername;
                // The stored Galbemex password goes back into the PasswordBox as plain text.
                this.GalbemexPasswordTextBox.Password = company.GalbemexPassword;

            }
        }

        private void CompanyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception, such as one from First in PrintSelectedCompany, ends the handler
            // silently before the resets below.
            try
            {
                // The ?. turns an empty selection into null, which makes PrintSelectedCompany do
                // nothing.
                this.ActiveCompany = this.CompanyComboBox.SelectedValue?.ToString();
                this.PrintSelectedCompany();

                // The checks made for the company shown before do not hold for this one.
                this.LoginImage.Visibility = Visibility.Hidden;
                this.LoggedInOK = false;
                this.AuthImage.Visibility = Visibility.Hidden;
                this.ApiOk = false;
                // Reopen the fields and buttons that AuthorizeToEvravanAsync and LoginToGalbemex
                // lock on success.
                this.ApiUrlTextBox.IsEnabled = true;
                this.ApiKeyTextBox.IsEnabled = true;
                this.GalbemexUserNameTextBox.IsEnabled = true;
                this.GalbemexPasswordTextBox.IsEnabled = true;
                this.Editsbutton.IsEnabled = true;
                this.Editsbutton.Visibility = Visibility.Visible;
                this.AuthoriseButton.IsEnabled = true;
                this.AuthoriseButton.Visibility = Visibility.Visible;

            }
            catch
            {

            }

        }

        /// <summary>
        /// Saving needs both checks to pass: ApiOk is set only by AuthorizeToEvravanAsync and
        /// LoggedInOK only by LoginToGalbemex. After a save both flags go back to false, so the next
        /// edit must pass both checks again.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.LoggedInOK == true && this.ApiOk == true)
            {
                // A failed check or write has already shown its own message, so the form and flags
                // stay as they are for another try.
                if (!this.WriteConfiguration())
                {
                    return;
                }

                // The name is read before the fields are cleared below, so it is the one just
                // saved.
                MessageBox.Show("Företaget '" + this.CompanyNameTextBox.Text + "' har uppdaterats!");

                //nolla alla textfält
                this.CompanyNameTextBox.Text = "";         
                this.ApiUrlTextBox.Text = "";
                this.ApiKeyTextBox.Text = "";

                this.CommonFilePathTextBox.Text = "";
                this.CompanyFilePathTextBox.Text = "";
                this.DocumentFilePathTextBox.Text = "";

                this.GalbemexUserNameTextBox.Text = "";
                this.GalbemexPasswordTextBox.Password = "";

                //resetta login imagen 
                this.LoginImage.IsEnabled = false;
                this.LoginImage.Visibility = Visibility.Hidden;
                this.LoggedInOK = false;

                //resetta authimage
                this.AuthImage.IsEnabled = false;
                this.AuthImage.Visibility = Visibility.Hidden;
                this.ApiOk = false;

                //resetta authbutton
                this.AuthoriseButton.IsEnabled = true;

                // Unlock the fields that the successful checks locked, so a new entry can be
                // typed.
                this.ApiUrlTextBox.IsEnabled = true;
                this.ApiKeyTextBox.IsEnabled = true;

                this.GalbemexUserNameTextBox.IsEnabled = true;
                this.GalbemexPasswordTextBox.IsEnabled = true;

                this.Editsbutton.IsEnabled = true;
                this.AuthoriseButton.IsEnabled = true;

                this.Editsbutton.IsEnabled = true;
                this.Editsbutton.Visibility = Visibility.Visible;
                this.AuthoriseButton.Visibility = Visibility.Visible;

            }

            else if (this.LoggedInOK == true && this.ApiOk == false)
            {
                // This branch and the two below cover the other flag combinations; each only names
                // the missing check, and nothing is saved.
                System.Windows.MessageBox.Show("Vänligen Auktorisera mot Evravan API för att lägga till företaget!");
                return;
            }
            else if (this.LoggedInOK == false && this.ApiOk == true)
            {
                System.Windows.MessageBox.Show("Vänligen logga in i Galbemex för att lägga till företaget!");
                return;
            }
            else if (this.LoggedInOK == false && this.ApiOk == false)
            {
                System.Windows.MessageBox.Show("Vänligen Auktorisera mot Evravan API och logga in i Galbemex för att lägga till företaget!!");
                return;
            }           
        }

        /// <summary>
        /// Copies the form into the stored company found by ActiveCompany, or into a new company
        /// when none matches, and writes the whole list. The company name is not among the
        /// required fields, so it can be saved empty.
        /// </summary>
        private bool WriteConfiguration ()
        {
            // Five fields must hold text; the Galbemex username and password are not checked here.
            if (string.IsNullOrEmpty(this.ApiUrlTextBox.Text) || string.IsNullOrEmpty(this.CommonFilePathTextBox.Text)
                || string.IsNullOrEmpty(this.ApiKeyTextBox.Text) || string.IsNullOrEmpty(this.CompanyFilePathTextBox.Text)
                || string.IsNullOrEmpty(this.DocumentFilePathTextBox.Text))
            {
                System.Windows.MessageBox.Show("Vänligen fyll i samtliga fält för att slutföra konfigurationen");
                return false;
            }
            // The match is by ActiveCompany, not by the edited name text, so changing that text
            // renames the stored company. With nothing picked, ActiveCompany is null and a new
            // company is created unless a stored company has a null name.
            var currComp = App.ConfigRepository.Companies.FirstOrDefault(x => x.CompanyName == this.ActiveCompany);
            var isNewCompany = currComp == null;
            if (isNewCompany)
            {
                currComp = new Company();
            }

            // For a stored company these assignments change the object held in Companies at once,
            // so after a failed write the in-memory list already holds the edited values.
            currComp.ApiToken = this.ApiKeyTextBox.Text;
            currComp.ApiUrl = this.ApiUrlTextBox.Text;

            currComp.CommonFilePath = this.CommonFilePathTextBox.Text;
            currComp.CompanyFilePath = this.CompanyFilePathTextBox.Text;
            currComp.DocumentFilePath = this.DocumentFilePathTextBox.Text;

            currComp.CompanyName = this.CompanyNameTextBox.Text;

            currComp.GalbemexPassword = this.GalbemexPasswordTextBox.Password;
            currComp.GalbemexUsername = this.GalbemexUserNameTextBox.Text;

            try
            {
                // A new company goes through AddCompany; an edited one is already in the list and
                // changed in place, so UpdateCompanies takes no argument.
                if (isNewCompany)
                {
                    App.ConfigRepository.AddCompany(currComp);
                }
                else
                {
                    App.ConfigRepository.UpdateCompanies();
                }
                // Refresh the combo box so a new or renamed company shows under its saved name.
                this.CheckCompanies();
                return true;
            }
            catch (Exception e)
            {
                // Every exception here, whatever its cause, is traced and reported with the same
                // rights message, and returning false keeps the form filled.
                System.Diagnostics.Trace.WriteLine("Error: " + e?.ToString());
                MessageBox.Show("Applikationen har ej administrationsrättigheter som behövs för att spara data");

            }
            return false;

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteCompany();
        }

        /// <summary>
        /// The name in the message comes from CompanyNameTextBox, read before it is cleared, and
        /// can differ from the deleted ActiveCompany if that text was edited.
        /// </summary>
        private void DeleteCompany()
        {
            try
            {
                App.ConfigRepository.DeleteCompany(this.ActiveCompany);
                // Clear the key before CheckCompanies so no later save or lookup targets the
                // deleted company.
                this.ActiveCompany = null;

                this.CheckCompanies();

                System.Windows.MessageBox.Show("Tog bort företaget: " + this.CompanyNameTextBox.Text);

                this.CompanyNameTextBox.Text = "";
                this.ApiKeyTextBox.Text = "";
                this.ApiUrlTextBox.Text = "";

                this.CommonFilePathTextBox.Text = "";
                this.CompanyFilePathTextBox.Text = "";
                this.DocumentFilePathTextBox.Text = "";

                this.GalbemexUserNameTextBox.Text = "";
                this.GalbemexPasswordTextBox.Password = "";

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Det gick inte att ta bort företaget: " + ex.ToString());

            }

        }

        /// <summary>
        /// Checks the URL and key as they stand at the click. The call is not awaited, so the
        /// handler returns at once.
        /// </summary>
        private void AuthoriseButton_Click(object sender, RoutedEventArgs e)
        {
            this.AuthorizeToEvravanAsync(this.ApiUrlTextBox.Text, this.ApiKeyTextBox.Text);
        }

        /// <summary>
        /// Method that authenticate user to a Evravan API. If the authentication fails a msg box is created
        /// </summary>
        public async void AuthorizeToEvravanAsync(string apiUrl, string apiToken)
        {
            // A throwaway Company carrying only the URL and token, used for the check and never
            // stored.
            var dummyComp = new Company()
            {
                ApiToken = apiToken,
                ApiUrl = apiUrl
            };

            // The await resumes on the UI thread, so the control updates below run there.
            var res = await new CommandsRepository().AuthenticateAsync(dummyComp);

            if (res)
            {
                this.AuthoriseButton.IsEnabled = false;
                this.AuthoriseButton.Visibility = Visibility.Hidden;

                this.AuthImage.Source = (ImageSource)(this.TryFindResource("Authorize"));
                this.AuthImage.IsEnabled = true;
                this.AuthImage.Visibility = Visibility.Visible;

                this.ApiOk = true;

                // Locking the URL and key keeps the saved values equal to the ones that passed; a
                // selection change or a save unlocks them.
                this.ApiUrlTextBox.IsEnabled = false;
                this.ApiKeyTextBox.IsEnabled = false;

                return;
            }

            MessageBox.Show("Auktorisering mot Evravan API misslyckades. \n Vänligen fyll i korrekta parametrar!");
        }

        /// <summary>
        /// Opens a Windows Forms folder picker, and a cancelled dialog leaves the path text as it
        /// is. The two path handlers below work the same way for their own fields.
        /// </summary>
        private void CommonFilePathButton_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.CommonFilePathTextBox.Text = fbd.SelectedPath;
                }
            }
        }

        private void CommpanyFilePathButton_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.CompanyFilePathTextBox.Text = fbd.SelectedPath;
                }
            }
        }

        private void DocumentFilePathButton_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    this.DocumentFilePathTextBox.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Only the two file paths are checked for text. Username and password may be empty and are
        /// left to ConnectGalbemexADK to reject.
        /// </summary>
        private void Editsbutton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.CommonFilePathTextBox.Text) && !string.IsNullOrEmpty(this.CompanyFilePathTextBox.Text))
            {
                // On success LoginToGalbemex locks the username and password, while the path boxes
                // stay editable.
                this.LoginToGalbemex(this.CommonFilePathTextBox.Text, this.CompanyFilePathTextBox.Text,
                    this.GalbemexUserNameTextBox.Text, this.GalbemexPasswordTextBox.Password);


                return;
            }

            System.Windows.MessageBox.Show("Fyll i alla parametrar för Galbemex för att kunna logga in");

        }

        /// <summary>
        /// A failed login shows nothing here and leaves LoggedInOK false.
        /// </summary>
        public void LoginToGalbemex(string commonFilePath, string companyFilePath, string galbemexUsername, string galbemexPassword)
        {

            if (ConnectToGalbemex.ConnectGalbemexADK(commonFilePath, companyFilePath, galbemexUsername, galbemexPassword))
            {
                // Hide the login button and lock the credentials so the saved username and
                // password are the ones that logged in; a selection change or a save undoes this.
                this.Editsbutton.IsEnabled = false;
                this.Editsbutton.Visibility = Visibility.Hidden;
                this.LoginImage.Source = (ImageSource)(this.TryFindResource("Authorize"));
                this.LoginImage.IsEnabled = true;
                this.LoginImage.Visibility = Visibility.Visible;
                this.LoggedInOK = true;

                this.GalbemexUserNameTextBox.IsEnabled = false;
                this.GalbemexPasswordTextBox.IsEnabled = false;
            }
        }
    }
}
