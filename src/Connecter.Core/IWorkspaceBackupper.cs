using Connecter.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// A method to create a backup of a workspace
    /// </summary>
    public interface IWorkspaceBackupper
    {
        /// <summary>
        /// Creates a backup of the given workspace at the given file path. 
        /// This method creates a performance optimized copy and skips files which can not be found on disk.
        /// </summary>
        Task<BackupWorkspaceResult> BackupWorkspaceAsync(IWorkspace workspace, FilePath backupFilePath, CancellationToken cancellation);
    }
}
