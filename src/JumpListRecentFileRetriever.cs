/*
 * Finds the file a window shows by searching the Windows jump lists for the most recently used
 * path whose file name appears in the window title. Parsed jump lists are cached per file with
 * their last-write time and reparsed only when that time changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    public class JumpListRecentFileRetriever
    {
        static readonly char[] separators = { '\\', '/' };
        readonly Dictionary<string, AutomaticDestinationWithTimestamp> jumpLists = new Dictionary<string, AutomaticDestinationWithTimestamp>();
        readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        volatile bool isEnabled;

        public void SetIsEnabled(bool isEnabled)
        {
            this.isEnabled = isEnabled;
        }

        public string GetRecentFile(string windowTitle)
        {
            if (!isEnabled || !Directory.Exists(folder))
                return null;

            // The lock guards the cache dictionary, and FirstOrDefault runs the whole lazy query,
            // Load calls included, before the lock is released.
            lock (jumpLists)
            {
                return Directory.GetFiles(folder, "*.automaticDestinations-ms")
                    .Select(Load)
                    .Where(jumpList => jumpList.AutomaticDestination != null)
                    .SelectMany(jumpList => jumpList.AutomaticDestination.DestListEntries)
                    .Where(entry => windowTitle.IndexOf(entry.Path.Substring(entry.Path.LastIndexOfAny(separators) + 1), StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderByDescending(entry => entry.LastModified)
                    .Select(entry => entry.Path)
                    .FirstOrDefault();
            }
        }

        AutomaticDestinationWithTimestamp Load(string path)
        {
            DateTime timestamp = File.GetLastWriteTimeUtc(path);
            AutomaticDestinationWithTimestamp jumpList;
            if (!jumpLists.TryGetValue(path, out jumpList) || jumpList.Timestamp != timestamp)
            {
                try
                {
                    jumpList = new AutomaticDestinationWithTimestamp(JumpList.JumpList.LoadAutoJumplist(path), timestamp);
                }
                catch (Exception e)
                {
                    // Kept without entries, so a broken file is read again only when it changes.
                    ApplicationLog.WriteError(e);
                    jumpList = new AutomaticDestinationWithTimestamp(null, timestamp);
                }
                jumpLists[path] = jumpList;
            }
            return jumpList;
        }
    }
}
