/*
 * The five severities an issue carries; Repaired is 0, InternalQA 4.
 */
namespace TeldaLin.Assist.Core
{
    public enum IssueSeverity
    {
        Repaired,
        Information,
        Warning,
        Error,
        InternalQA
    }
}
