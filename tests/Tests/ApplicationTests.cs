/*
 * Drives the command-line tool through Run and checks the console text it returns,
 * Environment.ExitCode, and the registry values left behind, using the SetValue and GetValue
 * helpers. Together the tests cover help output, a built-in template against a same-named file,
 * how template values become Enabled and DisabledByDefault values, load errors, and backup
 * contents. They also check that the reboot comes only after the backup and the template.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace IISCrypto.Tests
{
    public class ApplicationTests : RegistryTest
    {
        /// <summary>
        /// The SSL 3.0 server protocol key under Schannel, whose Enabled and DisabledByDefault
        /// values several tests set or read.
        /// </summary>
        private const string Ssl3Server = Schannel + @"\Protocols\SSL 3.0\Server";

        [Theory]
        [InlineData("--help")]
        [InlineData("--unknown")]
        public void HelpShowsHeaderAndUsageAndSetsExitCode(string option)
        {
            // --unknown takes the same path as --help: header, usage and exit code 1.
            string output = Run(option);

            Assert.StartsWith("IIS Crypto Version 3.0" + Environment.NewLine + "Build 3.0.0" + Environment.NewLine + "Welrizo" + Environment.NewLine + "Copyright", output);
            Assert.Contains("IISCryptoCli --template=Strict --backup=backup.reg --reboot", output);
            // Showing help sets exit code 1, even when help was asked for.
            Assert.Equal(1, Environment.ExitCode);
        }

        [Fact]
        public void BuiltInTemplateIsWrittenToTheRegistryBeforeAFileOfTheSameName()
        {
            // A file named exactly Strict sits in the working folder. Because this file sets
            // nothing, the Strict values asserted below can only come from the built-in template.
            File.WriteAllText("Strict", "<TemplateModel><Version>3</Version><Header><Name>FromFile</Name></Header></TemplateModel>");

            Assert.Contains("Template 'Strict' applied successfully.", Run("--template=Strict"));
            // Strict turns SSL 3.0 off (Enabled 0, DisabledByDefault 1), turns TLS 1.2 on (1, 0),
            // disables RC4 128/128, and puts TLS_AES_256_GCM_SHA384 first in the Functions list.
            Assert.Equal(0, GetValue(Ssl3Server, "Enabled"));
            Assert.Equal(1, GetValue(Ssl3Server, "DisabledByDefault"));
            Assert.Equal(1, GetValue(Schannel + @"\Protocols\TLS 1.2\Server", "Enabled"));
            Assert.Equal(0, GetValue(Schannel + @"\Protocols\TLS 1.2\Server", "DisabledByDefault"));
            Assert.Equal(0, GetValue(Schannel + @"\Ciphers\RC4 128/128", "Enabled"));
            Assert.StartsWith("TLS_AES_256_GCM_SHA384,", (string)GetValue(@"SOFTWARE\Policies\Microsoft\Cryptography\Configuration\SSL\00010002", "Functions"));
            Assert.Equal(0, Environment.ExitCode);
        }

        [Fact]
        public void TemplateFileSetsCheckStatesAndDerivesDisabledByDefault()
        {
            // This is pre-set to 1, so the later Null assertion shows the value being removed, not
            // just never written.
            SetValue(Ssl3Server, "DisabledByDefault", 1);
            // The DisabledByDefault list of a template is not read; it follows the Enabled list.
            File.WriteAllText("Mine.ictpl", @"<TemplateModel><Version>3</Version><Header><Name>Mine</Name></Header><Schannel>
<ServerProtocolsEnabled><TemplateItemModel Name=""TLS 1.0"" Value=""-1"" /><TemplateItemModel Name=""TLS 1.1"" Value=""0"" /><TemplateItemModel Name=""SSL 3.0"" Value=""7"" /></ServerProtocolsEnabled>
<ServerProtocolsDisabledByDefault><TemplateItemModel Name=""TLS 1.0"" Value=""1"" /></ServerProtocolsDisabledByDefault></Schannel></TemplateModel>");

            // TLS 1.0's "-1" is a checked Enabled value and is written back unchanged as -1. Its
            // DisabledByDefault gets the checked value 0, even though the template asks for 1.
            Assert.Contains("Template 'Mine' applied successfully.", Run("--template=Mine.ictpl"));
            Assert.Equal(-1, GetValue(Schannel + @"\Protocols\TLS 1.0\Server", "Enabled"));
            Assert.Equal(0, GetValue(Schannel + @"\Protocols\TLS 1.0\Server", "DisabledByDefault"));
            // TLS 1.1's "0" is unchecked, so Enabled stays 0 and DisabledByDefault gets the
            // unchecked value 1.
            Assert.Equal(0, GetValue(Schannel + @"\Protocols\TLS 1.1\Server", "Enabled"));
            Assert.Equal(1, GetValue(Schannel + @"\Protocols\TLS 1.1\Server", "DisabledByDefault"));
            // A value that is neither checked nor unchecked removes the derived one.
            Assert.Equal(7, GetValue(Ssl3Server, "Enabled"));
            // 7 is in neither SchannelCheckedEnabledValues {"1","-1"} nor
            // SchannelUncheckedEnabledValues {"0"}, so 7 is kept as the Enabled value while the
            // pre-set DisabledByDefault is gone.
            Assert.Null(GetValue(Ssl3Server, "DisabledByDefault"));
        }

        [Theory]
        [InlineData("<TemplateModel><Version>4</Version></TemplateModel>", "Error: The template was created with a newer version of IIS Crypto and cannot be opened in this version.")]
        [InlineData(null, "Error: Could not find file")]
        public void TemplateThatCannotBeLoadedShowsTheErrorThenHelp(string template, string error)
        {
            // In the null case no file is written, so loading fails with a file-not-found message.
            if (template != null)
            {
                File.WriteAllText("New.ictpl", template);
            }

            string output = Run("--template=New.ictpl");

            // The error must be found (index 0 or more) and must not come after "Usage:", so the
            // message prints ahead of the help text.
            Assert.InRange(output.IndexOf(error), 0, output.IndexOf("Usage:"));
            Assert.Equal(1, Environment.ExitCode);
            // The SSL 3.0 Enabled value is still absent, showing that no template values were
            // written.
            Assert.Null(GetValue(Ssl3Server, "Enabled"));
        }

        [Fact]
        public void BackupHoldsTheSettingsFromBeforeTheTemplate()
        {
            // These values from before the template must show up in the backup, while afterwards
            // the registry holds Strict's 0.
            SetValue(Ssl3Server, "Enabled", 1);
            SetValue(@"SOFTWARE\Policies\Microsoft\Cryptography\Configuration\SSL\00010002", "Functions", "TLS_RSA_WITH_RC4_128_SHA");

            // The option "backup" gains a .reg extension, as the file read next shows.
            string output = Run("--backup=backup", "--template=Strict");
            string backup = File.ReadAllText("backup.reg");

            // The export must be reported before the template is applied, even though --backup is
            // only one of two options here.
            Assert.True(output.IndexOf("Registry exported to backup.reg successfully.") < output.IndexOf("Template 'Strict' applied"));
            Assert.StartsWith("Windows Registry Editor Version 5.00" + Environment.NewLine, backup);
            // Key names are compared ignoring case. A set value exports as dword:, and an absent
            // one as "=-", which deletes it when the file is imported.
            Assert.Contains(@"ssl 3.0\server]" + Environment.NewLine + "\"Enabled\"=dword:00000001", backup, StringComparison.OrdinalIgnoreCase);
            Assert.Contains(@"ssl 3.0\server]" + Environment.NewLine + "\"DisabledByDefault\"=-", backup, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("\"Functions\"=\"TLS_RSA_WITH_RC4_128_SHA\"", backup);
            // A key that did not exist before is exported as [-...], so importing the backup
            // removes it again.
            Assert.Contains(@"[-HKEY_LOCAL_MACHINE\" + Schannel + @"\Ciphers\NULL]", backup);
            Assert.Equal(0, GetValue(Ssl3Server, "Enabled"));
        }

        [Fact]
        public void RebootComesAfterBackupAndTemplate()
        {
            // Walks up from the test output folder until one of its parents holds stubs/shutdown,
            // so that file must exist above it.
            string folder = AppDomain.CurrentDomain.BaseDirectory;

            while (!File.Exists(Path.Combine(folder, "stubs", "shutdown")))
            {
                folder = Path.GetDirectoryName(folder);
            }

            // Starts the built tool under mono as its own process, with backup, template and
            // reboot, and redirects its output for reading.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IISCryptoCli.exe") + "\" --backup=before --template=Strict --reboot")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Puts the stubs folder first on PATH, so the shutdown program there is found ahead of
            // the system one, and its printed line can be checked below.
            start.EnvironmentVariables["PATH"] = Path.Combine(folder, "stubs") + Path.PathSeparator + start.EnvironmentVariables["PATH"];

            using (Process process = Process.Start(start))
            {
                // Reads all output before WaitForExit, since waiting first can block once the
                // redirected pipe fills.
                string output = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                int applied = output.IndexOf("Template 'Strict' applied successfully.");

                // Each InRange needs the earlier index to be 0 or more and no greater than the
                // later one. Together they fix the order: backup, template, reboot message, then
                // the shutdown call with /r /t 0.
                Assert.InRange(output.IndexOf("Registry exported to before.reg successfully."), 0, applied);
                Assert.InRange(applied, 0, output.IndexOf("Rebooting server now.."));
                Assert.InRange(output.IndexOf("Rebooting server now.."), 0, output.IndexOf("shutdown stand-in: restart requested with arguments: /r /t 0"));
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
