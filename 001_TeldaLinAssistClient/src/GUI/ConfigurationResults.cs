using System;
using System.Windows.Forms;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real control.
    public partial class ConfigurationResults : UserControl { public event EventHandler OverviewLinkClicked; public event EventHandler MoveToInstallEndClicked; public void UpdateTextBox() { } }
}
