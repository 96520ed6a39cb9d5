/*
 * Holds whether local and network folder monitoring are on, loading both from the
 * FileSystemMonitor settings section on Initialize and writing defaults back for keys not yet
 * stored.
 */
using System;

namespace Connecter.Components.FileSystemMonitor
{
	class FileSystemMonitorConfiguration
	{
		private const int VersionSettingKey = 1;
		private const int EnableLocalFoldersMonitoringSettingKey = 2;
		private const int EnableNetworkFoldersMonitoringSettingKey = 3;
		
		/// <summary>
		/// Written to the version key on every Initialize, replacing whatever value was stored
		/// there.
		/// </summary>
		public readonly int Version = 1;

		public bool EnableLocalFoldersMonitoring { get; private set; }

		public bool EnableNetworkFoldersMonitoring { get; private set; }
		#region Constructors

		public FileSystemMonitorConfiguration(IComponentSettingsProvider settingsProvider)
		{
			mSettingsProvider = settingsProvider;

			// Both flags start true; until Initialize runs, readers see these defaults, and they
			// are what gets stored when a key is missing.
			EnableLocalFoldersMonitoring = true;
			EnableNetworkFoldersMonitoring = true;

		}

		#endregion

		public void Initialize()
		{
			mSettingsProvider.Initialize("FileSystemMonitor");

			// Version

			if (mSettingsProvider.Exists(VersionSettingKey))
			{
				int version = mSettingsProvider.GetIntValue(VersionSettingKey);
				// Not used yet: just store the version for future upgrade
			}
			mSettingsProvider.SetIntValue(VersionSettingKey, Version);

			////////////////////////////////////////////////

			if (mSettingsProvider.Exists(EnableLocalFoldersMonitoringSettingKey))
			{
				EnableLocalFoldersMonitoring = mSettingsProvider.GetBoolValue(EnableLocalFoldersMonitoringSettingKey);
			}
			else
			{
				mSettingsProvider.SetBoolValue(EnableLocalFoldersMonitoringSettingKey, EnableLocalFoldersMonitoring);
			}

			////////////////////////////////////////////////

			if (mSettingsProvider.Exists(EnableNetworkFoldersMonitoringSettingKey))
			{
				EnableNetworkFoldersMonitoring = mSettingsProvider.GetBoolValue(EnableNetworkFoldersMonitoringSettingKey);
			}
			else
			{
				mSettingsProvider.SetBoolValue(EnableNetworkFoldersMonitoringSettingKey, EnableNetworkFoldersMonitoring);
			}
		}

		#region Private fields

		private readonly IComponentSettingsProvider mSettingsProvider;

		#endregion
	}
}
