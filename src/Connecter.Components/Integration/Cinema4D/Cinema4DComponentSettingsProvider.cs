/*
 * Persists the Cinema4D integration's settings through an IComponentSettingsProvider, using
 * SettingsIDs values as keys. It stores the dedicated executable path as a JSON configuration, the
 * installed version as a string, and the list of plugin installations as a JSON list. The
 * constructor initializes the underlying provider with the component name before any property or
 * method can run. Installation changes read the whole list, change it in memory and write the
 * whole list back.
 */
using Connecter.IO;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Components.Integration.Cinema4D
{
    /// <summary>
    /// With the Shared creation policy, a MEF container creates one instance and hands that same
    /// instance to every importer.
    /// </summary>
    [Export( typeof( Cinema4DComponentSettingsProvider ))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    class Cinema4DComponentSettingsProvider : IPluginInstallationsProvider, IDedicatedInstanceSettingsProvider
    {
        private readonly IComponentSettingsProvider mSettingsProvider;

        public FilePath ExeFilePath
        {
            get
            {
                // When no configuration is stored, the getter returns FilePath.Empty instead of
                // null.
                var cinema4DExeConfiguration = mSettingsProvider.TryGetSettingValueJSON<DedicatedCinema4DInstanceConfiguration>( (ushort) SettingsIDs.DedicatedExeConfiguration );
                return
                    cinema4DExeConfiguration == null
                        ? FilePath.Empty
                        : cinema4DExeConfiguration.ExeFileFullPath.ToFilePath();
            }

            set
            {
                // A null or empty path deletes the stored configuration, so the getter then
                // returns FilePath.Empty.
                if ( value.IsNullOrEmpty() )
                {
                    mSettingsProvider.DeleteSetting( (ushort) SettingsIDs.DedicatedExeConfiguration );
                }
                else
                {
                    mSettingsProvider.SetSettingValueJSON( (ushort) SettingsIDs.DedicatedExeConfiguration, new DedicatedCinema4DInstanceConfiguration( value.FullPath ) );
                }
            }
        }

        public VersionInfo Version
        {
            get
            {
                var rawValue = mSettingsProvider.TryGetStringValue( (ushort) SettingsIDs.InstalledVersion );
                // A missing or empty stored string gives null, so callers must handle a null
                // version.
                return
                    rawValue.IsNullOrEmpty()
                        ? null
                        : VersionInfo.FromString( rawValue );
            }

            set
            {
                mSettingsProvider.SetStringValue( (ushort) SettingsIDs.InstalledVersion, value.ToString() );
            }
        }

        public DirectoryPath ComponentRootDirectory { get; private set; }

        public IEnumerable<PluginInstallationInfo> Installations
        {
            get
            {
                return mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>( (ushort) SettingsIDs.Installations );
            }
        }

        [ImportingConstructor]
        public Cinema4DComponentSettingsProvider(
            ISettingsManager settingsManager,
            IComponentSettingsProvider settingsProvider
        )
        {
            mSettingsProvider = settingsProvider;
            // The component name is passed to the settings provider here, so it is set before any
            // setting is read or written.
            mSettingsProvider.Initialize( Cinema4DComponentSettings.ComponentName );

            // The root directory is a child folder, named after the component, inside the shared
            // components data directory.
            ComponentRootDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath( Cinema4DComponentSettings.ComponentName );
        }

        public void AddOrUpdateInstallation(PluginInstallationInfo installation)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>( (ushort)SettingsIDs.Installations );
            // Installations are matched by plugin root folder path, so an entry with the same path
            // is replaced, not added twice. Example: with [A at p1, B at p2] stored, adding A2 at
            // p1 removes A and appends A2, giving [B, A2].
            var existingInstallation = installations.FirstOrDefault( i => i.PluginRootFolderFullPath == installation.PluginRootFolderFullPath );
            if ( existingInstallation != null )
            {
                installations.Remove( existingInstallation );
            }

            installations.Add( installation );

            // The whole list is written back, replacing the stored value.
            mSettingsProvider.SetSettingValueJSON( (ushort)SettingsIDs.Installations, installations );
        }

        public void RemoveInstallation(PluginInstallationInfo installation)
        {
            var installations = mSettingsProvider.TryGetListSettingValueJSON<PluginInstallationInfo>( (ushort)SettingsIDs.Installations );
            var existing = installations.FirstOrDefault( i => installation.PluginRootFolderFullPath == i.PluginRootFolderFullPath );
            if ( existing != null )
            {
                installations.Remove( existing );
            }

            // When no entry matches, the list is still written back unchanged.
            mSettingsProvider.SetSettingValueJSON( (ushort) SettingsIDs.Installations, installations );
        }
    }
}
