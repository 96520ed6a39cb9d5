/*
 * Exposes the policy applied when a repository folder's path changes in the file system.
 */
namespace Connecter.Model.Repositories
{
    public interface IRepositoriesPolicies
    {
        FolderFullPathChangedInFSPolicy FolderFullPathChangedInFSPolicy { get; }
    }
}
