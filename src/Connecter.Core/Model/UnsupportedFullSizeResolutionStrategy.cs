/*
 * Chooses whether a thumbnail may stand in when a full-size preview is unsupported.
 */
namespace Connecter.Model
{
    public enum UnsupportedFullSizeResolutionStrategy
    {
        None,
        ProvideThumbnailInstead
    }
}
