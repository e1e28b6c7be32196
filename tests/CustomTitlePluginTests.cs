/*
 * Wires the plug-in through dependency injection as a host would and checks that the rules file is
 * created or moved from the data folder into the content folder, that the file watcher reports the
 * right changes, that rules produce the expected names, and that edits are picked up while
 * running. Each test works in its own new random temporary folder.
 */
using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Plugins.CustomTitle.Resources;
using Xunit;

namespace Plugins.CustomTitle.Tests
{
    public class CustomTitlePluginTests
    {
        /// <summary>
        /// One rule for notepad whose pattern captures everything before " - Notepad" and puts it
        /// after "Notes: ".
        /// </summary>
        public const string Rules = "<CustomTitleRules>\r\n  <Rule ProcessName=\"notepad\" WindowTitle=\"^(.+) - Notepad$\" Title=\"Notes: $1\" />\r\n</CustomTitleRules>\r\n";

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        // Joins the plug-in as the host does.
        public static (GlobalAppSettings Settings, CustomTitleRetreiver Retreiver, CustomTitlePlugin Plugin) Start(string dataDir, string contentDir)
        {
            var settings = new GlobalAppSettings();
            settings.Set("DataDir", dataDir);
            var services = new ServiceCollection();
            services.AddSingleton(settings);
            new CustomTitlePluginServiceConfigurator(new PluginContext(AppContext.BaseDirectory, contentDir)).ConfigureServices(services);
            ServiceProvider provider = services.BuildServiceProvider();
            var customTitleRetreiver = provider.GetRequiredService<CustomTitleRetreiver>();
            // The concrete retriever and the interface must resolve to one instance, so the
            // plug-in and the host share the same rules.
            Assert.Same(customTitleRetreiver, provider.GetRequiredService<IDocumentRetreiver>());
            return (settings, customTitleRetreiver, ActivatorUtilities.CreateInstance<CustomTitlePlugin>(provider));
        }

        [Fact]
        public void StartingThePluginCreatesTheEmptyRulesFile()
        {
            string dir = NewFolder();
            var host = Start(dir, Path.Combine(dir, "content"));
            // Starting must create the content folder's rules file holding exactly the empty rules
            // text.
            Assert.Equal(Resource.EmptyCustomTitleRules, File.ReadAllText(host.Retreiver.GetLocalRulesFilePath()));
            host.Plugin.Dispose();
        }

        [Fact]
        public void StartingThePluginMigratesTheOldRulesFile()
        {
            string empty = Resource.EmptyCustomTitleRules, other = Rules.Replace("Notes", "Memo");
            // Old empty and no current file: the current file gets the empty text and the old one
            // is gone (a null expectation means the file must not exist).
            Migrate(empty, null, null, empty);
            Migrate(Rules, null, null, Rules);
            // A current file holding only the empty text is replaced by the old rules, which are
            // then removed.
            Migrate(Rules, empty, null, Rules);
            // A current file with its own rules is left as it is and the old file stays untouched.
            Migrate(Rules, other, Rules, other);
        }

        static void Migrate(string old, string current, string expectedOld, string expectedCurrent)
        {
            string dir = NewFolder(), contentDir = Path.Combine(dir, "content");
            string oldFile = Path.Combine(dir, Resource.OldCustomTitleRulesFileName), currentFile = Path.Combine(contentDir, Resource.CustomTitleRulesFileName);
            File.WriteAllText(oldFile, old);
            Directory.CreateDirectory(contentDir);
            if (current != null)
                File.WriteAllText(currentFile, current);
            Start(dir, contentDir).Plugin.Dispose();
            Assert.Equal(expectedOld, File.Exists(oldFile) ? File.ReadAllText(oldFile) : null);
            Assert.Equal(expectedCurrent, File.ReadAllText(currentFile));
        }

        [Fact]
        public void FileWatcherSignalsChangesOfTheFileAndItsFolderOnly()
        {
            // A sibling folder with a file of the same name checks that the watcher goes by the
            // full path, not the file name.
            string root = NewFolder(), dir = Path.Combine(root, "content"), file = Path.Combine(dir, "rules.xml");
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(Path.Combine(root, "sibling"));
            var watcher = new CustomTitleFileWatcher(file);
            var changed = new SemaphoreSlim(0);
            watcher.Changed += (sender, args) => changed.Release();
            watcher.Start();

            void Expect(bool expected, Action action)
            {
                action();
                // Waits up to 5 s when a signal is expected and 1 s to be sure none comes.
                Assert.Equal(expected, changed.Wait(expected ? 5000 : 1000));
                // One action can raise several events, so after a short pause extra releases are
                // drained and not counted for the next step.
                Thread.Sleep(200);
                while (changed.Wait(0)) { }
            }

            Expect(false, () => File.WriteAllText(Path.Combine(root, "sibling", "rules.xml"), "x"));
            Expect(true, () => File.WriteAllText(file, "a"));
            Expect(true, () => File.AppendAllText(file, "b"));
            Expect(true, () => File.Move(file, file + ".old"));
            Expect(true, () => File.Move(file + ".old", file));
            // Moving the containing folder away and back must also signal, since the file
            // disappears and reappears with it.
            Expect(true, () => Directory.Move(dir, dir + "2"));
            Expect(true, () => Directory.Move(dir + "2", dir));
            Expect(true, () => File.Delete(file));
            watcher.Stop();
        }

        [Fact]
        public void RuleOfTheProcessThatMatchesTheWindowTitleGivesTheTitle()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, Resource.OldCustomTitleRulesFileName),
                Rules.Replace("</C", "<Rule ProcessName=\"editor\" WindowTitle=\"(?&lt;file&gt;\\w+\\.cs)\" Title=\"Editing ${file}\" /></C"));
            var host = Start(dir, Path.Combine(dir, "content"));

            Assert.Equal("Notes: todo.txt", host.Retreiver.GetDocument("NotePad", "todo.txt - Notepad").Name);
            // The pattern is not anchored, so it finds "Program.cs" inside "Program.cs
            // (modified)".
            Assert.Equal("Editing Program.cs", host.Retreiver.GetDocument("editor", "Program.cs (modified)").Name);
            Assert.Null(host.Retreiver.GetDocument("notepad", "readme"));
            // A process with no rule gives null even when another process's rule would match the
            // title.
            Assert.Null(host.Retreiver.GetDocument("calc", "todo.txt - Notepad"));
            host.Plugin.Dispose();
        }

        [Fact]
        public void EditedRulesFileIsReadWhileThePluginRuns()
        {
            string dir = NewFolder();
            var host = Start(dir, Path.Combine(dir, "content"));
            string file = host.Retreiver.GetLocalRulesFilePath();
            string Title() => host.Retreiver.GetDocument("notepad", "todo.txt - Notepad")?.Name;
            Assert.Null(Title());

            File.WriteAllText(file, Rules);
            Eventually(() => Title() == "Notes: todo.txt");
            // Broken XML must drop all rules rather than keep the last good ones.
            File.WriteAllText(file, "<CustomTitleRules><Rule");
            Eventually(() => Title() == null);
            File.WriteAllText(file, Rules.Replace("Notes", "Memo"));
            Eventually(() => Title() == "Memo: todo.txt");
            host.Plugin.Dispose();
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about 5 s, then asserts once more so a failure is
        /// reported.
        /// </summary>
        static void Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }
    }
}
