/*
 * Plain holders for one site's name, run state and bindings. Bindings has no setter and starts as
 * an empty list, so it is filled in place.
 */
using Microsoft.Web.Administration;
using System.Collections.Generic;

namespace IISCrypto.Common.Models
{
    public class IISWebsiteModel
    {
        public string Name { get; set; }

        public ObjectState State { get; set; }

        public List<IISBindingModel> Bindings { get; } = new List<IISBindingModel>();
    }

    public class IISBindingModel
    {
        public string Host { get; set; }

        public string Protocol { get; set; }
    }
}
