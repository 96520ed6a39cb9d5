/*
 * Mutable settings for personal workspace backups. The constructor starts from a disabled state:
 * no backups kept, mode None, and an empty backups directory path, all for callers to fill in.
 */
using Connecter.IO;

namespace Connecter.Components.PersonalWorkspaceBackup
{
    public class PersonalWorkspaceBackupSettings
    {
        public int MaxBackupsCount { get; set; }
        public BackupMode BackupMode { get; set; }
        public DirectoryPath BackupsDirectoryPath { get; set; }

        public PersonalWorkspaceBackupSettings()
        {
            MaxBackupsCount = 0;
            BackupMode = Components.PersonalWorkspaceBackup.BackupMode.None;
            BackupsDirectoryPath = DirectoryPath.Empty;
        }
    }
}
