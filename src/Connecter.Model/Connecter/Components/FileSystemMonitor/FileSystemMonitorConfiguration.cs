/*
 * Reads the local- and network-folder monitoring switches from a settings provider initialized
 * with the name "FileSystemMonitor", using the integer keys 1 to 3. The constructor only stores
 * the provider and turns both switches on, so Initialize must run before the properties reflect
 * stored values. Initialize writes the current Version on every run. For each switch it then
 * either loads the stored value or, when none exists, writes the in-memory default, so afterwards
 * the provider has a value for each of the three keys.
 */
namespace Connecter.Components.FileSystemMonitor
{
    internal class FileSystemMonitorConfiguration
    {
        //--------------------------------------------------------------------------------------------------------------------------
        // Constants
        //--------------------------------------------------------------------------------------------------------------------------

        private const int VersionSettingKey = 1;
        private const int EnableLocalFoldersMonitoringSettingKey = 2;
        private const int EnableNetworkFoldersMonitoringSettingKey = 3;

        //--------------------------------------------------------------------------------------------------------------------------
        // Members
        //--------------------------------------------------------------------------------------------------------------------------

        private readonly IComponentSettingsProvider mSettingsProvider;

        //--------------------------------------------------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------------------------------------------------

        public bool EnableLocalFoldersMonitoring { get; private set; }
        public bool EnableNetworkFoldersMonitoring { get; private set; }
        public readonly int Version = 1;

        //--------------------------------------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------------------------------------

        public FileSystemMonitorConfiguration(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
            // Both switches default to on. These values hold until Initialize runs, and they are
            // what gets persisted for any key the provider does not have yet.
            this.EnableLocalFoldersMonitoring = true;
            this.EnableNetworkFoldersMonitoring = true;
        }

        //--------------------------------------------------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------------------------------------------------

        public void Initialize()
        {
            // The provider is initialized with the component name before any Exists, Get or Set
            // call is made on it.
            mSettingsProvider.Initialize("FileSystemMonitor");

            if (mSettingsProvider.Exists(VersionSettingKey))
            {
                var version = mSettingsProvider.GetIntValue(VersionSettingKey);
            }
            // The version key is overwritten with this class's Version on every run, whether or
            // not a value was stored before.
            mSettingsProvider.SetIntValue(VersionSettingKey, Version);
            // A stored value wins over the default; otherwise the default is written, so a later
            // run takes the Exists branch and reads it back.
            if (mSettingsProvider.Exists(EnableLocalFoldersMonitoringSettingKey))
            {
                this.EnableLocalFoldersMonitoring = mSettingsProvider.GetBoolValue(EnableLocalFoldersMonitoringSettingKey);
            }
            else
            {
                mSettingsProvider.SetBoolValue(EnableLocalFoldersMonitoringSettingKey, this.EnableLocalFoldersMonitoring);
            }

            if (mSettingsProvider.Exists(EnableNetworkFoldersMonitoringSettingKey))
            {
                this.EnableNetworkFoldersMonitoring = mSettingsProvider.GetBoolValue(EnableNetworkFoldersMonitoringSettingKey);
            }
            else
            {
                mSettingsProvider.SetBoolValue(EnableNetworkFoldersMonitoringSettingKey, this.EnableNetworkFoldersMonitoring);
            }
        }
    }
}
