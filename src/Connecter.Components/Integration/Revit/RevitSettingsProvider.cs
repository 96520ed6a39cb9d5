using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// The Revit integration's stored settings (dedicated Revit exe, installed add-in version and
    /// add-in installations), kept under the keys of RevitInstegrationSettingsKeys like the other
    /// hosts' settings providers keep theirs. Written from its callers (the add-in installer,
    /// updater and installations provider, the message sender). Shared: one instance for all.
    /// </summary>
    [Export(typeof(IRevitSettingsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RevitSettingsProvider : IRevitSettingsProvider
    {
        private const string ComponentName = "RevitIntegration";

        private readonly IComponentSettingsProvider mSettingsProvider;

        /// <summary>
        /// FilePath.Empty when no exe is stored; an empty path deletes the setting.
        /// </summary>
        public FilePath ExeFilePath
        {
            get
            {
                var configuration = mSettingsProvider.TryGetSettingValueJSON<DedicatedRevitInstanceConfiguration>(RevitInstegrationSettingsKeys.DedicatedInstanceConfig);
                return configuration == null ? FilePath.Empty : configuration.ExeFileFullPath.ToFilePath();
            }
            set
            {
                if (value.IsNullOrEmpty())
                    mSettingsProvider.DeleteSetting(RevitInstegrationSettingsKeys.DedicatedInstanceConfig);
                else
                    mSettingsProvider.SetSettingValueJSON(RevitInstegrationSettingsKeys.DedicatedInstanceConfig, new DedicatedRevitInstanceConfiguration { ExeFileFullPath = value.FullPath });
            }
        }

        /// <summary>
        /// Null when no version is stored.
        /// </summary>
        public VersionInfo Version
        {
            get
            {
                var rawValue = mSettingsProvider.TryGetStringValue(RevitInstegrationSettingsKeys.PluginVersion);
                return rawValue.IsNullOrEmpty() ? null : VersionInfo.FromString(rawValue);
            }
            set
            {
                mSettingsProvider.SetStringValue(RevitInstegrationSettingsKeys.PluginVersion, value.ToString());
            }
        }

        public DirectoryPath ComponentRootDirectory { get; private set; }

        public IEnumerable<RevitAddInInstallationInfo> Installations
        {
            get { return mSettingsProvider.TryGetListSettingValueJSON<RevitAddInInstallationInfo>(RevitInstegrationSettingsKeys.Installations); }
        }

        [ImportingConstructor]
        public RevitSettingsProvider(ISettingsManager settingsManager, IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
            mSettingsProvider.Initialize(ComponentName);
            ComponentRootDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(ComponentName);
        }

        public void AddInstallation(RevitAddInInstallationInfo installationInfo)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<RevitAddInInstallationInfo>(RevitInstegrationSettingsKeys.Installations);
            installations.Add(installationInfo);
            mSettingsProvider.SetSettingValueJSON(RevitInstegrationSettingsKeys.Installations, installations);
        }

        /// <summary>
        /// Removes the stored entry equal to the given one (same version name, folder and version).
        /// </summary>
        public void RemoveInstallation(RevitAddInInstallationInfo installationInfo)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<RevitAddInInstallationInfo>(RevitInstegrationSettingsKeys.Installations);
            var existing = installations.FirstOrDefault(i => i.Equals(installationInfo));
            if (existing != null)
                installations.Remove(existing);
            mSettingsProvider.SetSettingValueJSON(RevitInstegrationSettingsKeys.Installations, installations);
        }

        /// <summary>
        /// Stored as JSON under DedicatedInstanceConfig.
        /// </summary>
        private class DedicatedRevitInstanceConfiguration
        {
            public string ExeFileFullPath { get; set; }
        }
    }
}
