/*
 * Adds to the name and OS bounds of ConfigurationItemModel the place of the setting in the
 * registry: the root hive, the key path, the value name and the value kind.
 */
using System.Xml.Serialization;

namespace IISCrypto.Common.Models
{
    /// <summary>
    /// A setting kept in one registry value.
    /// </summary>
    public class RegistryItemModel : ConfigurationItemModel
    {
        [XmlAttribute]
        public RegistryKeyTypeModel KeyType { get; set; }

        [XmlAttribute]
        public string KeyName { get; set; }

        [XmlAttribute]
        public string ValueName { get; set; }

        [XmlAttribute]
        public RegistryValueKindModel ValueKind { get; set; }
    }
}
