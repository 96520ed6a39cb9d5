/*
 * Distinguishes a fresh load, a preview that was already loaded, and missing file content.
 */
namespace Connecter.Model
{
    public enum LoadNativePreviewStatus
    {
        Successful = 0,
        AlreadyLoaded = 1,
        FileContentNotAvailableOnDisk = 2,
    }
}
