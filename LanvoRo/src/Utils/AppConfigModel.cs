/*
 * Holds the application settings stored under the Settings element of the configuration XML, with
 * defaults for sync timing and page size.
 */
using System.Xml.Serialization;
namespace LanvoRo.Utils
{
    public class AppConfigModel
    {
        public bool IsSettingsSet { get; set; }
        public string WindowsUsername { get; set; }
        public string WindowsPassword { get; set; }
        /// <summary>
        /// Serialized under the element name SyncTime rather than the property name.
        /// </summary>
        [XmlElement("SyncTime")]
        public int SyncWaitSeconds { get; set; } = 900;
        public int MaxAnswerPageSize { get; set; } = 10;
    }
}
