/*
 * Enumerates four corner positions for a context menu's arrow.
 */
namespace Connecter.Views
{
    public enum ContextMenuArrowPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
