/*
 * Maps the configured product to one of three generated resource managers and reads each text
 * through it on every access, so nothing is cached and a changed setting shows on the next read.
 * The four section constants are the same for every product, while SectionDatabase is looked up
 * per product like the other texts.
 */
using System.Resources;

namespace Addon.Administration
{
    /// <summary>
    /// Texts of the current product: from GuiAdm, GuiFaw or GuiFor by AdmSettings.ProductName
    /// (GuiAdm for an unknown product), and the progress sections that the tasks report.
    /// </summary>
    public static class AdminGuiFactory
    {
        public const string SectionSettings = "Återställer inställningar";
        public const string SectionSupportBaseData = "Samlar in systeminformation";
        public const string SectionSupportLogfiles = "Samlar in loggfiler";
        public const string SectionSupportSettings = "Samlar in inställningar";

        private static ResourceManager Resources
        {
            get
            {
                // The match is exact and case-sensitive, so any other spelling of the product name
                // falls to the default.
                switch (AdmSettings.Default.ProductName)
                {
                    case "Galbemex Fakturering":
                        return GuiFaw.ResourceManager;
                    case "Galbemex Förening":
                        return GuiFor.ResourceManager;
                    default:
                        return GuiAdm.ResourceManager;
                }
            }
        }

        public static string AppDataShareName
        {
            get { return Resources.GetString("AppDataShareName"); }
        }

        public static string AppDataShareDescription
        {
            get { return Resources.GetString("AppDataShareDescription"); }
        }

        public static string DataCollectionApprovalMessage
        {
            get { return Resources.GetString("DataCollectionApprovalMessage"); }
        }

        public static string SectionDatabase
        {
            get { return Resources.GetString("SectionDatabase"); }
        }
    }
}
