// Stand-in for the maker's shared library: the Windows release, as the registry names it.
using Microsoft.Win32;
using System;

namespace Welrizo.Common.Utils
{
    public static class EnvironmentUtils
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static WindowsServerVersion GetWindowsServerVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey, false))
            {
                if (key == null)
                {
                    return WindowsServerVersion.Unknown;
                }

                object major = key.GetValue("CurrentMajorVersionNumber");
                object minor = key.GetValue("CurrentMinorVersionNumber");
                Version version;

                // Windows 10 and later keep the version in two DWORDs; older releases only in
                // CurrentVersion, such as "6.3".
                if (major != null && minor != null)
                {
                    version = new Version(Convert.ToInt32(major), Convert.ToInt32(minor));
                }
                else if (!Version.TryParse(key.GetValue("CurrentVersion") as string, out version))
                {
                    return WindowsServerVersion.Unknown;
                }

                if (version.Major == 6 && version.Minor <= 3)
                {
                    return WindowsServerVersion.WindowsVistaServer2008 + version.Minor;
                }

                if (version.Major != 10)
                {
                    return WindowsServerVersion.Unknown;
                }

                int build = Convert.ToInt32(key.GetValue("CurrentBuildNumber", 0));

                return build >= 20348 ? WindowsServerVersion.Windows11Server2022 : build >= 17763 ? WindowsServerVersion.Windows10Server2019 : WindowsServerVersion.Windows10Server2016;
            }
        }

        /// <summary>
        /// True when this machine's release lies within the bounds; an Unknown bound limits nothing.
        /// </summary>
        public static bool OSVersionValid(WindowsServerVersion minimum, WindowsServerVersion maximum)
        {
            WindowsServerVersion current = GetWindowsServerVersion();

            return current >= minimum && (maximum == WindowsServerVersion.Unknown || current <= maximum);
        }
    }
}
