using System.Xml.Linq;

namespace IISCrypto.Common.Upgrade
{
    public static class UpgradeTemplate
    {
        public const int CurrentVersion = 3;

        /// <summary>
        /// Gives back the template text to deserialize; a template of a later version than this
        /// one cannot be read.
        /// </summary>
        public static string CheckTemplate(string template)
        {
            if (((int?)XDocument.Parse(template).Root.Element("Version") ?? 0) > CurrentVersion)
            {
                throw new TemplateVersionException(TemplateVersionException.VersionIssue.CreatedWithNewerVersion);
            }

            return template;
        }
    }
}
