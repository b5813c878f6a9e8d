namespace IISCrypto.Common.Models
{
    /// <summary>
    /// The values of Microsoft.Win32.RegistryValueKind, to which it is cast.
    /// </summary>
    public enum RegistryValueKindModel
    {
        None = -1,
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 7,
        QWord = 11,
    }
}
