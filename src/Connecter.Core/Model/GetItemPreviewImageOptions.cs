/*
 * Option value with LoadPreviewsIfNotLoaded at bit 0x1 and None at zero.
 */
namespace Connecter.Model
{
    public enum GetItemPreviewImageOptions
    {
        None = 0,
        LoadPreviewsIfNotLoaded = 0x1
    }
}
