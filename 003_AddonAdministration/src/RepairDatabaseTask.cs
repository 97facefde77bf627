using System;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities.CommonIssues;

namespace Addon.Administration
{
    class RepairDatabaseTask : AdministrationBaseTask
    {
        
        public override TeldaLin.Assist.Client.Utilities.TaskType TaskType
        {
            get { return TaskType.RepairDatabase; }
        }

        /// <summary>
        /// Chooses the common database and demo-company prefix for the variant, then repairs either
        /// all databases or only the demo ones.
        /// </summary>
        public static void PerformInstall(AdministrationBaseTask task)
        {
            var config = string.Empty;
            var dbCommune = string.Empty;
            var ordinary = "";
            var empty = "";
            // Only the second path is used. The other three outputs share one variable and are
            // discarded. The path is concatenated directly, so it must end with a separator.
            task.GetRegistryPaths(ref empty, ref ordinary, ref empty, ref empty);
            string pathToSafPerlDll = ordinary + "SafSQLProcedures.dll";

            // An unlisted variant leaves config empty, and the demo-only repair would then match
            // every database.
            switch (task.Variant)
            {
                case AdmVariant.Administration:
                    dbCommune = "SPCSADM_COMMON";
                    config = "BRANELIA_Adm_Ovnbol";
                    break;

                case AdmVariant.Fakturering:
                    dbCommune = "SPCSFKT_COMMON";
                    config = "BRANELIA_Fkt_Övningsbolaget";
                    break;

                case AdmVariant.Forening:
                    dbCommune = "SPCSFOR_COMMON";
                    config = "BRANELIA_For_Idrfor";
                    break;
            }

            // RepairDatabase repairs every database through the common database. Any other task
            // type repairs only databases whose names contain the demo prefix.
            if (GlobalState.Instance.SelectedTaskType == TaskType.RepairDatabase)
            {
                Logger.LogInfo("RepairDatabase: Repairing all databases.");
                DatabaseHelper.RepairDatabases(pathToSafPerlDll, dbCommune);
            }
            else
            {
                Logger.LogInfo("RepairOvnbolDatabases: Repairing Ovnbol databases only.");
                DatabaseHelper.RepairOvnbolDatabases(config, pathToSafPerlDll);
            }
        }

        public override void Perform(Logger logger, GlobalState globalState)
        {
            try
            {
                SetStatus("Reparerar databaser", StatusTypes.Enabled);
                SetStatus("Reparerar databaser", StatusTypes.Running);

                // The DatabaseHelper methods log and swallow their own exceptions, so Complete is
                // set even when a repair failed.
                PerformInstall(this);

                SetStatus("Reparerar databaser", StatusTypes.Complete);
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception during install: {0}", ex.ToString());
                GlobalState.Instance.Results.Issues.Add(AdminIssueFactory.CreateIssue(AdminIssueFactory.AdminIssueType.UnexplainedError,
                    105));
            }
        }
    }
}
