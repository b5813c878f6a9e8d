/*
 * Defines the shape of a saved template: a version number, a header that names and describes it,
 * Schannel values grouped like SchannelRegistryModel, and lists of advanced and cipher-suite
 * items. Items are matched to catalogue entries by Name, and each carries its own OS bounds. Only
 * OsCipherSuites has no initializer.
 */
using System;
using System.Collections.Generic;

namespace IISCrypto.Common.Models
{
    public class TemplateHeaderModel
    {
        public string Name { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public bool BuiltIn { get; set; }

        /// <summary>
        /// Holds DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }

    /// <summary>
    /// Holds a template's values in the same seven groups as SchannelRegistryModel, keyed by item
    /// Name rather than by registry location.
    /// </summary>
    public class TemplateSchannelModel
    {
        public List<TemplateItemModel> ClientProtocolsEnabled { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> ClientProtocolsDisabledByDefault { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> ServerProtocolsEnabled { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> ServerProtocolsDisabledByDefault { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> Ciphers { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> Hashes { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> KeyExchanges { get; set; } = new List<TemplateItemModel>();
    }

    /// <summary>
    /// A template as saved to and loaded from .ictpl files; a new one has its lists empty and ready.
    /// </summary>
    public class TemplateModel
    {
        /// <summary>
        /// Stays 0 on a new object. When the template is loaded, UpgradeTemplate.CheckTemplate
        /// rejects any Version above 3, and an absent element counts as 0.
        /// </summary>
        public int Version { get; set; }

        public TemplateHeaderModel Header { get; set; } = new TemplateHeaderModel();

        public TemplateSchannelModel Schannel { get; set; } = new TemplateSchannelModel();

        public List<TemplateItemModel> Advanced { get; set; } = new List<TemplateItemModel>();

        public List<TemplateItemModel> CipherSuites { get; set; } = new List<TemplateItemModel>();

        /// <summary>
        /// Null until assigned, unlike every other collection here, so readers must allow for a
        /// missing array.
        /// </summary>
        public string[] OsCipherSuites { get; set; }
    }
}
