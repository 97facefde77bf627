/*
 * Runs one ITask with the shared Logger and GlobalState, then reports back to MainForm. Perform
 * first applies the preferred UI culture to the calling thread, since UI culture is kept per
 * thread. If a form is set, it then uses Invoke to run the form's threadFinished delegate on the
 * form's UI thread, waiting until it returns.
 */
using System.Threading;

using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Client.Properties;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client
{
    public class Worker
    {
        private ITask task;
        private MainForm form;

        public ITask Task
        {
            get { return this.task; }
            set { this.task = value; }
        }

        public MainForm Form
        {
            get { return this.form; }
            set { this.form = value; }
        }

        public void Perform()
        {
            if (Thread.CurrentThread.CurrentUICulture != GlobalState.Instance.PreferredCulture)
            {
                Thread.CurrentThread.CurrentUICulture = GlobalState.Instance.PreferredCulture;
                Logger.LogDebug("Changed Task Thread UI culture to {0}, {1}.", Thread.CurrentThread.CurrentUICulture.Name, Thread.CurrentThread.CurrentUICulture.EnglishName);
            }

            if (this.Task != null)
            {
                this.Task.Perform(Logger.Instance, GlobalState.Instance);
            }

            if (this.Form != null)
            {
                // The task is passed even when null, so the form is told of completion in every
                // case.
                this.Form.Invoke(this.Form.threadFinished, new object[] { this.Task });
            }
        }
    }
}
