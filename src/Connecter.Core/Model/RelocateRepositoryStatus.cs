/*
 * Successful is zero; the other values give the reason a relocation did not proceed.
 */
namespace Connecter.Model
{
    public enum RelocateRepositoryStatus
    {
        Successful = 0,
        RepositoryDoesntExistInFS = 1,
        NewRepositoryPathIsAlreadyContained = 2
    }
}
