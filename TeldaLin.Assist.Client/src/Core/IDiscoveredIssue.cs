using System.Collections.Generic;

namespace TeldaLin.Assist.Core
{
    /// <summary>
    /// An issue that a task found, as the summary, the results page and the reports show it.
    /// </summary>
    public interface IDiscoveredIssue
    {
        int Id { get; }
        IssueSeverity Severity { get; }
        string Title { get; }
        string Description { get; }
        string Solution { get; }
        List<string> DetailsList { get; }

        string GetIdText();
    }
}
