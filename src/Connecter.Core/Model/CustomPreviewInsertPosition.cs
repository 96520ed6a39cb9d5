/*
 * Position for a custom preview, either first or last.
 */
namespace Connecter.Model
{
    public enum CustomPreviewInsertPosition
    {
        First,
        Last
    }
}
