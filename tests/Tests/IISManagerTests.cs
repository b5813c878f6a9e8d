/*
 * Checks the two reads of IISManager, each in both its empty and its populated case. The version
 * comes from the InetStp registry key. The websites come from applicationHost.config in the
 * inetsrv config folder under the path that windir names.
 */
using IISCrypto.Common;
using IISCrypto.Common.Models;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace IISCrypto.Tests
{
    public class IISManagerTests : RegistryTest
    {
        [Fact]
        public void VersionIsReadFromInetStpOrIsZero()
        {
            // With no InetStp values the version is 0.0 rather than an error.
            Assert.Equal(new Version(0, 0), new IISManager().GetVersion());

            SetValue(@"SOFTWARE\Microsoft\InetStp", "MajorVersion", 10);
            SetValue(@"SOFTWARE\Microsoft\InetStp", "MinorVersion", 0);

            Assert.Equal(new Version(10, 0), new IISManager().GetVersion());
        }

        [Fact]
        public void WebsitesAreReadFromApplicationHostConfigOrAreNone()
        {
            // windir is process-wide, so the original is saved here and put back in finally, even
            // when an assertion fails.
            string windir = Environment.GetEnvironmentVariable("windir");
            string config = Path.Combine(Folder, "system32", "inetsrv", "config");

            try
            {
                // Points windir at the test folder, so the config file looked for is
                // Folder/system32/inetsrv/config/applicationHost.config.
                Environment.SetEnvironmentVariable("windir", Folder);

                // The config file does not exist yet, so GetWebsites must give an empty list
                // rather than throw.
                Assert.Empty(new IISManager().GetWebsites());

                Directory.CreateDirectory(config);
                File.WriteAllText(Path.Combine(config, "applicationHost.config"), @"<configuration><system.applicationHost><sites>
<site name=""Default Web Site""><bindings><binding protocol=""http"" bindingInformation=""*:80:"" /><binding protocol=""https"" bindingInformation=""*:443:www.example.com"" /></bindings></site>
<site name=""Intranet"" serverAutoStart=""false""><bindings><binding protocol=""http"" bindingInformation=""127.0.0.1:8080:intranet"" /></bindings></site>
</sites></system.applicationHost></configuration>");

                IList<IISWebsiteModel> websites = new IISManager().GetWebsites();

                Assert.Equal(2, websites.Count);
                Assert.Equal("Default Web Site", websites[0].Name);
                Assert.Equal(ObjectState.Started, websites[0].State);
                Assert.Equal(new[] { "http ", "https www.example.com" }, websites[0].Bindings.ConvertAll(b => b.Protocol + " " + b.Host));
                // serverAutoStart="false" reads as Stopped, while the first site, which lacks the
                // attribute, counts as Started.
                Assert.Equal(ObjectState.Stopped, websites[1].State);
                Assert.Equal("intranet", websites[1].Bindings[0].Host);
            }
            finally
            {
                Environment.SetEnvironmentVariable("windir", windir);
            }
        }
    }
}
