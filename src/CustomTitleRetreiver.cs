/*
 * Turns a process name and window title into a custom document name using regex rules read from an
 * XML file in the content folder, adding the newest matching jump-list path as tooltip. The file
 * watcher only raises a flag; the rules are reread lazily on the next lookup, under a lock on the
 * watcher, and swapped in as a whole new list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle.Resources;

namespace Plugins.CustomTitle
{
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        readonly string contentDir;
        readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        readonly CustomTitleFileWatcher fileWatcher;
        /// <summary>
        /// Replaced as a whole by ReadRules, never edited in place, so a lookup already iterating
        /// keeps a complete list.
        /// </summary>
        List<(string ProcessName, Regex WindowTitle, string Title)> rules;
        /// <summary>
        /// Starts true so the first lookup reads the file.
        /// </summary>
        volatile bool rulesChanged = true;

        public CustomTitleRetreiver(string assemblyDir, string contentDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.contentDir = contentDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            fileWatcher = new CustomTitleFileWatcher(GetLocalRulesFilePath());
            fileWatcher.Changed += (sender, args) => rulesChanged = true;
            fileWatcher.Start();
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(contentDir, Resource.CustomTitleRulesFileName);
        }

        public DocumentInfo GetDocument(string processName, string windowTitle)
        {
            lock (fileWatcher)
            {
                if (rulesChanged)
                {
                    // Cleared before reading, so a change during the read is read on the next call.
                    rulesChanged = false;
                    ReadRules();
                }
            }

            foreach (var rule in rules)
            {
                // Process names compare ignoring case, so "NotePad" matches a rule for "notepad";
                // rules are tried in file order and the first whose pattern matches wins.
                if (!string.Equals(rule.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
                    continue;
                Match match = rule.WindowTitle.Match(windowTitle);
                if (match.Success)
                    return new DocumentInfo { Name = match.Result(rule.Title), Tooltip = jumpListRecentFileRetriever.GetRecentFile(windowTitle) };
            }
            return null;
        }

        void ReadRules()
        {
            var rules = new List<(string ProcessName, Regex WindowTitle, string Title)>();
            string path = GetLocalRulesFilePath();
            try
            {
                // A missing file leaves the list empty, so every lookup gives null.
                if (File.Exists(path))
                {
                    foreach (XElement rule in XDocument.Load(path).Root.Elements("Rule"))
                        rules.Add((rule.Attribute("ProcessName").Value, new Regex(rule.Attribute("WindowTitle").Value), rule.Attribute("Title").Value));
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                // A bad XML document, a Rule without one of the three attributes, or an invalid
                // pattern throws, and then no rule at all is kept, not even those read before the
                // error.
                rules.Clear();
            }
            this.rules = rules;
        }

        public void Dispose()
        {
            fileWatcher.Stop();
        }
    }
}
