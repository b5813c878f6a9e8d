/*
 * Groups the Schannel catalogue entries by area. Client and server protocols each have Enabled and
 * DisabledByDefault groups, and ciphers, hashes and key exchanges follow. The Enabled groups are
 * lists; the rest are arrays.
 */
using System.Collections.Generic;

namespace IISCrypto.Common.Models
{
    public class SchannelRegistryModel
    {
        public List<RegistryItemModel> ClientProtocolsEnabled { get; set; }

        public RegistryItemModel[] ClientProtocolsDisabledByDefault { get; set; }

        public List<RegistryItemModel> ServerProtocolsEnabled { get; set; }

        public RegistryItemModel[] ServerProtocolsDisabledByDefault { get; set; }

        public RegistryItemModel[] Ciphers { get; set; }

        public RegistryItemModel[] Hashes { get; set; }

        public RegistryItemModel[] KeyExchanges { get; set; }
    }
}
