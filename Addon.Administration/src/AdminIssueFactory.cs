/*
 * Turns an issue type into a fully worded issue. CreateIssue derives the id from the type's place
 * in the enum, Create picks the severity and the three Swedish texts for that type, and
 * CreateIssue then adds a detail line when a nonzero detail is given. Each call returns a new
 * issue that the caller may change. UnexplainedError has no case of its own and gets the generic
 * unexpected-error text with Error severity.
 */
using TeldaLin.Assist.Core;

namespace Addon.Administration
{
    /// <summary>
    /// Builds the issues of the plug-in's tasks. The id is 3000 plus the type; the detail tells
    /// the places that report the same type apart and is shown among the issue's details.
    /// </summary>
    public static class AdminIssueFactory
    {
        /// <summary>
        /// The ids depend on member order: UnexplainedError is 3000 and CreateSupportFileError is
        /// 3011, so inserting or reordering members changes the id of every later type.
        /// </summary>
        public enum AdminIssueType
        {
            UnexplainedError,
            FailedShareError,
            ModifyWriteRegistryError,
            RestoreOvnbolDatabasesFail,
            DatabaseFilesMoved,
            ConnectedAccountSSOChanged,
            RestoreFailedAccesPermissionError,
            RestoreFailedDirNotExistError,
            RestoreFailedShareError,
            DatabaseBackupError,
            DataCollectionDisapproved,
            CreateSupportFileError
        }

        /// <summary>
        /// Same as passing detail 0, which adds no detail line.
        /// </summary>
        public static BaseIssue CreateIssue(AdminIssueType type)
        {
            return CreateIssue(type, 0);
        }

        public static BaseIssue CreateIssue(AdminIssueType type, int detail)
        {
            // Example: DatabaseBackupError is member 9, so its id is 3009.
            BaseIssue issue = Create(3000 + (int)type, type);
            // Zero means no detail, so a caller cannot report a detail of 0; a negative detail is
            // written as given, for example 3009 with -2 gives "Felkod: 3009--2".
            if (detail != 0)
            {
                // The line uses the id already set on the issue: DatabaseBackupError with detail 4
                // adds "Felkod: 3009-4".
                issue.DetailsList.Add(string.Format("Felkod: {0}-{1}", issue.Id, detail));
            }
            return issue;
        }

        /// <summary>
        /// The id is passed in rather than derived here, so this method only chooses the severity
        /// and wording.
        /// </summary>
        private static BaseIssue Create(int id, AdminIssueType type)
        {
            switch (type)
            {
                case AdminIssueType.FailedShareError:
                    return new BaseIssue(id, IssueSeverity.Error, "Delning eller behörighet kunde inte skapas",
                        "Mappen för klientinstallationen kunde inte delas ut, eller så kunde gruppen BraneliaUsers inte få behörighet till programmets mappar.",
                        "Kontrollera att gruppen BraneliaUsers finns och kör reparationen igen som administratör.");
                case AdminIssueType.ModifyWriteRegistryError:
                    return new BaseIssue(id, IssueSeverity.Error, "Installationen kunde inte ändras",
                        "Sökvägen till de gemensamma filerna kunde inte sparas i registret, eller så finns inte den angivna mappen.",
                        "Kontrollera att mappen finns och kör ändringen igen som administratör.");
                case AdminIssueType.RestoreOvnbolDatabasesFail:
                    return new BaseIssue(id, IssueSeverity.Warning, "Övningsbolagen kunde inte läsas in",
                        "Säkerhetskopiorna av övningsbolagen kunde inte återställas i databasinstansen.",
                        "Programmet fungerar ändå. Kör reparationen för att försöka igen.");
                case AdminIssueType.DatabaseFilesMoved:
                    return new BaseIssue(id, IssueSeverity.Information, "Databasfilerna har flyttats",
                        "Databasfilerna från den tidigare installationen har flyttats till databasinstansens datamapp.",
                        "Ingen åtgärd behövs. De gamla filerna finns kvar i en mapp med tillägget _Backup.");
                case AdminIssueType.ConnectedAccountSSOChanged:
                    // This type reports a change already made, so its solution text asks for no
                    // action.
                    return new BaseIssue(id, IssueSeverity.Repaired, "Inloggning med Microsoft-konto har tillåtits",
                        "Windows-inställningen ConnectedAccountSSO har ändrats så att programmet kan ansluta till servern även när du är inloggad med ett Microsoft-konto.",
                        "Ingen åtgärd behövs.");
                case AdminIssueType.RestoreFailedAccesPermissionError:
                    return new BaseIssue(id, IssueSeverity.Error, "Behörigheterna kunde inte återställas",
                        "Behörigheterna för gruppen BraneliaUsers på datamappen kunde inte återställas.",
                        "Kontrollera att gruppen BraneliaUsers finns och försök igen som administratör.");
                case AdminIssueType.RestoreFailedDirNotExistError:
                    return new BaseIssue(id, IssueSeverity.Error, "Datamappen finns inte",
                        "Mappen med programmets gemensamma data finns inte, så dess inställningar kunde inte återställas.",
                        "Reparera installationen och försök igen.");
                case AdminIssueType.RestoreFailedShareError:
                    return new BaseIssue(id, IssueSeverity.Error, "Delningen kunde inte återskapas",
                        "Delningen av datamappen togs bort men kunde inte skapas på nytt.",
                        "Dela ut datamappen för gruppen BraneliaUsers manuellt eller försök igen.");
                case AdminIssueType.DatabaseBackupError:
                    return new BaseIssue(id, IssueSeverity.Error, "Säkerhetskopieringen av databaserna misslyckades",
                        "Databaserna kunde inte säkerhetskopieras före uppgraderingen.",
                        "Ta en säkerhetskopia av dina företag i programmet innan du fortsätter.");
                // Information rather than Error: the user declined the collection, so a missing
                // support file is the expected outcome.
                case AdminIssueType.DataCollectionDisapproved:
                    return new BaseIssue(id, IssueSeverity.Information, "Supportfilen skapades inte",
                        "Insamlingen av uppgifter godkändes inte, så ingen supportfil har skapats.",
                        "Starta supportfunktionen igen och godkänn insamlingen om du vill skapa en supportfil.");
                case AdminIssueType.CreateSupportFileError:
                    return new BaseIssue(id, IssueSeverity.Error, "Supportfilen kunde inte skapas",
                        "Ett fel uppstod när supportfilen skapades.",
                        "Försök igen. Kontakta Galbemex support om felet kvarstår.");
                // Reached by UnexplainedError and by any value outside the enum; the id still
                // follows that value, so (AdminIssueType)20 gives id 3020 with this generic text.
                default:
                    return new BaseIssue(id, IssueSeverity.Error, "Ett oväntat fel uppstod",
                        "Ett oväntat fel uppstod under konfigurationen. Detaljer finns i loggen.",
                        "Kör reparationen igen. Kontakta Galbemex support och bifoga loggen om felet kvarstår.");
            }
        }
    }
}
