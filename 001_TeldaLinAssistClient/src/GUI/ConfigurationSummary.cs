using System;
using System.Windows.Forms;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real control.
    public partial class ConfigurationSummary : UserControl { public event EventHandler DetailsLinkClicked; public event EventHandler MoveToInstallEndClicked; }
}
