/*
 * Moves a custom title rules file from an old spot in the data directory to the path the title
 * retriever reports, makes sure a rules file exists there, and keeps the recent-file tooltip
 * switch in line with settings. The constructor does this work in order: migration, then creating
 * an empty rules file if needed, then applying the current setting. It then subscribes to settings
 * changes with the same handler. Dispose ends that subscription and disposes the title retriever.
 */
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using System.IO;
using Plugins.CustomTitle.Resources;
using System;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class CustomTitlePlugin : IDisposable
    {
        readonly CustomTitleRetreiver customTitleRetreiver;
        readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        readonly IDisposable globalAppSettingsSubscription;

        public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
        {
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            IGlobalAppSettingsSnapshot snapshot = appSettings.GetSnapshot();

            this.customTitleRetreiver = customTitleRetreiver;

            MigrateRules(Path.Combine(snapshot.DataDir(), Resource.OldCustomTitleRulesFileName), customTitleRetreiver.GetLocalRulesFilePath());
            CreateEmptyRulesFileIfNotExists(customTitleRetreiver.GetLocalRulesFilePath());
            // Applies the setting from the snapshot taken above once, before the subscription
            // below starts handling later changes.
            WatchForSettingsChanges(snapshot);

            globalAppSettingsSubscription = appSettings.SafeSubscribe(WatchForSettingsChanges);
        }

        void WatchForSettingsChanges(IGlobalAppSettingsSnapshot snapshot)
        {
            // A null value becomes false through GetValueOrDefault, so the tooltip stays off
            // unless the setting is true.
            var showRecentFileInTooltip = snapshot.Get<bool?>("CustomTitle.RecentFileToolTip.Show");

            jumpListRecentFileRetriever.SetIsEnabled(showRecentFileInTooltip.GetValueOrDefault());
        }

        /// <summary>
        /// Old file missing means nothing happens. Old file equal to the empty template is deleted.
        /// Otherwise it is moved if the current file is missing or holds only the empty template,
        /// and both files stay as they are if each has real rules.
        /// </summary>
        void MigrateRules(string oldRulesFile, string currentRulesFile)
        {
            try
            {
                if (File.Exists(oldRulesFile))
                {
                    // delete old file if content is empty
                    if (File.ReadAllText(oldRulesFile) == Resource.EmptyCustomTitleRules)
                    {
                        File.Delete(oldRulesFile);
                    }
                    else
                    {
                        // if new file does not exist, move old content to location
                        if (!File.Exists(currentRulesFile))
                        {
                            MakeSureFileDirExists(currentRulesFile);
                            File.Move(oldRulesFile, currentRulesFile);
                        }
                        // if new file content is an empty custom title rule, replace it with old content
                        else if (File.ReadAllText(currentRulesFile) == Resource.EmptyCustomTitleRules)
                        {
                            // File.Move throws when the destination exists, so the empty current
                            // file is removed first.
                            File.Delete(currentRulesFile);
                            File.Move(oldRulesFile, currentRulesFile);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so plugin construction goes on even if migration fails.
                ApplicationLog.WriteError(e);
            }
        }

        void CreateEmptyRulesFileIfNotExists(string customTitleRulesPath)
        {
            try
            {
                if (!File.Exists(customTitleRulesPath))
                {
                    MakeSureFileDirExists(customTitleRulesPath);
                    // Writes the empty template, which MigrateRules later treats as having no
                    // rules to keep.
                    File.WriteAllText(customTitleRulesPath, Resource.EmptyCustomTitleRules);
                    ApplicationLog.WriteInfo("Creating new (empty) custom title rules at {0}", customTitleRulesPath);
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        static void MakeSureFileDirExists(string filePath)
        {
            // GetDirectoryName can return null, for example for a root path, and then no directory
            // is created.
            string directoryPath = Path.GetDirectoryName(filePath); 

            if (directoryPath != null && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        #region IDisposable members

        /// <summary>
        /// The JumpListRecentFileRetriever is not disposed here.
        /// </summary>
        public void Dispose()
        {
            globalAppSettingsSubscription.Dispose();
            customTitleRetreiver.Dispose();
        }

        #endregion
    }
}
