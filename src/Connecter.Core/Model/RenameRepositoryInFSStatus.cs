/*
 * Successful is zero; the other values name the conflict or limit that stopped a folder from being
 * renamed.
 */
namespace Connecter.Model
{
    public enum RenameRepositoryInFSStatus
    {
        Successful = 0,
        CannotRenamePartition = 1,
        FolderAlreadyHasThisName = 2,
        FolderWithThisNameAlreadyExistsInFS = 3,
        CataloguedDataExistsForTheNewFolder = 4,
    }
}
