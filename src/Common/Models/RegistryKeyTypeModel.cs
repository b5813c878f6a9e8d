/*
 * The registry root hive that a RegistryItemModel's KeyName sits under.
 */
namespace IISCrypto.Common.Models
{
    public enum RegistryKeyTypeModel
    {
        LocalMachine,
        CurrentUser,
        ClassesRoot,
    }
}
