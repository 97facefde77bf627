/*
 * Repairs product databases by mapping the task's variant to a common database and a demo-database
 * prefix. It then has DatabaseHelper repair either all databases or only the demo ones, depending
 * on whether the globally selected task type is RepairDatabase. Perform wraps this in status
 * updates and turns an escaping exception into an issue.
 */
using System;
using TeldaLin.Assist.Client.Utilities;
using TeldaLin.Assist.Core;
using TeldaLin.Assist.Client.Utilities.CommonIssues;

namespace Addon.Administration
{
    class RepairDatabaseTask : AdministrationBaseTask
    {
        
        public override TaskType TaskType
        {
            get { return TaskType.RepairDatabase; }
        }

        /// <summary>
        /// Only the second path from GetRegistryPaths is used, and the other three ref slots all
        /// write into ignore. The DLL name is appended directly, so commonAppPath needs a trailing
        /// separator.
        /// </summary>
        public static void PerformInstall(AdministrationBaseTask task)
        {
            var ovnbolPrefix = string.Empty;
            var dbCommon = string.Empty;
            var commonAppPath = "";
            var ignore = "";
            task.GetRegistryPaths(ref ignore, ref commonAppPath, ref ignore, ref ignore);
            string pathToSafSqlProceduresDll = commonAppPath + "SafSQLProcedures.dll";

            // An unlisted variant leaves ovnbolPrefix empty, and the demo-only repair would then match
            // every database.
            switch (task.Variant)
            {
                case AdmVariant.Administration:
                    dbCommon = "SPCSADM_COMMON";
                    ovnbolPrefix = "BRANELIA_Adm_Ovnbol";
                    break;

                case AdmVariant.Fakturering:
                    dbCommon = "SPCSFKT_COMMON";
                    ovnbolPrefix = "BRANELIA_Fkt_Övningsbolaget";
                    break;

                case AdmVariant.Forening:
                    dbCommon = "SPCSFOR_COMMON";
                    ovnbolPrefix = "BRANELIA_For_Idrfor";
                    break;
            }

            // The choice follows the globally selected task, not this task's own TaskType, so a
            // call from another task repairs only the demo databases.
            if (GlobalState.Instance.SelectedTaskType == TaskType.RepairDatabase)
            {
                Logger.LogInfo("RepairDatabase: Repairing all databases.");
                DatabaseHelper.RepairDatabases(pathToSafSqlProceduresDll, dbCommon);
            }
            else
            {
                Logger.LogInfo("RepairOvnbolDatabases: Repairing Ovnbol databases only.");
                DatabaseHelper.RepairOvnbolDatabases(ovnbolPrefix, pathToSafSqlProceduresDll);
            }
        }

        /// <summary>
        /// Sets Enabled then Running before the work, and Complete only after PerformInstall
        /// returns. An exception skips Complete and records an issue instead. The DatabaseHelper
        /// repair methods catch their own errors, so this catch mainly sees failures from the
        /// registry lookup.
        /// </summary>
        public override void Perform(Logger logger, GlobalState globalState)
        {
            try
            {
                SetStatus("Reparerar databaser", StatusTypes.Enabled);
                SetStatus("Reparerar databaser", StatusTypes.Running);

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
