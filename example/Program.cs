/*
 * Drives the plug-in from the console: it builds the services as a host would, with the data
 * folder from the first argument and the content folder from the second, then answers each line
 * read until input ends. A line "set key true|false" changes a setting. Any other line is
 * "process|window title" and prints the custom name, the name and its recent-file tooltip, or "(no
 * custom title)".
 */
using System;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            var settings = new GlobalAppSettings();
            settings.Set("DataDir", args[0]);
            var services = new ServiceCollection();
            services.AddSingleton(settings);
            new CustomTitlePluginServiceConfigurator(new PluginContext(AppContext.BaseDirectory, args[1])).ConfigureServices(services);

            using (ServiceProvider provider = services.BuildServiceProvider())
            using (CustomTitlePlugin plugin = ActivatorUtilities.CreateInstance<CustomTitlePlugin>(provider))
            {
                var documentRetreiver = provider.GetRequiredService<IDocumentRetreiver>();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(' ');
                    // Only exactly three words starting with "set" count as a setting; "set a b c"
                    // falls through and is looked up as a process name with an empty title, and a
                    // value other than true or false makes bool.Parse throw and ends the program.
                    if (words.Length == 3 && words[0] == "set")
                    {
                        settings.Set(words[1], bool.Parse(words[2]));
                        continue;
                    }

                    // Splits at the first bar only, so "notepad|a | b - Notepad" keeps "a | b -
                    // Notepad" as the title; a line without a bar queries an empty title.
                    string[] parts = line.Split(new[] { '|' }, 2);
                    DocumentInfo document = documentRetreiver.GetDocument(parts[0], parts.Length > 1 ? parts[1] : "");
                    Console.WriteLine(document == null ? "(no custom title)" : document.Tooltip == null ? document.Name : document.Name + " | " + document.Tooltip);
                }
            }
        }
    }
}
