using System.Xml.Serialization;

namespace IISCrypto.Common.Models
{
    /// <summary>
    /// A template to choose: a file, or a built-in one kept as a resource under ResourceName.
    /// </summary>
    public class TemplateFileItemModel
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public bool BuiltIn { get; set; }

        [XmlAttribute]
        public string CliName { get; set; }

        [XmlAttribute]
        public string ResourceName { get; set; }
    }
}
