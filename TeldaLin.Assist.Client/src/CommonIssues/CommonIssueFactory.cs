/*
 * Builds a new issue on each call: one switch chooses the severity and Swedish texts, then an
 * optional detail line is appended. Every type has its own case except
 * FailedToConfigureRunningSQLBrowser, which, like any value outside the enum, takes the default
 * branch and its could-not-start text for SQL Server Browser.
 */
using TeldaLin.Assist.Core;

namespace TeldaLin.Assist.Client.Utilities.CommonIssues
{
    /// <summary>
    /// Builds the issue for a common issue type. The id is 1000 plus the type; the detail tells
    /// the places that report the same type apart and is shown among the issue's details.
    /// </summary>
    public static class CommonIssueFactory
    {
        public static BaseIssue CreateIssue(CommonIssueType type)
        {
            return CreateIssue(type, 0);
        }

        public static BaseIssue CreateIssue(CommonIssueType type, int detail)
        {
            BaseIssue issue;
            // Ids follow enum order: ModifiedConfigurationLoginMode is 1000 and
            // FailedToConfigureRunningSQLBrowser is 1004, so reordering CommonIssueType renumbers
            // the issues. With fewer than 2000 types they stay below the 3000 range of
            // AdminIssueFactory.
            int id = 1000 + (int)type;
            switch (type)
            {
                case CommonIssueType.ModifiedConfigurationLoginMode:
                    // Repaired: the instance has already been switched to mixed mode, so the user
                    // is asked to do nothing.
                    issue = new BaseIssue(id, IssueSeverity.Repaired, "Inloggningsläget för SQL Server har ändrats",
                        "Databasinstansen tillät bara Windows-inloggning. Den har ändrats till blandat läge (SQL Server- och Windows-inloggning).",
                        "Ingen åtgärd behövs.");
                    break;
                case CommonIssueType.FailedToConfigureService:
                    issue = new BaseIssue(id, IssueSeverity.Error, "Databastjänsten kunde inte konfigureras",
                        "Det gick inte att konfigurera eller starta om tjänsten för SQL Server-instansen.",
                        "Starta om datorn och kör reparationen igen. Kontakta supporten om felet kvarstår.");
                    break;
                case CommonIssueType.UnexplainedFailureReattachingDatabases:
                    issue = new BaseIssue(id, IssueSeverity.Warning, "Databaser kunde inte kopplas in",
                        "Ett okänt fel uppstod när databasfiler i instansens datamapp skulle kopplas in igen.",
                        "Kontrollera att databasfilerna finns och kör reparationen igen.");
                    break;
                case CommonIssueType.ConfigSQLBrowserManualStart:
                    issue = new BaseIssue(id, IssueSeverity.Repaired, "SQL Server Browser har startats",
                        "Tjänsten SQL Server Browser var inte igång. Den har ställts in att starta automatiskt och har startats.",
                        "Ingen åtgärd behövs.");
                    break;
                default:
                    issue = new BaseIssue(id, IssueSeverity.Warning, "SQL Server Browser kunde inte startas",
                        "Tjänsten SQL Server Browser kunde inte startas. Klienter i nätverket kan ha svårt att hitta databasinstansen.",
                        "Starta tjänsten SQL Server Browser under Tjänster i Windows.");
                    break;
            }
            // A detail of 0 adds nothing; for example FailedToConfigureService with detail 3 adds
            // "Felkod: 1001-3".
            if (detail != 0)
            {
                issue.DetailsList.Add(string.Format("Felkod: {0}-{1}", id, detail));
            }
            return issue;
        }
    }
}
