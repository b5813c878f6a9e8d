/*
 * Reads the machine through the library and prints what it finds: the IIS version, each website
 * with its bindings, and the built-in templates. It then registers the first argument as a user
 * template, lists the user templates, and saves the current settings as a template at the second
 * argument's path.
 */
using IISCrypto.Common;
using IISCrypto.Common.Models;
using System;

namespace LibraryExample
{
    /// <summary>
    /// Uses the src/Common library as a caller would: LibraryExample.exe TEMPLATEFILE SAVEFILE.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Manager manager = new Manager();
            IISManager iisManager = new IISManager();

            Console.WriteLine("IIS version: " + iisManager.GetVersion());

            foreach (IISWebsiteModel website in iisManager.GetWebsites())
            {
                Console.WriteLine("Site: " + website.Name + " (" + website.State + ")");

                foreach (IISBindingModel binding in website.Bindings)
                {
                    Console.WriteLine("  Binding: " + binding.Protocol + " " + binding.Host);
                }
            }

            foreach (TemplateFileItemModel template in manager.BuiltInTemplates)
            {
                Console.WriteLine("Built-in template: " + template.Name);
            }

            // Both args[0] and args[1] must be present. With fewer arguments the indexing throws
            // here, after the listing is printed and before anything is saved.
            manager.AddUserTemplateFromFileName(args[0]);

            foreach (TemplateFileItemModel template in manager.UserTemplates)
            {
                Console.WriteLine("User template: " + template.FileName);
            }

            manager.SaveTemplateToFile(args[1]);

            Console.WriteLine("Current settings saved to " + args[1]);
        }
    }
}
