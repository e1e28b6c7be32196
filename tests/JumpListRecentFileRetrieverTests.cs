/*
 * Builds jump-list files with a DestList stream in a temporary folder that the retriever sees as
 * its jump-list folder, then checks the tooltip through the plug-in and its setting, and the
 * retriever's choice of the newest entry, its cache refresh and its handling of unreadable files.
 */
using System;
using System.IO;
using System.Text;
using OpenMcdf;
using Plugins.CustomTitle.Resources;
using Xunit;
using static Plugins.CustomTitle.Tests.CustomTitlePluginTests;

namespace Plugins.CustomTitle.Tests
{
    public class JumpListRecentFileRetrieverTests
    {
        const string Show = "CustomTitle.RecentFileToolTip.Show";

        /// <summary>
        /// On Unix, .NET takes ApplicationData from XDG_CONFIG_HOME, and the retriever fixes its
        /// folder when constructed, so this must run before any retriever is built.
        /// </summary>
        static string NewJumpListFolder()
        {
            string dir = NewFolder();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return Path.Combine(dir, "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        }

        /// <summary>
        /// Lays out what JumpList.LoadAutoJumplist reads for version 3: a 32-byte header with
        /// version and count, then per entry 100 bytes, the FILETIME at offset 100, padding to 128,
        /// the length in characters, the UTF-16 path and 4 trailing bytes.
        /// </summary>
        static void WriteJumpList(string path, params (string Path, DateTime LastModified)[] entries)
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            writer.Write(3);
            writer.Write(entries.Length);
            writer.Write(new byte[24]);
            foreach (var entry in entries)
            {
                writer.Write(new byte[100]);
                writer.Write(entry.LastModified.ToFileTimeUtc());
                writer.Write(new byte[20]);
                writer.Write((short)entry.Path.Length);
                writer.Write(Encoding.Unicode.GetBytes(entry.Path));
                writer.Write(0);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var root = RootStorage.Create(path))
            using (var stream = root.CreateStream("DestList"))
                stream.Write(data.ToArray(), 0, (int)data.Length);
        }

        [Fact]
        public void RecentFileIsTheTooltipWhileTheSettingIsOn()
        {
            string folder = NewJumpListFolder(), dir = NewFolder();
            WriteJumpList(Path.Combine(folder, "a.automaticDestinations-ms"), (@"C:\docs\todo.txt", DateTime.Now), (@"C:\docs\plan.txt", DateTime.Now));
            WriteJumpList(Path.Combine(folder, "b.automaticDestinations-ms"), (@"C:\docs\readme.md", DateTime.Now));
            File.WriteAllText(Path.Combine(dir, Resource.OldCustomTitleRulesFileName), Rules);
            var host = Start(dir, Path.Combine(dir, "content"));
            string Tooltip() => host.Retreiver.GetDocument("notepad", "plan.txt - Notepad").Tooltip;

            // The setting is off by default, so no tooltip is given.
            Assert.Null(Tooltip());
            host.Settings.Set(Show, true);
            Assert.Equal(@"C:\docs\plan.txt", Tooltip());
            host.Plugin.Dispose();
            host.Settings.Set(Show, false);
            // Once the plug-in is disposed, turning the setting off must no longer reach the
            // retriever, so the tooltip is still given.
            Assert.Equal(@"C:\docs\plan.txt", Tooltip());
        }

        [Fact]
        public void NewestEntryOfTheFileNameWinsAndChangedOrBrokenJumpListsAreHandled()
        {
            string folder = NewJumpListFolder(), file = Path.Combine(folder, "a.automaticDestinations-ms");
            var retriever = new JumpListRecentFileRetriever();
            retriever.SetIsEnabled(true);
            // The folder does not exist yet, so the result is null.
            Assert.Null(retriever.GetRecentFile("todo.txt - Notepad"));

            WriteJumpList(file, (@"C:\old\todo.txt", DateTime.Now.AddDays(-1)));
            WriteJumpList(Path.Combine(folder, "b.automaticDestinations-ms"), ("D:/new/TODO.TXT", DateTime.Now));
            // Not a compound file, so loading fails, is logged and the file contributes no
            // entries.
            File.WriteAllText(Path.Combine(folder, "c.automaticDestinations-ms"), "not a jump list");
            Assert.Equal("D:/new/TODO.TXT", retriever.GetRecentFile("todo.txt - Notepad"));

            WriteJumpList(file, (@"C:\newest\todo.txt", DateTime.Now.AddDays(1)));
            // Moves the last-write time a minute ahead so the cached timestamp surely differs and
            // the rewritten file is parsed again.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(@"C:\newest\todo.txt", retriever.GetRecentFile("todo.txt - Notepad"));
        }
    }
}
