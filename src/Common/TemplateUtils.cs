using IISCrypto.Common.Models;
using System.Collections.Generic;
using System.Linq;
using Welrizo.Common.Utils;

namespace IISCrypto.Common
{
    /// <summary>
    /// The values that mean checked or unchecked, and lookups over template and registry items.
    /// The first value of each list is the one written.
    /// </summary>
    public static class TemplateUtils
    {
        // A DWORD of 0xffffffff reads back as "-1".
        public static readonly string[] SchannelCheckedEnabledValues = { "1", "-1" };
        public static readonly string[] SchannelUncheckedEnabledValues = { "0" };
        public static readonly string[] SchannelCheckedDisabledByDefaultValues = { "0" };
        public static readonly string[] SchannelUncheckedDisabledByDefaultValues = { "1" };
        public static readonly string[] BoolUncheckedValues = { "0" };

        /// <summary>
        /// A value in neither list, a missing one among them, is the third state.
        /// </summary>
        public static TemplateCheckState StringToCheckState(string value, string[] checkedValues, string[] uncheckedValues)
        {
            if (checkedValues.Contains(value))
            {
                return TemplateCheckState.Checked;
            }

            return uncheckedValues.Contains(value) ? TemplateCheckState.Unchecked : TemplateCheckState.Indeterminate;
        }

        /// <summary>
        /// The third state turns into null, which removes the registry value.
        /// </summary>
        public static string CheckStateToString(TemplateCheckState checkState, string checkedValue, string uncheckedValue)
        {
            switch (checkState)
            {
                case TemplateCheckState.Checked:
                    {
                        return checkedValue;
                    }
                case TemplateCheckState.Unchecked:
                    {
                        return uncheckedValue;
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        public static TemplateItemModel CreateTemplateItem(string name, WindowsServerVersion minimumOSVersion, WindowsServerVersion maximumOSVersion, string value)
        {
            return new TemplateItemModel
            {
                Name = name,
                MinimumOSVersion = minimumOSVersion,
                MaximumOSVersion = maximumOSVersion,
                Value = value,
            };
        }

        public static void CopyTemplateItem(TemplateItemModel source, TemplateItemModel destination)
        {
            destination.Value = source.Value;
        }

        public static void SetTemplateItemValue(List<TemplateItemModel> templateItems, string name, string value)
        {
            TemplateItemModel templateItem = FindTemplateItemByName(templateItems, name);

            if (templateItem != null)
            {
                templateItem.Value = value;
            }
        }

        public static TemplateItemModel FindTemplateItemByName(List<TemplateItemModel> templateItems, string name)
        {
            return templateItems.FirstOrDefault(ti => ti.Name == name);
        }

        public static RegistryItemModel FindRegistryItemByName(RegistryItemModel[] registryItems, string name)
        {
            return registryItems.FirstOrDefault(ri => ri.Name == name);
        }
    }
}
