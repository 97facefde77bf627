using System.Windows.Forms;
using TeldaLin.Assist.Client.Utilities;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real control.
    public partial class ConfigurationProgress : UserControl { public void SetItemStatus(string name, StatusTypes status) { } }
}
