using IISCrypto.Cli;
using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

// The tests share one registry, Mono's files under MONO_REGISTRY_PATH, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IISCrypto.Tests
{
    /// <summary>
    /// Starts each test from a registry without the keys that the program reads, in a new working folder.
    /// </summary>
    public abstract class RegistryTest : IDisposable
    {
        protected const string Schannel = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL";
        protected const string WindowsVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private static readonly string[] Keys = { Schannel, WindowsVersion, @"SOFTWARE\Microsoft\InetStp", @"SOFTWARE\Policies\Microsoft\Cryptography" };

        private readonly string previousFolder = Directory.GetCurrentDirectory();

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected RegistryTest()
        {
            foreach (string key in Keys)
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }

            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(Folder, true);
            Environment.ExitCode = 0;
        }

        protected static void SetValue(string keyName, string valueName, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue(valueName, value);
            }
        }

        protected static object GetValue(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                return key?.GetValue(valueName);
            }
        }

        /// <summary>
        /// Runs the program's front end as Main does and gives back what it printed.
        /// </summary>
        protected static string Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();

            Console.SetOut(output);

            try
            {
                new Application().Run(args);
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }
    }
}
