/*
 * Keeps an in-memory TemplateModel in step with the Windows registry. The constructor parses the
 * embedded Configuration XML, which lists each registry value the tool manages. It then drops the
 * TLS 1.3 protocol entries on older systems, lists the *.ictpl files beside the assembly, and
 * fills currentTemplate from the registry. Loading a template rebuilds that snapshot from the
 * registry and overlays the template's values on it. SaveCurrentTemplateToOS then writes the
 * result back, deleting any value whose template value is null. The same catalogue drives a .reg
 * text export of the managed values.
 */
using Welrizo.Common;
using Welrizo.Common.Serialization;
using Welrizo.Common.Utils;
using IISCrypto.Common.Models;
using IISCrypto.Common.Properties;
using IISCrypto.Common.Upgrade;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace IISCrypto.Common
{
    public class Manager
    {
        public const string TemplateFileSearchPattern = "*.ictpl";

        /// <summary>
        /// Parsed once from the embedded resource and trimmed for the OS in the constructor, then
        /// never reloaded, so every load, save and export uses the same item catalogue.
        /// </summary>
        private ConfigurationModel configuration;
        private List<TemplateFileItemModel> userTemplates;
        /// <summary>
        /// Replaced wholesale by LoadCurrentTemplateFromOS. A reference taken from CurrentTemplate
        /// before a template load still points at the old snapshot.
        /// </summary>
        private TemplateModel currentTemplate;

        public TemplateFileItemModel[] BuiltInTemplates
        {
            get { return configuration.Templates; }
        }

        public List<TemplateFileItemModel> UserTemplates
        {
            get { return userTemplates; }
        }

        public TemplateModel CurrentTemplate
        {
            get { return currentTemplate; }
        }

        public Manager()
        {
            userTemplates = new List<TemplateFileItemModel>();

            configuration = Serializer.XmlStringToObject<ConfigurationModel>(Properties.Resources.Configuration);

            // On systems at or below the Windows8Server2012 level, the TLS 1.3 Enabled entries are
            // removed before the first registry read. They therefore never enter the template's
            // Enabled lists and are skipped by the save and the export of those lists.
            if (EnvironmentUtils.GetWindowsServerVersion() <= WindowsServerVersion.Windows8Server2012)
            {
                RegistryItemModel remove = configuration.SchannelRegistry.ServerProtocolsEnabled.SingleOrDefault(rim => rim.Name == "TLS 1.3");

                configuration.SchannelRegistry.ServerProtocolsEnabled.Remove(remove);

                remove = configuration.SchannelRegistry.ClientProtocolsEnabled.SingleOrDefault(rim => rim.Name == "TLS 1.3");

                configuration.SchannelRegistry.ClientProtocolsEnabled.Remove(remove);
            }
            
            // The configuration must already be loaded here, because the OS read below walks its
            // lists.
            LoadUserTemplatesFromCurrentFolder();

            LoadCurrentTemplateFromOS();
        }

        private RegistryKey GetRegistryKey(RegistryKeyTypeModel keyType)
        {
            // Unrecognised key types fall back to HKEY_LOCAL_MACHINE, the same hive as
            // LocalMachine.
            switch (keyType)
            {
                case RegistryKeyTypeModel.ClassesRoot:
                    {
                        return Registry.ClassesRoot;
                    }
                case RegistryKeyTypeModel.CurrentUser:
                    {
                        return Registry.CurrentUser;
                    }
                case RegistryKeyTypeModel.LocalMachine:
                    {
                        return Registry.LocalMachine;
                    }
                default:
                    {
                        return Registry.LocalMachine;
                    }
            }
        }

        /// <summary>
        /// Returns default(T) when the key or value is missing or cannot be converted, so callers
        /// get null for strings and arrays instead of an exception. A value that is already a T is
        /// returned as is. Otherwise Convert.ChangeType is tried, so a DWORD 1 read as string gives
        /// "1".
        /// </summary>
        private T GetRegistryValue<T>(RegistryItemModel registryItem)
        {
            using (RegistryKey key = GetRegistryKey(registryItem.KeyType).OpenSubKey(registryItem.KeyName, false))
            {
                if (key == null)
                {
                    return default;
                }

                object value = key.GetValue(registryItem.ValueName);

                if (value == null)
                {
                    return default;
                }

                if (value is T)
                {
                    return (T)value;
                }

                try
                {
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                catch
                {
                    return default;
                }
            }
        }

        /// <summary>
        /// A null value deletes the named value but not the key, and a missing key or value is
        /// ignored. Any other value creates the key path if needed and is written with the item's
        /// ValueKind, cast directly to RegistryValueKind.
        /// </summary>
        private void SetRegistryValue(RegistryItemModel registryItem, object value)
        {
            if (value == null)
            {
                using (RegistryKey key = GetRegistryKey(registryItem.KeyType).OpenSubKey(registryItem.KeyName, true))
                {
                    if (key == null)
                    {
                        return;
                    }

                    key.DeleteValue(registryItem.ValueName, false);

                    return;
                }
            }

            using (RegistryKey key = GetRegistryKey(registryItem.KeyType).CreateSubKey(registryItem.KeyName))
            {
                key.SetValue(registryItem.ValueName, value, (RegistryValueKind)registryItem.ValueKind);
            }
        }
        
        /// <summary>
        /// The list is cleared first so repeated calls do not duplicate entries. Name and FileName
        /// both hold the full path from Directory.GetFiles, and only the top folder is searched.
        /// </summary>
        private void LoadUserTemplatesFromCurrentFolder()
        {
            userTemplates.Clear();

            userTemplates.AddRange(Directory.GetFiles(Path.GetDirectoryName(Reflection.CurrentAssembly.Location), TemplateFileSearchPattern).Select(f => new TemplateFileItemModel
            {
                Name = f,
                FileName = f,
                BuiltIn = false,
            }));
        }

        /// <summary>
        /// This method appends and never replaces. Each item, cast to T, becomes a template item
        /// valued by getItemValue, provided OSVersionValid accepts its OS range, and the cast
        /// throws if an item is not a T. Two calls on the same list, as happens for Advanced, leave
        /// both sets of items in it.
        /// </summary>
        private void LoadTemplateItemsFromConfiguration<T>(ConfigurationItemModel[] configurationItems, List<TemplateItemModel> templateItems, Func<T, string> getItemValue)
            where T : ConfigurationItemModel
        {
            foreach (ConfigurationItemModel configurationItem in configurationItems)
            {
                T item = (T)configurationItem;

                if (!EnvironmentUtils.OSVersionValid(item.MinimumOSVersion, item.MaximumOSVersion))
                {
                    continue;
                }

                templateItems.Add(TemplateUtils.CreateTemplateItem(item.Name, item.MinimumOSVersion, item.MaximumOSVersion, getItemValue.Invoke(item)));
            }
        }

        private void LoadTemplateItemsFromRegistry(RegistryItemModel[] registryItems, List<TemplateItemModel> templateItems)
        {
            // Values are read as strings, so a missing value yields null and a DWORD becomes its
            // decimal text.
            LoadTemplateItemsFromConfiguration<RegistryItemModel>(registryItems, templateItems, (item) => GetRegistryValue<string>(item));
        }

        /// <summary>
        /// Template items are matched to registry definitions by name. Items with no definition, or
        /// whose definition is outside this OS's range, are skipped, so extra names in a template
        /// never create registry values.
        /// </summary>
        private void SaveTemplateItemsToRegistry(List<TemplateItemModel> templateItems, RegistryItemModel[] registryItems)
        {
            foreach (TemplateItemModel templateItem in templateItems)
            {
                RegistryItemModel registryItem = TemplateUtils.FindRegistryItemByName(registryItems, templateItem.Name);

                if (registryItem == null)
                {
                    continue;
                }

                if (!EnvironmentUtils.OSVersionValid(registryItem.MinimumOSVersion, registryItem.MaximumOSVersion))
                {
                    continue;
                }

                SetRegistryValue(registryItem, templateItem.Value);
            }
        }

        /// <summary>
        /// Only items already in currentItems are updated, so a template can change settings but
        /// never add them, and items the template omits keep their OS value. Override items outside
        /// this OS's range are ignored.
        /// </summary>
        private void OverrideTemplateItems(List<TemplateItemModel> currentItems, List<TemplateItemModel> overrideItems)
        {
            foreach (TemplateItemModel overrideItem in overrideItems)
            {
                if (!EnvironmentUtils.OSVersionValid(overrideItem.MinimumOSVersion, overrideItem.MaximumOSVersion))
                {
                    continue;
                }

                TemplateItemModel currentItem = TemplateUtils.FindTemplateItemByName(currentItems, overrideItem.Name);

                if (currentItem == null)
                {
                    continue;
                }

                TemplateUtils.CopyTemplateItem(overrideItem, currentItem);
            }
        }

        /// <summary>
        /// Each source value is classified as checked or unchecked against the accepted spellings.
        /// The destination item with the same name is then set to the single destination spelling
        /// for that state. LoadTemplateFromString uses this to derive each DisabledByDefault list
        /// from the matching Enabled list.
        /// </summary>
        private void ConvertTemplateItems(List<TemplateItemModel> sourceTemplateItems, List<TemplateItemModel> destTemplateItems, string[] sourceCheckedValues, string[] sourceUncheckedValues, string destCheckedValue, string destUncheckedValue)
        {
            foreach (TemplateItemModel sourceTemplateItem in sourceTemplateItems)
            {
                TemplateCheckState checkState = TemplateUtils.StringToCheckState(sourceTemplateItem.Value, sourceCheckedValues, sourceUncheckedValues);

                TemplateUtils.SetTemplateItemValue(destTemplateItems, sourceTemplateItem.Name, TemplateUtils.CheckStateToString(checkState, destCheckedValue, destUncheckedValue));
            }
        }

        /// <summary>
        /// Always starts from a new TemplateModel and discards any edits held in the previous one.
        /// The protocol Enabled collections are lists in the configuration, which is why they are
        /// converted with ToArray.
        /// </summary>
        private void LoadCurrentTemplateFromOS()
        {
            currentTemplate = new TemplateModel();

            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.ClientProtocolsEnabled.ToArray(), currentTemplate.Schannel.ClientProtocolsEnabled);
            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.ClientProtocolsDisabledByDefault, currentTemplate.Schannel.ClientProtocolsDisabledByDefault);
            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.ServerProtocolsEnabled.ToArray(), currentTemplate.Schannel.ServerProtocolsEnabled);
            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.ServerProtocolsDisabledByDefault, currentTemplate.Schannel.ServerProtocolsDisabledByDefault);
            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.Ciphers, currentTemplate.Schannel.Ciphers);
            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.Hashes, currentTemplate.Schannel.Hashes);
            LoadTemplateItemsFromRegistry(configuration.SchannelRegistry.KeyExchanges, currentTemplate.Schannel.KeyExchanges);
            // Advanced first receives the configuration-only items, each set to the first
            // unchecked boolean spelling, and the registry-backed items are then appended after
            // them.
            LoadTemplateItemsFromConfiguration<ConfigurationItemModel>(configuration.AdvancedConfiguration, currentTemplate.Advanced, (item) => TemplateUtils.BoolUncheckedValues[0]);
            LoadTemplateItemsFromRegistry(configuration.AdvancedRegistry, currentTemplate.Advanced);
            LoadTemplateItemsFromRegistry(configuration.CipherSuitesRegistry, currentTemplate.CipherSuites);

            // Read as a string array, and null if absent. Neither SaveCurrentTemplateToOS nor
            // ExportRegistryToFile touches this list.
            currentTemplate.OsCipherSuites = GetRegistryValue<string[]>(TemplateUtils.FindRegistryItemByName(configuration.OsCipherSuitesRegistry, "OS Cipher Suites"));
        }

        /// <summary>
        /// Writes nine groups, including the DisabledByDefault lists, so values derived by
        /// ConvertTemplateItems during a template load reach the registry. Items whose value is
        /// null are deleted rather than written.
        /// </summary>
        public void SaveCurrentTemplateToOS()
        {
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.ClientProtocolsEnabled, configuration.SchannelRegistry.ClientProtocolsEnabled.ToArray());
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.ClientProtocolsDisabledByDefault, configuration.SchannelRegistry.ClientProtocolsDisabledByDefault);
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.ServerProtocolsEnabled, configuration.SchannelRegistry.ServerProtocolsEnabled.ToArray());
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.ServerProtocolsDisabledByDefault, configuration.SchannelRegistry.ServerProtocolsDisabledByDefault);
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.Ciphers, configuration.SchannelRegistry.Ciphers);
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.Hashes, configuration.SchannelRegistry.Hashes);
            SaveTemplateItemsToRegistry(currentTemplate.Schannel.KeyExchanges, configuration.SchannelRegistry.KeyExchanges);
            SaveTemplateItemsToRegistry(currentTemplate.Advanced, configuration.AdvancedRegistry);
            SaveTemplateItemsToRegistry(currentTemplate.CipherSuites, configuration.CipherSuitesRegistry);
        }

        /// <summary>
        /// File names are compared case-insensitively, so adding "A.ictpl" and then "a.ictpl"
        /// yields one entry. The existing or new entry is returned.
        /// </summary>
        public TemplateFileItemModel AddUserTemplateFromFileName(string fileName)
        {
            TemplateFileItemModel item = userTemplates.SingleOrDefault(ut => string.Equals(ut.FileName, fileName, StringComparison.OrdinalIgnoreCase));

            if (item == null)
            {
                item = new TemplateFileItemModel
                {
                    Name = fileName,
                    FileName = fileName,
                    BuiltIn = false,
                };

                userTemplates.Add(item);
            }

            return item;
        }

        /// <summary>
        /// The template is checked by UpgradeTemplate and deserialized before the OS snapshot is
        /// rebuilt, so if either step throws, currentTemplate is left unchanged.
        /// </summary>
        public void LoadTemplateFromString(string template)
        {
            TemplateModel upgradedTemplate = Serializer.XmlStringToObject<TemplateModel>(UpgradeTemplate.CheckTemplate(template));

            LoadCurrentTemplateFromOS();

            currentTemplate.Version = upgradedTemplate.Version;

            currentTemplate.Header.Author = upgradedTemplate.Header.Author;
            currentTemplate.Header.BuiltIn = upgradedTemplate.Header.BuiltIn;
            currentTemplate.Header.Description = upgradedTemplate.Header.Description;
            currentTemplate.Header.LastUpdated = upgradedTemplate.Header.LastUpdated;
            currentTemplate.Header.Name = upgradedTemplate.Header.Name;

            // The DisabledByDefault lists are not taken from the template. They are rebuilt below
            // from the Enabled lists, after those lists have received the template's values.
            OverrideTemplateItems(currentTemplate.Schannel.ClientProtocolsEnabled, upgradedTemplate.Schannel.ClientProtocolsEnabled);
            OverrideTemplateItems(currentTemplate.Schannel.ServerProtocolsEnabled, upgradedTemplate.Schannel.ServerProtocolsEnabled);
            OverrideTemplateItems(currentTemplate.Schannel.Ciphers, upgradedTemplate.Schannel.Ciphers);
            OverrideTemplateItems(currentTemplate.Schannel.Hashes, upgradedTemplate.Schannel.Hashes);
            OverrideTemplateItems(currentTemplate.Schannel.KeyExchanges, upgradedTemplate.Schannel.KeyExchanges);
            OverrideTemplateItems(currentTemplate.Advanced, upgradedTemplate.Advanced);
            OverrideTemplateItems(currentTemplate.CipherSuites, upgradedTemplate.CipherSuites);

            // Only element [0] of each DisabledByDefault spelling array is passed, so those are
            // the only spellings this conversion can write.
            ConvertTemplateItems(currentTemplate.Schannel.ClientProtocolsEnabled, currentTemplate.Schannel.ClientProtocolsDisabledByDefault, TemplateUtils.SchannelCheckedEnabledValues, TemplateUtils.SchannelUncheckedEnabledValues, TemplateUtils.SchannelCheckedDisabledByDefaultValues[0], TemplateUtils.SchannelUncheckedDisabledByDefaultValues[0]);
            ConvertTemplateItems(currentTemplate.Schannel.ServerProtocolsEnabled, currentTemplate.Schannel.ServerProtocolsDisabledByDefault, TemplateUtils.SchannelCheckedEnabledValues, TemplateUtils.SchannelUncheckedEnabledValues, TemplateUtils.SchannelCheckedDisabledByDefaultValues[0], TemplateUtils.SchannelUncheckedDisabledByDefaultValues[0]);
        }

        public void LoadTemplateFromFile(string fileName)
        {
            LoadTemplateFromString(File.ReadAllText(fileName));
        }

        /// <summary>
        /// Before serializing, this stamps the current format version, marks the template as not
        /// built-in and sets a UTC timestamp. A blank name is taken from the file name, so
        /// C:\t\strict.ictpl gives "strict". An existing file is overwritten.
        /// </summary>
        public void SaveTemplateToFile(string fileName)
        {
            CurrentTemplate.Version = UpgradeTemplate.CurrentVersion;
            currentTemplate.Header.BuiltIn = false;
            currentTemplate.Header.LastUpdated = DateTime.UtcNow;
            currentTemplate.Header.Name = string.IsNullOrWhiteSpace(currentTemplate.Header.Name) ? Path.GetFileNameWithoutExtension(fileName) : currentTemplate.Header.Name;

            var xml = Serializer.ObjectToXmlString(currentTemplate);

            File.WriteAllText(fileName, xml);
        }

        /// <summary>
        /// Appends .reg-format entries for each item. A [key] header is written for every item, so
        /// a key shared by several items appears several times. A blank KeyName throws and aborts
        /// the whole export before any file is written.
        /// </summary>
        private void ExportItemsFromRegistry(RegistryItemModel[] registryItems, StringBuilder exportBuilder)
        {
            foreach (RegistryItemModel registryItem in registryItems)
            {
                if (string.IsNullOrWhiteSpace(registryItem.KeyName))
                {
                    throw new ArgumentException(Resources.InvalidKeyName);
                }

                RegistryKey registryKey = GetRegistryKey(registryItem.KeyType);

                using (RegistryKey subkey = registryKey.OpenSubKey(registryItem.KeyName, false))
                {
                    if (subkey == null)
                    {
                        // For a missing key, a [-...] entry, which deletes the key on import, is
                        // written only when the hive name is non-blank and the key name is longer
                        // than 20 characters. Otherwise the item is skipped.
                        if (!string.IsNullOrWhiteSpace(registryKey.Name) && !string.IsNullOrWhiteSpace(registryItem.KeyName) && registryItem.KeyName.Length > 20)
                        {
                            exportBuilder.AppendLine("[-" + registryKey.Name + "\\" + registryItem.KeyName + "]" + Environment.NewLine);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        exportBuilder.AppendLine("[" + subkey.Name + "]");

                        object value = subkey.GetValue(registryItem.ValueName);

                        if (value == null)
                        {
                            // A missing value is exported as "Name"=-, which removes that value
                            // when the file is imported.
                            exportBuilder.AppendLine("\"" + registryItem.ValueName + "\"=-" + Environment.NewLine);

                            continue;
                        }

                        RegistryValueKind valueKind = subkey.GetValueKind(registryItem.ValueName);

                        // Only String and DWord values produce a value line, and other kinds leave
                        // just the key header. A DWORD is written as eight lowercase hex digits,
                        // so 255 becomes dword:000000ff. Each entry ends with a blank line because
                        // a NewLine is added on top of AppendLine.
                        switch (valueKind)
                        {
                            case RegistryValueKind.String:
                                {
                                    exportBuilder.AppendLine(string.Format("\"{0}\"=\"{1}\"{2}", registryItem.ValueName, value, Environment.NewLine));

                                    break;
                                }
                            case RegistryValueKind.DWord:
                                {
                                    exportBuilder.AppendLine(string.Format("\"{0}\"=dword:{1:x8}{2}", registryItem.ValueName, value, Environment.NewLine));

                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The header resource comes first, followed by a blank line. The whole text is built in
        /// memory and written in one call.
        /// </summary>
        public void ExportRegistryToFile(string fileName)
        {
            StringBuilder exportBuilder = new StringBuilder();

            exportBuilder.AppendLine(Resources.ExportRegistryHeader + Environment.NewLine);

            ExportItemsFromRegistry(configuration.SchannelRegistry.Ciphers, exportBuilder);
            ExportItemsFromRegistry(configuration.SchannelRegistry.Hashes, exportBuilder);
            ExportItemsFromRegistry(configuration.SchannelRegistry.KeyExchanges, exportBuilder);
            ExportItemsFromRegistry(configuration.SchannelRegistry.ClientProtocolsEnabled.ToArray(), exportBuilder);
            ExportItemsFromRegistry(configuration.SchannelRegistry.ClientProtocolsDisabledByDefault, exportBuilder);
            ExportItemsFromRegistry(configuration.SchannelRegistry.ServerProtocolsEnabled.ToArray(), exportBuilder);
            ExportItemsFromRegistry(configuration.SchannelRegistry.ServerProtocolsDisabledByDefault, exportBuilder);
            ExportItemsFromRegistry(configuration.AdvancedRegistry, exportBuilder);
            ExportItemsFromRegistry(configuration.CipherSuitesRegistry, exportBuilder);

            File.WriteAllText(fileName, exportBuilder.ToString());
        }

        /// <summary>
        /// Starts an immediate restart (/r with a zero-second delay) without a window, and returns
        /// without waiting for the shutdown command.
        /// </summary>
        public void Reboot()
        {
            Process.Start(new ProcessStartInfo("shutdown", "/r /t 0")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
            });
        }
    }
}
