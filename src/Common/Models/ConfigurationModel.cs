namespace IISCrypto.Common.Models
{
    /// <summary>
    /// The item catalogue and the built-in templates, read from the Configuration resource.
    /// </summary>
    public class ConfigurationModel
    {
        public TemplateFileItemModel[] Templates { get; set; }

        public SchannelRegistryModel SchannelRegistry { get; set; }

        public ConfigurationItemModel[] AdvancedConfiguration { get; set; }

        public RegistryItemModel[] AdvancedRegistry { get; set; }

        public RegistryItemModel[] CipherSuitesRegistry { get; set; }

        public RegistryItemModel[] OsCipherSuitesRegistry { get; set; }
    }
}
