/*
 * A plain mutable issue record: the constructor sets the five given values and starts an empty
 * details list, which callers extend but cannot replace.
 */
using System.Collections.Generic;

namespace TeldaLin.Assist.Core
{
    public class BaseIssue : IDiscoveredIssue
    {
        public BaseIssue(int id, IssueSeverity severity, string title, string description, string solution)
        {
            Id = id;
            Severity = severity;
            Title = title;
            Description = description;
            Solution = solution;
            DetailsList = new List<string>();
        }

        public int Id { get; set; }
        public IssueSeverity Severity { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Solution { get; set; }
        public List<string> DetailsList { get; private set; }

        /// <summary>
        /// The id as plain decimal text, for example 3009 gives "3009", without any detail suffix.
        /// </summary>
        public string GetIdText()
        {
            return Id.ToString();
        }
    }
}
