using System.Collections.Generic;
using TeldaLin.Assist.Core;
namespace TeldaLin.Assist.Client
{
    // SHELL: to be replaced by the real loader.
    public class TaskLoader { public MainForm OwnerForm { get; set; } public List<ITask> Plugins { get; } = new List<ITask>(); public void Load(string folder) { } }
}
