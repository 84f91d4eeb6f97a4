/*
 * Moves a custom title rules file from the old data directory to the path the title retriever
 * reports, writes default rules there if no file exists, and keeps the jump list retriever's
 * enabled flag in step with global settings. The constructor subscribes to settings changes and
 * also applies the snapshot it already read. File work logs errors instead of throwing, so a
 * failed migration or write does not stop construction. Dispose ends the subscription and disposes
 * the title retriever.
 */
using System;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using System.IO;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class CustomTitlePlugin : IDisposable
    {
        private readonly CustomTitleRetreiver _customTitleRetreiver;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
        private readonly IDisposable _subscription;

        public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
        {
            _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            var snapshot = appSettings.GetSnapshot();
            var dataDir = snapshot.DataDir();
            // Runs before the default file is written, so existing old rules are moved into place
            // first.
            MigrateFile(Path.Combine(dataDir, "CustomTitles.txt"), customTitleRetreiver.GetLocalRulesFilePath()); // migrate existing file to new data location

            _subscription = appSettings.SafeSubscribe<IGlobalAppSettingsSnapshot>(UpdateSettings);
            UpdateSettings(snapshot);
            _customTitleRetreiver = customTitleRetreiver;
            CreateDefaultFileIfMissing(customTitleRetreiver.GetLocalRulesFilePath()); // create default rules file if needed
        }

        private void UpdateSettings(IGlobalAppSettingsSnapshot snapshot)
        {
            // A missing setting is read as null and turns the retriever off.
            var isEnabled = snapshot.Get<bool?>(AppSettinsKeyNames.JumpListRetrieverEnabled);
            _jumpListRecentFileRetriever.SetIsEnabled(isEnabled ?? false);
        }

        /// <summary>
        /// Cases: no old file does nothing; an old file holding only the default text is deleted; a
        /// missing new file receives the old one; a new file holding only the default text is
        /// replaced by the old one. If both files hold edited rules, neither is touched.
        /// </summary>
        private void MigrateFile(string? oldFilePath, string? newFilePath)
        {
            try
            {
                if(File.Exists(oldFilePath) == false)
                    return;

                // Exact string equality with the embedded default text, so any edit, even
                // whitespace, counts as custom rules.
                if(File.ReadAllText(oldFilePath) == Resource.ResourceText)
                {
                    File.Delete(oldFilePath);
                    return; //no need to keep any config
                }

                if(File.Exists(newFilePath) == false)
                {
                    EnsureDirectoryForFile(newFilePath);
                    File.Move(oldFilePath, newFilePath);
                    return; //target file does not exist, just move the old file
                }

                if(File.ReadAllText(newFilePath) == Resource.ResourceText)
                {
                    // File.Move throws if the destination exists, so the default file is deleted
                    // first.
                    File.Delete(newFilePath);
                    File.Move(oldFilePath, newFilePath);
                    return; //new file includes only default content, so no config exists there - replace with the old one
                }
            }
            catch(Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        /// <summary>
        /// Returns early when the file exists, so edited rules are never overwritten.
        /// </summary>
        private void CreateDefaultFileIfMissing(string? filePath)
        {
            try
            {
                if(File.Exists(filePath))
                    return;

                EnsureDirectoryForFile(filePath);
                File.WriteAllText(filePath, Resource.ResourceText);
                ApplicationLog.WriteInfo("Created default custom title rules file {0}", filePath);
            }
            catch(Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        private static void EnsureDirectoryForFile(string? filePath)
        {
            // Path.GetDirectoryName gives null for a root path or null input, and then no
            // directory is created.
            var folder = Path.GetDirectoryName(filePath);
            if(folder == null)
                return;

            if(Directory.Exists(folder) == false)
                Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            _subscription.Dispose();
            _customTitleRetreiver.Dispose();
        }
    }
}
