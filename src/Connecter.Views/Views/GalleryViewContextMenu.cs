using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Context menu of the gallery where no tile is, over the gallery view model it is opened on
    /// (the menu's commands are the exported items view commands).
    /// </summary>
    internal class GalleryViewContextMenu
        : ContextMenuBase<IContextMenuViewModel<IGalleryViewModel>, IGalleryViewModel>
    {
        public GalleryViewContextMenu() : base("ItemsViewContextMenuViewModel")
        {
        }
    }
}
