/*
 * Reports whether a folder can hold backups: it must exist on the injected file system and pass a
 * write-permission check, which runs only once existence is confirmed.
 */
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.WorkspaceBackup
{
    public class BackupFolderValidator
    {
        private readonly IFileSystem mFileSystem;
        private readonly DirectoryPath mDirectoryPath;

        public BackupFolderValidator(
            IFileSystem fileSystem,
            DirectoryPath directoryPath)
        {
            mFileSystem = fileSystem;
            mDirectoryPath = directoryPath;
        }

        public async Task<bool> RunAsync()
        {
        	// Starts false so that any failed step falls through to a rejection.
        	var isValidBackupLocation = false;

            var locationExists = await mFileSystem
                .DirectoryExistsAsync(mDirectoryPath)
                .ConfigureAwait(false);
            // A missing folder leaves the result false without probing permissions.
            if (locationExists)
            {
            	isValidBackupLocation = FileSystemUtils.HasWritePermissionOnDirectory(mFileSystem, mDirectoryPath);
            }

            return isValidBackupLocation;
        }
    }
}
