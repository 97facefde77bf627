using System;
using TeldaLin.Assist.Client.Utilities;

namespace TeldaLin.Assist.Core
{
    /// <summary>
    /// A task that the program loads from a plug-in and runs on its own thread.
    /// </summary>
    public interface ITask
    {
        string Name { get; }
        TaskType TaskType { get; }
        string ProductCountryId { get; }
        string ProductId { get; }
        string ProductName { get; }
        string ProductVariantId { get; }
        string ProductVersion { get; }
        string UpgradeFrom { get; }

        event EventHandler<TaskProgressEventArgs> ProgressStatusChanged;

        void Perform(Logger logger, GlobalState globalState);
    }
}
