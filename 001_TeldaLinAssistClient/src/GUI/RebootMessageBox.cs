using System.Windows.Forms;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real form.
    public partial class RebootMessageBox : Form { }
}
