using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Context menu for a folder of the repositories tree, typed to its menu view model and the
    /// folder node view model it is opened on (the menu's sections come from the repositories
    /// context menu service).
    /// </summary>
    internal class RepositoriesTreeViewItemContextMenu
        : ContextMenuBase<IRepositoriesContextMenuViewModel, IRepositoriesTreeNodeViewModel>
    {
        public RepositoriesTreeViewItemContextMenu() : base("RepositoriesContextMenuViewModel")
        {
        }
    }
}
