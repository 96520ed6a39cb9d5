/*
 * Holds the two flags that decide whether local and network root folders are monitored; both
 * default to true. Initialize reads each flag from the FileSystemMonitor settings section when it
 * is stored, and otherwise writes the default back, so after the first run every key exists. The
 * version key is always overwritten with Version. The flags keep their defaults until Initialize
 * is called.
 */
using System;

namespace Connecter.Components.FileSystemMonitor
{
    internal class FileSystemMonitorConfiguration
    {
        private const ushort VersionSettingKey = 1;
        private const ushort EnableLocalFoldersMonitoringSettingKey = 2;
        private const ushort EnableNetworkFoldersMonitoringSettingKey = 3;
         
        private readonly IComponentSettingsProvider mSettingsProvider;

        public bool EnableLocalFoldersMonitoring { get; private set; }
        public bool EnableNetworkFoldersMonitoring { get; private set; }
        public readonly int Version = 1;
         
        public FileSystemMonitorConfiguration(IComponentSettingsProvider settingsProvider)
        { 
            this.mSettingsProvider = settingsProvider;

            this.EnableLocalFoldersMonitoring = true;
            this.EnableNetworkFoldersMonitoring = true;
        }

        public void Initialize()
        {
            this.mSettingsProvider.Initialize("FileSystemMonitor");

            if (this.mSettingsProvider.Exists(VersionSettingKey))
            {
                this.mSettingsProvider.GetIntValue(VersionSettingKey);
            }
            this.mSettingsProvider.SetIntValue(VersionSettingKey, Version);

            // Example: with no stored settings, both flags stay true and keys 2 and 3 are written
            // as true. On later runs the stored values replace the defaults.
            if (this.mSettingsProvider.Exists(EnableLocalFoldersMonitoringSettingKey))
                this.EnableLocalFoldersMonitoring = this.mSettingsProvider.GetBoolValue(EnableLocalFoldersMonitoringSettingKey);
            else
                this.mSettingsProvider.SetBoolValue(EnableLocalFoldersMonitoringSettingKey, this.EnableLocalFoldersMonitoring);

            if (this.mSettingsProvider.Exists(EnableNetworkFoldersMonitoringSettingKey))
                this.EnableNetworkFoldersMonitoring = this.mSettingsProvider.GetBoolValue(EnableNetworkFoldersMonitoringSettingKey);
            else
                this.mSettingsProvider.SetBoolValue(EnableNetworkFoldersMonitoringSettingKey, this.EnableNetworkFoldersMonitoring);
        }
    }
}
