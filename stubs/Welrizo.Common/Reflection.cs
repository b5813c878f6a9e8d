// Stand-in for the maker's shared library: the attributes of the program's entry assembly.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Welrizo.Common
{
    public static class Reflection
    {
        /// <summary>
        /// Answers for the entry assembly; where the process has none, as under a test host, for
        /// the assembly that asked.
        /// </summary>
        public static class CurrentAssembly
        {
            public static string Product
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return FindAttribute<AssemblyProductAttribute>(Assembly.GetCallingAssembly())?.Product; }
            }

            public static Version Version
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Target(Assembly.GetCallingAssembly()).GetName().Version; }
            }

            public static string InformationalVersion
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return FindAttribute<AssemblyInformationalVersionAttribute>(Assembly.GetCallingAssembly())?.InformationalVersion; }
            }

            public static string Company
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return FindAttribute<AssemblyCompanyAttribute>(Assembly.GetCallingAssembly())?.Company; }
            }

            public static string Copyright
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return FindAttribute<AssemblyCopyrightAttribute>(Assembly.GetCallingAssembly())?.Copyright; }
            }

            public static string Location
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Target(Assembly.GetCallingAssembly()).Location; }
            }

            private static Assembly Target(Assembly caller)
            {
                return Assembly.GetEntryAssembly() ?? caller;
            }

            private static T FindAttribute<T>(Assembly caller) where T : Attribute
            {
                return Target(caller).GetCustomAttribute<T>();
            }
        }
    }
}
