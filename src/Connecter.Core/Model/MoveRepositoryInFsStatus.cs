/*
 * Successful is zero; every other value names why moving a repository folder did not proceed.
 */
namespace Connecter.Model
{
    public enum MoveRepositoryInFsStatus
    {
        Successful = 0,
        CannotMoveRootRepository = 1,
        RepositoryPathIsNotContained = 2,
        FolderWithSameNameAlreadyExists = 3,
        NewRepositoryContainsCtaloguedItems = 4,
        DestinationRepositoryIsSubfolderOfSourceRepository = 5
    }
}
