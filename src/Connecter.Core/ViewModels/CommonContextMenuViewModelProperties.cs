/*
 * Holds the context menu property names as string constants, so callers share one spelling.
 */
namespace Connecter.ViewModels
{
    public static class CommonContextMenuViewModelProperties
    {
        public const string CanShowContextMenu = "CanShowContextMenu";
        public const string IsContextMenuOpened = "IsContextMenuOpened";
    }
}
