namespace TeldaLin.Assist.Client.Utilities.CommonIssues
{
    /// <summary>
    /// Issues that the shared utilities and several plug-ins report.
    /// </summary>
    public enum CommonIssueType
    {
        ModifiedConfigurationLoginMode,
        FailedToConfigureService,
        UnexplainedFailureReattachingDatabases,
        ConfigSQLBrowserManualStart,
        FailedToConfigureRunningSQLBrowser
    }
}
