/*
 * Drives the command-line tool. Run prints a version banner, parses the template, backup, reboot
 * and help switches with Mono.Options, and then does the requested work through one shared Manager
 * in a fixed order: registry backup, template application, reboot. The Manager is created together
 * with the Application, so its constructor has already read the current OS settings before any
 * argument is parsed. ShowHelp also serves as the failure path. It runs for explicit help, for
 * runs that ask for neither a backup nor a template, and after any exception.
 */
using IISCrypto.Common;
using IISCrypto.Common.Models;
using IISCrypto.Common.Properties;
using Mono.Options;
using Welrizo.Common;
using System;
using System.IO;
using System.Linq;

namespace IISCrypto.Cli
{
    public class Application
    {
        private const string RegistryFileExtension = ".reg";

        private Manager manager = new Manager();

        public Application()
        {
        }

        /// <summary>
        /// Every help and error path ends here, so those runs exit with code 1. A run that only
        /// backs up or applies a template keeps the default exit code of 0.
        /// </summary>
        private void ShowHelp()
        {
            Console.WriteLine(Properties.Resources.ConsoleHelp);

            Environment.ExitCode = 1;
        }
        private void BackupRegistry(string fileName)
        {
            // A name with no extension gets .reg appended, so "before" becomes "before.reg". A
            // name that already has an extension, such as "before.txt", is kept as given.
            if (string.IsNullOrWhiteSpace(Path.GetExtension(fileName)))
            {
                fileName = Path.ChangeExtension(fileName, RegistryFileExtension);
            }

            manager.ExportRegistryToFile(fileName);

            Console.WriteLine(string.Format(Properties.Resources.RegistryExported, fileName));
        }

        private void ApplyTemplate(string templateName)
        {
            // The argument is first compared exactly and case-sensitively with each built-in
            // template's CliName, and SingleOrDefault throws if two built-ins share that name. An
            // argument that matches no built-in is treated as the path of a template file.
            TemplateFileItemModel builtInTemplate = manager.BuiltInTemplates.SingleOrDefault(bit => bit.CliName == templateName);

            if (builtInTemplate != null)
            {
                manager.LoadTemplateFromString(Common.Properties.Resources.ResourceManager.GetString(builtInTemplate.ResourceName));
            }
            else
            {
                manager.LoadTemplateFromFile(templateName);
            }

            // Loading only rebuilds the in-memory template from the OS values plus the template's
            // values. Nothing in the registry changes until this call.
            manager.SaveCurrentTemplateToOS();

            Console.WriteLine(string.Format(Properties.Resources.TemplateApplied, manager.CurrentTemplate.Header.Name));
        }

        private void Reboot()
        {
            Console.WriteLine(Properties.Resources.Rebooting);

            manager.Reboot();
        }

        public void Run(string[] args)
        {
            Console.WriteLine(string.Format(Properties.Resources.ConsoleHeader,
                Reflection.CurrentAssembly.Product,
                Reflection.CurrentAssembly.Version.Major,
                Reflection.CurrentAssembly.Version.Minor,
                Reflection.CurrentAssembly.InformationalVersion,
                Reflection.CurrentAssembly.Company,
                Reflection.CurrentAssembly.Copyright));

            string templateName = null;
            string backupFileName = null;
            bool showHelp = false;
            bool reboot = false;

            // template= and backup= take a value, while reboot and help (also ?) are flags. Parse
            // returns the arguments it could not match, and that result is not used here.
            OptionSet optionSet = new OptionSet
            {
                { "template=", v => templateName = v},
                { "backup=", v => backupFileName = v},
                { "reboot", v => reboot = true },
                { "help|?", v => showHelp = true },
            };

            try
            {
                optionSet.Parse(args);

                if (showHelp)
                {
                    ShowHelp();

                    return;
                }

                // The backup runs before the template is applied, so the exported file holds the
                // settings as they were before this run changed them.
                if (!string.IsNullOrWhiteSpace(backupFileName))
                {
                    BackupRegistry(backupFileName);
                }

                if (!string.IsNullOrWhiteSpace(templateName))
                {
                    ApplyTemplate(templateName);
                }

                if (reboot)
                {
                    Reboot();
                }

                // A reboot switch given on its own still reaches this check, so the restart is
                // started and help is printed as well.
                if (string.IsNullOrWhiteSpace(backupFileName) && string.IsNullOrWhiteSpace(templateName))
                {
                    ShowHelp();
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;

                // A template created with a newer version gets a dedicated resource message in
                // place of the exception text. Every other exception is shown with its own
                // Message.
                if (ex is TemplateVersionException && (ex as TemplateVersionException).Issue == TemplateVersionException.VersionIssue.CreatedWithNewerVersion)
                {
                    message = Properties.Resources.TemplateNewerVersion;
                }

                Console.WriteLine(string.Format(Properties.Resources.ErrorMessage, message));

                ShowHelp();
            }
        }
    }
}
