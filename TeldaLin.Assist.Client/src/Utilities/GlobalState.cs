using System.Globalization;
using TeldaLin.Assist.Core;
using TeldaLin.Assist.Core.SupportFile;

namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// The program's state, shared by the form, the worker and the tasks.
    /// </summary>
    public class GlobalState
    {
        /// <summary>
        /// There is one instance for the process. The loader thread, the worker and the form all
        /// read and write these same properties.
        /// </summary>
        private static readonly GlobalState instance = new GlobalState();
        /// <summary>
        /// Results and SupportFile stay the same objects for the life of the process; only their
        /// contents change.
        /// </summary>
        private readonly Results results = new Results();
        private readonly SupportFileCollector supportFile = new SupportFileCollector();

        public static GlobalState Instance
        {
            get { return instance; }
        }

        public LoadingModes LoadingMode { get; set; }
        public SilentModes SilentMode { get; set; }
        public bool RequestReboot { get; set; }
        public CultureInfo PreferredCulture { get; set; }

        public bool ShowGUI
        {
            // The GUI shows in every silent mode except Fully.
            get { return SilentMode != SilentModes.Fully; }
        }

        public Results Results
        {
            get { return results; }
        }

        public SupportFileCollector SupportFile
        {
            get { return supportFile; }
        }

        public ITask SelectedTask { get; set; }
        public TaskType SelectedTaskType { get; set; }
        public string ProductTitle { get; set; }
        public string ProductCountryId { get; set; }
        public string ProductId { get; set; }
        public string ProductVariantId { get; set; }
        public string ProductVersion { get; set; }
        public string UpgradeFrom { get; set; }
    }
}
