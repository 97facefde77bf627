using System.Collections.Generic;
using System.Windows.Forms;
using TeldaLin.Assist.Core;
namespace TeldaLin.Assist.Client.GUI
{
    // SHELL: to be replaced by the real control.
    public partial class TaskChooser : UserControl { public void AddTaskButtons(List<ITask> tasks) { } }
}
