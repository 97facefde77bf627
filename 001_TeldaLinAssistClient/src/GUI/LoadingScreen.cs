using System.Windows.Forms;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real control.
    public partial class LoadingScreen : UserControl { }
}
