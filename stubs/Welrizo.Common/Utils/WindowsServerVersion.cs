// Stand-in for the maker's shared library: Windows releases, oldest first.
namespace Welrizo.Common.Utils
{
    public enum WindowsServerVersion
    {
        Unknown,
        WindowsVistaServer2008,
        Windows7Server2008R2,
        Windows8Server2012,
        Windows81Server2012R2,
        Windows10Server2016,
        Windows10Server2019,
        Windows11Server2022,
    }
}
