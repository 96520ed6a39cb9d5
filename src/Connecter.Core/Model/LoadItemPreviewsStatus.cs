/*
 * Distinguishes a fresh load, previews that were already loaded, and a failed native
 * initialisation.
 */
namespace Connecter.Model
{
    public enum LoadItemPreviewsStatus
    {
        Successful = 0,
        AlreadyLoaded = 1,
        InitializingNativePreviewFailed = 2
    }
}
