/*
 * Checks Manager and EnvironmentUtils against Windows version values written to the registry per
 * test. It covers which protocols the current template lists for the detected release,
 * OSVersionValid at and past each bound, a saved template's header and its reapplication through
 * the tool, and how user templates are de-duplicated.
 */
using IISCrypto.Common;
using IISCrypto.Common.Models;
using System.IO;
using System.Linq;
using Welrizo.Common.Serialization;
using Welrizo.Common.Utils;
using Xunit;

namespace IISCrypto.Tests
{
    public class ManagerTests : RegistryTest
    {
        [Fact]
        public void Tls13IsListedOnlyAfterWindowsServer2012()
        {
            // "6.2" is given only as CurrentVersion, with no major or minor DWORDs, and names
            // Windows8Server2012, where TLS 1.3 must not be listed.
            SetValue(WindowsVersion, "CurrentVersion", "6.2");

            TemplateModel template = new Manager().CurrentTemplate;

            Assert.DoesNotContain(template.Schannel.ClientProtocolsEnabled, ti => ti.Name == "TLS 1.3");
            Assert.DoesNotContain(template.Schannel.ServerProtocolsEnabled, ti => ti.Name == "TLS 1.3");

            // CurrentVersion still says "6.2". The expected TLS 1.3 therefore shows that the
            // major/minor DWORDs win, and that build 20348 counts as Windows11Server2022.
            SetValue(WindowsVersion, "CurrentMajorVersionNumber", 10);
            SetValue(WindowsVersion, "CurrentMinorVersionNumber", 0);
            SetValue(WindowsVersion, "CurrentBuildNumber", "20348");

            template = new Manager().CurrentTemplate;

            Assert.Contains(template.Schannel.ClientProtocolsEnabled, ti => ti.Name == "TLS 1.3");
            Assert.Contains(template.Schannel.ServerProtocolsEnabled, ti => ti.Name == "TLS 1.3");
        }

        [Fact]
        public void OSVersionValidAtAndBeyondEachBound()
        {
            // 6.3 is Windows81Server2012R2. Each check below puts one bound exactly at or one step
            // past it, with Unknown leaving the other side open.
            SetValue(WindowsVersion, "CurrentVersion", "6.3");

            Assert.True(EnvironmentUtils.OSVersionValid(WindowsServerVersion.Windows81Server2012R2, WindowsServerVersion.Unknown));
            Assert.False(EnvironmentUtils.OSVersionValid(WindowsServerVersion.Windows10Server2016, WindowsServerVersion.Unknown));
            Assert.True(EnvironmentUtils.OSVersionValid(WindowsServerVersion.Unknown, WindowsServerVersion.Windows81Server2012R2));
            Assert.False(EnvironmentUtils.OSVersionValid(WindowsServerVersion.Unknown, WindowsServerVersion.Windows8Server2012));
        }

        [Fact]
        public void SavedTemplateIsAnUnnamedVersion3UserTemplateThatAppliesAgain()
        {
            string tls12 = Schannel + @"\Protocols\TLS 1.2\Server";
            string fileName = Path.Combine(Folder, "Saved.ictpl");

            // The value is 1 when saved and 0 afterwards, so only the saved file can bring back
            // the 1 seen at the end.
            SetValue(tls12, "Enabled", 1);
            new Manager().SaveTemplateToFile(fileName);
            SetValue(tls12, "Enabled", 0);

            TemplateModel saved = Serializer.XmlStringToObject<TemplateModel>(File.ReadAllText(fileName));

            Assert.Equal(3, saved.Version);
            Assert.False(saved.Header.BuiltIn);
            // The header name is the file name without its extension.
            Assert.Equal("Saved", saved.Header.Name);
            // Applying the file by its full path reads the saved template back, and TLS 1.2
            // Enabled returns to 1.
            Assert.Contains("Template 'Saved' applied successfully.", Run("--template=" + fileName));
            Assert.Equal(1, GetValue(tls12, "Enabled"));
        }

        [Fact]
        public void UserTemplateIsAddedOncePerPathWhateverItsCase()
        {
            Manager manager = new Manager();
            int count = manager.UserTemplates.Count;

            TemplateFileItemModel added = manager.AddUserTemplateFromFileName(Path.Combine(Folder, "Mine.ictpl"));

            // A path that differs only in case returns the same item object and adds nothing, so
            // the count grows by exactly one.
            Assert.Same(added, manager.AddUserTemplateFromFileName(Path.Combine(Folder, "MINE.ICTPL")));
            Assert.Equal(count + 1, manager.UserTemplates.Count);
            // The new entry goes to the end of UserTemplates and is not marked built in.
            Assert.False(manager.UserTemplates.Last().BuiltIn);
        }
    }
}
