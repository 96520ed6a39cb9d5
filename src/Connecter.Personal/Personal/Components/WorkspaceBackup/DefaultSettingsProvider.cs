/*
 * Builds the fallback backup settings from the two constants below plus an empty backup directory
 * path, without reading any stored settings.
 */
using Connecter.Components.PersonalWorkspaceBackup;
using Connecter.IO;
using Connecter.WorkspaceBackup;

namespace Connecter.Personal.Components.WorkspaceBackup
{
	/// <summary>
	/// Supplies defaults for workspaces that have no saved backup settings.
	/// </summary>
	internal static class DefaultSettingsProvider
	{
		private const int DefaultMaxBackupsCount = 20;
		private const BackupMode DefaultBackupMode = BackupMode.Weekly;

		public static PersonalWorkspaceBackupSettings CreateDefaultSettings()
		{
			// Each call returns a new settings object, so a caller that edits it leaves later
			// defaults unchanged.
			return new PersonalWorkspaceBackupSettings()
			{
				BackupMode = DefaultBackupMode,
				MaxBackupsCount = DefaultMaxBackupsCount,
				BackupsDirectoryPath = DirectoryPath.Empty,
			};
		}
	}
}
