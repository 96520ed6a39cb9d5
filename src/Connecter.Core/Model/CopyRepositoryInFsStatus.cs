/*
 * Outcome codes for copying a repository in the file system, with Successful as zero and four
 * other outcomes.
 */
namespace Connecter.Model
{
    public enum CopyRepositoryInFsStatus
    {
        Successful,
        RepositoryPathIsNotContained,
        FolderWithSameNameAlreadyExists,
        NewRepositoryContainsCtaloguedItems,
        DestinationRepositoryIsSubfolderOfSourceRepository
    }
}
