/*
 * Holds one company's API address and token, file paths and login credentials, serialized to XML
 * under the type name "Company". Tags and scope expose only the token's first 16 characters as an
 * identifier.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObveBex.Models
{
    [XmlType("Company")]
    public class Company
    {
        public string CompanyName { get; set; }
        public string ApiUrl { get; set; }
        public string ApiToken { get; set; }

        public string CommonFilePath { get; set; }
        public string CompanyFilePath { get; set; }
        public string DocumentFilePath { get; set; }
        public string ReportDocumentFilePath { get; set; }

        public string GalbemexUsername { get; set; }
        public string GalbemexPassword { get; set; }

        public IEnumerable<KeyValuePair<string, string>> GetTags()
        {
            // ApiToken must be non-null and at least 16 characters long, or Substring throws.
            return new Dictionary<string, string>
            {
                { "Id", ApiToken.Substring(0, 16) },
            };
        }

        public object GetScope()
        {
            // An anonymous object whose property names come from the members listed.
            return new
            {
                CompanyName,
                CompanyFilePath,
                ApiUrl,
                TokenId = ApiToken.Substring(0, 16)
            };
        }

        public override string ToString()
        {
            return CompanyName;
        }
    }
}
