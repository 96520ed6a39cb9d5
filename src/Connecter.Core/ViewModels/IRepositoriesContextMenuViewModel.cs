namespace Connecter.ViewModels
{
    /// <summary>
    /// Context menu for nodes of the repositories tree; the target must be set before the menu
    /// shows commands.
    /// </summary>
    public interface IRepositoriesContextMenuViewModel
    {
        /// <summary>
        /// Sets the target of the context menu (e.g. the <see cref="TagRepositoryViewModel"/> the context menu is opened for).
        /// </summary>
        /// <param name="viewModel">The target of the context menu.</param>
        void SetTarget(IRepositoriesTreeNodeViewModel viewModel);
    }
}
