using System.Xml.Serialization;
using Welrizo.Common.Utils;

namespace IISCrypto.Common.Models
{
    /// <summary>
    /// One setting of the configuration; the OS version bounds left Unknown limit nothing.
    /// </summary>
    public class ConfigurationItemModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public WindowsServerVersion MinimumOSVersion { get; set; }

        [XmlAttribute]
        public WindowsServerVersion MaximumOSVersion { get; set; }
    }
}
