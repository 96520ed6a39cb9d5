/*
 * Carries the outcome of a workspace backup as a status, the backup file path and a sequence of
 * WorkspaceBackupError values, all set once in the constructor. Successful supplies an empty error
 * sequence. Failed keeps whatever errors it is given and still records the path.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    public class BackupWorkspaceResult
    {

        public static BackupWorkspaceResult Successful(FilePath backupFilePath)
        {
            return new BackupWorkspaceResult(BackupWorkspaceStatus.Successful, backupFilePath, Enumerable.Empty<WorkspaceBackupError>());
        }

        public static BackupWorkspaceResult Failed(FilePath backupFilePath, IEnumerable<WorkspaceBackupError> errors)
        {
            return new BackupWorkspaceResult(BackupWorkspaceStatus.Failed, backupFilePath, errors);
        }

        public FilePath BackupFilePath { get; private set; }

        /// <summary>
        /// IsSuccessful and HasFailed read only Status and ignore Errors. A result built through
        /// the public constructor can therefore be Failed with no errors, or Successful with some.
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return Status == BackupWorkspaceStatus.Successful;
            }
        }

        public bool HasFailed
        {
            get
            {
                return Status == BackupWorkspaceStatus.Failed;
            }
        }

        public BackupWorkspaceStatus Status { get; private set; }

        public IEnumerable<WorkspaceBackupError> Errors { get; private set; }

        public BackupWorkspaceResult(BackupWorkspaceStatus status, FilePath backupFilePath, IEnumerable<WorkspaceBackupError> errors)
        {
            Status = status;
            BackupFilePath = backupFilePath;
            Errors = errors;
        }

    }
}
