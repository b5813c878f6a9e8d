// Stand-in for the web server's management API: reads the sites from applicationHost.config.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Started,
        Stopped,
    }

    public class Binding
    {
        public string Protocol { get; set; }

        public string Host { get; set; }
    }

    public class Site
    {
        public string Name { get; set; }

        public ObjectState State { get; set; }

        public List<Binding> Bindings { get; } = new List<Binding>();
    }

    public class ServerManager
    {
        public List<Site> Sites { get; } = new List<Site>();

        /// <summary>
        /// Throws where %windir%\system32\inetsrv\config\applicationHost.config is absent, as where
        /// the web server is not installed.
        /// </summary>
        public ServerManager()
        {
            string fileName = Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "system32", "inetsrv", "config", "applicationHost.config");

            foreach (XElement siteElement in XDocument.Load(fileName).Descendants("sites").Elements("site"))
            {
                Site site = new Site
                {
                    Name = (string)siteElement.Attribute("name"),
                    State = (string)siteElement.Attribute("serverAutoStart") == "false" ? ObjectState.Stopped : ObjectState.Started,
                };

                // bindingInformation is "address:port:host"; the host is what follows the last colon.
                site.Bindings.AddRange(siteElement.Elements("bindings").Elements("binding").Select(b => new Binding
                {
                    Protocol = (string)b.Attribute("protocol"),
                    Host = ((string)b.Attribute("bindingInformation") ?? "").Split(':').Last(),
                }));

                Sites.Add(site);
            }
        }
    }
}
