/*
 * Stores the list of Cinema 4D plugin installations through an injected settings provider, as one
 * JSON list under a single numeric key. Initialize passes the component name to the provider.
 * Every change reads the whole list, edits it in memory and writes the whole list back. Records
 * are matched only by their plugin root folder path, so as long as every write goes through
 * AddOrUpdateInstallation there is at most one record per folder.
 */
using Connecter.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Components.Cinema4D
{
    class Cinema4DComponentSettings
    {
        private readonly IComponentSettingsProvider mSettingsProvider;
        public Cinema4DComponentSettings(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }
        public const string ComponentName = "Cinema4DIntegration";

        public void Initialize()
        {
            mSettingsProvider.Initialize(ComponentName);
        }

        public IEnumerable<Cinema4DInstallationInfo> Installations
        {
            get
            {
                return mSettingsProvider.TryGetListSettingValueJSON<Cinema4DInstallationInfo>(SettingsKeys.PluginInstallations);
            }
        }

        /// <summary>
        /// An update replaces the record rather than merging into it. The first stored record whose
        /// root folder equals the new one's is removed, and the new record is appended. A reinstall
        /// into the same folder therefore moves that folder's record to the end of the list.
        /// </summary>
        public void AddOrUpdateInstallation(Cinema4DInstallationInfo installation)
        {
            List<Cinema4DInstallationInfo> installations = mSettingsProvider.TryGetListSettingValueJSON<Cinema4DInstallationInfo>(SettingsKeys.PluginInstallations);
            var existing = installations.FirstOrDefault(i => sybelio.IO.DirectoryUtils.EqualPaths(i.PluginRootFolderFullPath, installation.PluginRootFolderFullPath, false));
            if (existing != null)
                installations.Remove(existing);

            installations.Add(installation);
            mSettingsProvider.SetSettingValueJSON<List<Cinema4DInstallationInfo>>(SettingsKeys.PluginInstallations, installations);
        }

        /// <summary>
        /// The argument is matched by root folder path, so it does not have to be the stored
        /// instance. If nothing matches, the unchanged list is still written back.
        /// </summary>
        public void RemoveInstallation(Cinema4DInstallationInfo installation)
        {
            List<Cinema4DInstallationInfo> installations = mSettingsProvider.TryGetListSettingValueJSON<Cinema4DInstallationInfo>(SettingsKeys.PluginInstallations);
            var existing = installations.FirstOrDefault(i => sybelio.IO.DirectoryUtils.EqualPaths(installation.PluginRootFolderFullPath, i.PluginRootFolderFullPath, false));
            
            if (existing != null)
                installations.Remove(existing);
            mSettingsProvider.SetSettingValueJSON<List<Cinema4DInstallationInfo>>(SettingsKeys.PluginInstallations, installations);
        }
    }

    static class SettingsKeys
    {
        /// <summary>
        /// Key under which the installation list is read and written as JSON.
        /// </summary>
        public static ushort PluginInstallations = 2;
    }
}
