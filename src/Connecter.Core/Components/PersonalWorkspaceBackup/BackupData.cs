/*
 * Record of a finished backup that pairs the path of the backup file with the time the backup
 * completed, both fixed by the constructor.
 */
using Connecter.IO;
using System;

namespace Connecter.Components.PersonalWorkspaceBackup
{
    public class BackupData
    {
        public FilePath BackupFilePath { get; private set; }
        public DateTime BackupFinishedAt { get; private set; }

        public BackupData(FilePath backupFilePath, DateTime backupFinishedAt)
        {
            BackupFilePath = backupFilePath;
            BackupFinishedAt = backupFinishedAt;
        }
    }
}
