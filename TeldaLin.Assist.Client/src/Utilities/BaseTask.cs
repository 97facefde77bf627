using System;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// Base of the plug-in tasks: the name is the task type's name, and SetStatus reports a
    /// progress row to whoever listens.
    /// </summary>
    public abstract class BaseTask : ITask
    {
        public event EventHandler<TaskProgressEventArgs> ProgressStatusChanged;

        public virtual string Name
        {
            // Two tasks of the same type share this name unless one overrides it.
            get { return TaskType.ToString(); }
        }

        public abstract TaskType TaskType { get; }

        public virtual string ProductCountryId { get; protected set; }
        public virtual string ProductId { get; protected set; }
        public virtual string ProductName { get; protected set; }
        public virtual string ProductVariantId { get; protected set; }
        public virtual string ProductVersion { get; protected set; }
        public virtual string UpgradeFrom { get; protected set; }

        public abstract void Perform(Logger logger, GlobalState globalState);

        /// <summary>
        /// Nothing happens when no one listens.
        /// </summary>
        public void SetStatus(string name, StatusTypes status)
        {
            // Copying the handler first keeps a listener that is removed on another thread between
            // the check and the call from causing a null call.
            EventHandler<TaskProgressEventArgs> handler = ProgressStatusChanged;
            if (handler != null)
            {
                handler(this, new TaskProgressEventArgs(name, status));
            }
        }
    }
}
