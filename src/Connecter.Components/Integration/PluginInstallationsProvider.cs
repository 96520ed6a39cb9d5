/*
 * Stores the list of plugin installations as a JSON list setting under a key given at
 * construction. Installations returns what the settings provider yields for that key.
 * AddOrUpdateInstallation and RemoveInstallation each read the list, drop the first entry with the
 * same root folder, append the new entry only when adding, and write the whole list back.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class PluginInstallationsProvider : IPluginInstallationsProvider
    {
        private readonly IComponentSettingsProvider mSettingsProvider;
        private readonly ushort mInstallationsSettingKey;

        #region IPluginInstallationsProvider Members

        public IEnumerable<PluginInstallationInfo> Installations {
            get
            {
                return mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>(mInstallationsSettingKey);
            }
        }

        #endregion


        public PluginInstallationsProvider(IComponentSettingsProvider settingsProvider, ushort installationsSettingKey)
        {
            mSettingsProvider = settingsProvider;
            mInstallationsSettingKey = installationsSettingKey;
        }

        #region IPluginInstallationsProvider Members

        public void AddOrUpdateInstallation(PluginInstallationInfo installation)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>(mInstallationsSettingKey);
            // The root folder is the identity of an entry. Adding an installation for a listed
            // folder replaces that entry instead of duplicating it.
            var existingInstallation = installations.FirstOrDefault(i => i.HasSameRootFolderAs(installation));
            if (existingInstallation != null)
                installations.Remove(existingInstallation);

            // The new or updated entry always goes to the end of the list.
            installations.Add(installation);

            mSettingsProvider.SetSettingValueJSON(mInstallationsSettingKey, installations);
        }

        public void RemoveInstallation(PluginInstallationInfo installation)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>(mInstallationsSettingKey);
            var existingInstallation = installations.FirstOrDefault(i => i.HasSameRootFolderAs(installation));
            if (existingInstallation != null)
                installations.Remove(existingInstallation);
            // The list is written back even when nothing matched; its content is then unchanged.
            mSettingsProvider.SetSettingValueJSON(mInstallationsSettingKey, installations);
        }

        #endregion
    }
}
