/*
 * Keeps backup settings and last-attempt data as JSON values under fixed numeric keys in a common
 * settings store. Initialize binds that store to a file named BackupSettings in the workspace's
 * backup management directory.
 */
namespace Connecter.WorkspaceBackup
{
	using Connecter.Components.PersonalWorkspaceBackup;
	using Connecter.Model.Personal;
	using System;

	internal class BackupSettingsProvider
	{
		private const string SettingsFileName = "BackupSettings";
		private readonly ICommonSettingsProvider mSettingsProvider;

		public PersonalWorkspaceBackupSettings Settings
		{
			get
			{
				// When nothing is stored under the key, the lambda supplies newly created default
				// settings instead.
				return mSettingsProvider.TryGetSettingValueJSON<PersonalWorkspaceBackupSettings>(BackupSettinKeys.Settings, () => Personal.Components.WorkspaceBackup.DefaultSettingsProvider.CreateDefaultSettings());
			}
			set
			{
				mSettingsProvider.SetSettingValueJSON(BackupSettinKeys.Settings, value);
				// Only writes to Settings raise SettingsChanged; writing LastBackupAttemptData
				// notifies no one.
				RaiseSettingsChanged();
			}
		}

		public LastBackupAttemptData LastBackupAttemptData
		{
			get
			{
				// No fallback is given, so the result is whatever the store returns for a missing
				// key.
				return mSettingsProvider.TryGetSettingValueJSON<LastBackupAttemptData>(BackupSettinKeys.LastBackupAttemptData);
			}
			set
			{
				mSettingsProvider.SetSettingValueJSON(BackupSettinKeys.LastBackupAttemptData, value);
			}
		}

		public event EventHandler SettingsChanged;

		public BackupSettingsProvider(ICommonSettingsProvider settingsProvider)
		{
			mSettingsProvider = settingsProvider;
		}

		public void Initialize(IPersonalWorkspace workspace)
		{
			mSettingsProvider.Initialize(workspace.BackupManagementDirectoryPath, SettingsFileName);
		}

		private void RaiseSettingsChanged()
		{
			SettingsChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	internal class BackupSettinKeys
	{
		public const ushort Settings = 2;
		public const ushort LastBackupAttemptData = 3;
	}
}
