using System.Collections.Generic;
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// The issues that the running task has found.
    /// </summary>
    public class Results
    {
        private readonly List<IDiscoveredIssue> issues = new List<IDiscoveredIssue>();

        public List<IDiscoveredIssue> Issues
        {
            get { return issues; }
        }
    }
}
