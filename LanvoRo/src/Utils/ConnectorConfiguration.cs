/*
 * Defines the ObveBex root element of Config.xml with its companies and settings; both start
 * non-null, so a new configuration serializes with defaults.
 */
using AdkNet4Wrapper;
using System.Collections.Generic;
using System.Xml.Serialization;
using ObveBex.Models;
namespace LanvoRo.Utils
{
    [XmlRoot("ObveBex")]
    public class ConnectorConfiguration
    {
        [XmlArray("Companies")]
        public List<Company> Companies { get; set; } = new List<Company>();
        [XmlElement("Settings")]
        public AppConfigModel Settings { get; set; } = new AppConfigModel();
    }
}
