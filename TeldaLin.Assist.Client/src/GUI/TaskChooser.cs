/*
 * Shows a title, a description and a top-down panel of task buttons, which the owner fills through
 * AddTaskButtons once the control sits on its MainForm. Each button carries the task's Name as its
 * control name and a caption chosen from the task's type. Every button's Click goes to the same
 * handler on the form.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// Lets the user pick one of the loaded tasks.
    /// </summary>
    public partial class TaskChooser : UserControl
    {
        public TaskChooser()
        {
            InitializeComponent();
            this.titleLabel.Text = Texts.TaskChooseTitle;
            this.descriptionLabel.Text = Texts.TaskChooseDescription;
        }

        /// <summary>
        /// One button per task, named after the task; a click goes to the owning MainForm, which
        /// starts the task of that name. The chooser must already sit on the form.
        /// </summary>
        public void AddTaskButtons(List<ITask> tasks)
        {
            // With no parent form the cast yields null, and the first handler subscription below
            // throws before any button is added; a parent of another form type makes the cast
            // throw. An empty list adds nothing and never touches the form.
            MainForm form = (MainForm)this.ParentForm;
            foreach (ITask task in tasks)
            {
                Button button = new Button();
                // Name is the only thing that tells the buttons apart for the shared Click
                // handler, so it must stay equal to the task's Name.
                button.Name = task.Name;
                button.Text = GetTaskText(task);
                button.Size = new System.Drawing.Size(220, 30);
                button.Click += form.Button_Click_Task;
                this.buttonPanel.Controls.Add(button);
            }
        }

        /// <summary>
        /// Maps each known TaskType to its localized text, e.g. TaskType.Modify shows the Configure
        /// text. Any other type falls back to the task's own Name, so a new type still gets a
        /// captioned button.
        /// </summary>
        private static string GetTaskText(ITask task)
        {
            switch (task.TaskType)
            {
                case TaskType.Install:
                    return Texts.TaskNameInstall;
                case TaskType.PreInstall:
                    return Texts.TaskNamePreInstall;
                case TaskType.Uninstall:
                    return Texts.TaskNameUninstall;
                case TaskType.PreUninstall:
                    return Texts.TaskNamePreuninstall;
                case TaskType.Modify:
                    return Texts.TaskNameConfigure;
                case TaskType.Repair:
                    return Texts.TaskNameRepair;
                case TaskType.RepairDatabase:
                    return Texts.TaskNameRepairDatabase;
                case TaskType.RestoreDatabasePwd:
                    return Texts.TaskNameRestoreDatabasePwd;
                case TaskType.SetFactoryDefault:
                    return Texts.TaskNameSetFactoryDefaults;
                case TaskType.SupportFile:
                    return Texts.TaskNameSupport;
                case TaskType.SysPreControl:
                    return Texts.TaskNameSysPreControl;
                default:
                    return task.Name;
            }
        }
    }
}
