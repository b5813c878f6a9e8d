using System.Xml.Serialization;
using Welrizo.Common.Utils;

namespace IISCrypto.Common.Models
{
    /// <summary>
    /// A setting's value in a template; a null Value leaves the OS default.
    /// </summary>
    public class TemplateItemModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public WindowsServerVersion MinimumOSVersion { get; set; }

        [XmlAttribute]
        public WindowsServerVersion MaximumOSVersion { get; set; }
    }
}
