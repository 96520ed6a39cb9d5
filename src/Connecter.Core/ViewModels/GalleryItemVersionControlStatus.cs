/*
 * The version control states a gallery item can show, including one for while its status is being
 * checked.
 */
namespace Connecter.ViewModels
{
    public enum GalleryItemVersionControlStatus
    {
        NotVersioned,
        LatestVersion,
        OlderVersion,
        ContentModified,
        MissingContent,
        CheckingStatus
    }
}
