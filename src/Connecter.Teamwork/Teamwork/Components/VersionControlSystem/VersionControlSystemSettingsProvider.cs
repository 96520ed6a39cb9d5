/*
 * Exposes version-control settings as typed properties backed by a component settings store. Each
 * getter reads and each setter writes under the same key from
 * VersionControlSystemSettingLocalKeys. Window-layout objects are stored as JSON, the downloads
 * folder as a directory path and the warning flag as a bool. The constructor initializes the store
 * with the component name, so every property access comes after that setup. MEF creates one shared
 * instance and exports it both as the interface and as the concrete class.
 */
using System.ComponentModel.Composition;

using Connecter;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IVersionControlSettingsProvider))]
    [Export(typeof(VersionControlSystemSettingsProvider))]
    internal class VersionControlSystemSettingsProvider : IVersionControlSettingsProvider
    {
        /// <summary>
        /// Passed to Initialize so the store is set up for this component before any read or write.
        /// </summary>
        const string ComponentName = "VersionControlSystem";
        readonly IComponentSettingsProvider mComponentSettingsProvider;

        public IO.DirectoryPath VersionDownloadsDirectory
        {
            get => mComponentSettingsProvider.TryGetDirectoryPath(VersionControlSystemSettingLocalKeys.VersionDownloadsDirectory);
            set => mComponentSettingsProvider.SetDirectoryPath(VersionControlSystemSettingLocalKeys.VersionDownloadsDirectory, value);
        }

        public VersionHistoryWindowSettings VersionHistoryWindowSettings
        {
            // The lambda builds a new default VersionHistoryWindowSettings for the store to fall
            // back on; the two window-settings properties below follow the same pattern.
            get => mComponentSettingsProvider.TryGetSettingValueJSON(VersionControlSystemSettingLocalKeys.VersionHistoryWindowSettings, () => new VersionHistoryWindowSettings());
            set => mComponentSettingsProvider.SetSettingValueJSON(VersionControlSystemSettingLocalKeys.VersionHistoryWindowSettings, value);
        }

        public SyncQueueWindowSettings SyncQueueWindowSettings
        {
            get => mComponentSettingsProvider.TryGetSettingValueJSON(VersionControlSystemSettingLocalKeys.SyncQueueWindowSettings, () => new SyncQueueWindowSettings());
            set => mComponentSettingsProvider.SetSettingValueJSON(VersionControlSystemSettingLocalKeys.SyncQueueWindowSettings, value);
        }

        public VersionVariantsWindowSettings VersionVariantsWindowSettings
        {
            get => mComponentSettingsProvider.TryGetSettingValueJSON(VersionControlSystemSettingLocalKeys.VersionVariantsWindowSettings, () => new VersionVariantsWindowSettings());
            set => mComponentSettingsProvider.SetSettingValueJSON(VersionControlSystemSettingLocalKeys.VersionVariantsWindowSettings, value);
        }

        public bool ShowUpdateToLatestVersionWarning
        {
            // The fallback of true means the warning stays on until false is stored.
            get => mComponentSettingsProvider.TryGetBoolValue(VersionControlSystemSettingLocalKeys.ShowUpdateToLatestVersionWarning, true);
            set => mComponentSettingsProvider.SetBoolValue(VersionControlSystemSettingLocalKeys.ShowUpdateToLatestVersionWarning, value);
        }

        /// <summary>
        /// MEF supplies the exported IComponentSettingsProvider here, and with
        /// CreationPolicy.Shared this runs once per container.
        /// </summary>
        [ImportingConstructor]
        public VersionControlSystemSettingsProvider(IComponentSettingsProvider componentSettingsProvider)
        {
            mComponentSettingsProvider = componentSettingsProvider;

            mComponentSettingsProvider.Initialize(ComponentName);
        }
    }
}
