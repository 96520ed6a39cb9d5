/*
 * Type of ISettingsManager.ImageStorageMode; Default is zero.
 */
namespace Connecter
{
    public enum ImageStorageMode
    {
        Default,

        LinkOnly,

        StoreFullSizePreview
    }
}
