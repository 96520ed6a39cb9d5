/*
 * Option when removing previews from an item: None, or DeletePreviewFiles as well.
 */
namespace Connecter.Model.Items
{
    public enum RemovePreviewsFromItemOptions
    {
        None,
        DeletePreviewFiles
    }
}
