/*
 * The three states a setting's value maps to, with Indeterminate meaning neither state.
 */
namespace IISCrypto.Common.Models
{
    public enum TemplateCheckState
    {
        Unchecked,
        Checked,
        Indeterminate,
    }
}
