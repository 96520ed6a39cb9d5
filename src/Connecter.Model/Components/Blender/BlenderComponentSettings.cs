/*
 * Keeps the list of plugin installations as JSON in the component's settings store, under
 * SettingsKeys.PluginInstallations, and identifies each entry by its plugin root folder path.
 * Every change reads the whole list, edits it in memory and writes all of it back. Initialize
 * binds the underlying store to the Blender integration component name.
 */
using System.Collections.Generic;
using System.Linq;
using sybelio.IO;

namespace Connecter.Model.Components.Blender
{
    internal class BlenderComponentSettingsProvider : IPluginInstallationsProvider
    {
        private readonly IComponentSettingsProvider mSettingsProvider;

        public IEnumerable<PluginInstallationInfo> Installations
        {
            get
            {
                // Reads the stored list again on every access; nothing is cached in this class.
                return mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>(SettingsKeys.PluginInstallations);
            }
        }

        public BlenderComponentSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        public void Initialize()
        {
            mSettingsProvider.Initialize(BlenderIntegrationSettings.ComponentName);
        }

        public void AddOrUpdateInstallation(PluginInstallationInfo installation)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>(SettingsKeys.PluginInstallations);

            // remove if there's already an installation pointing to the same directory (update installation version numbers and such)
            var updatedInstallation = installations.FirstOrDefault(i => DirectoryUtils.EqualPaths(i.PluginRootFolderFullPath, installation.PluginRootFolderFullPath));
            // Only the first entry whose root path matches is removed. The new entry is then
            // appended, so an updated installation moves to the end of the list.
            if(updatedInstallation != null)
                installations.Remove(updatedInstallation);

            installations.Add(installation);
            mSettingsProvider.SetSettingValueJSON(SettingsKeys.PluginInstallations, installations);            
        }

        public void RemoveInstallation(PluginInstallationInfo installation)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>(SettingsKeys.PluginInstallations);

            var foundInstallation = installations.FirstOrDefault(i => DirectoryUtils.EqualPaths(installation.PluginRootFolderFullPath, i.PluginRootFolderFullPath));
            if (foundInstallation != null)
                installations.Remove(foundInstallation);

            // The list is written back even when no entry matched, in which case its content is
            // unchanged.
            mSettingsProvider.SetSettingValueJSON(SettingsKeys.PluginInstallations, installations);
        }
    }

    internal static class SettingsKeys
    {
        public static ushort PluginInstallations = 2;
    }
}
