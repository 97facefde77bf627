using System;
using System.Windows.Forms;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real control.
    public partial class SubmitReport : UserControl { public event EventHandler MoveToNext; }
}
