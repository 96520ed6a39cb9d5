/*
 * Sets whether a repository's path tries to follow its folder when that folder's full path changes
 * in the file system.
 */
namespace Connecter.Model.Repositories
{
    public enum FolderFullPathChangedInFSPolicy
    {
        TrySyncRepositoryPathWithFolder,
        DoNotSyncRepositoryPathWithFolder
    }
}
