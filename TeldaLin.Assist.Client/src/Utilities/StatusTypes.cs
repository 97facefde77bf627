namespace TeldaLin.Assist.Client.Utilities
{
    /// <summary>
    /// The state of one progress row. The tasks use several names for one state; the lower-case
    /// and older names are aliases of the six states.
    /// </summary>
    public enum StatusTypes
    {
        NotStarted,
        InProgress,
        Completed,
        Skipped,
        Warn,
        Failed,

        notStarted = NotStarted,
        Enabled = NotStarted,
        inProgress = InProgress,
        Running = InProgress,
        Complete = Completed,
        Success = Completed,
        ok = Completed,
        error = Failed,
        Error = Failed
    }
}
