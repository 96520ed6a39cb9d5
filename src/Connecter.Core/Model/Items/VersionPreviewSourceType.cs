/*
 * Source of a version's preview: none, image data, an item, or a file path.
 */
namespace Connecter.Model.Items
{
    public enum VersionPreviewSourceType
    {
        None,
        ImageData,
        Item,
        FilePath
    }
}
