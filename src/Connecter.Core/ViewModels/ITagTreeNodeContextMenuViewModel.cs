namespace Connecter.ViewModels
{
    using Connecter.UI;

    /// <summary>
    /// View model for the tag tree node context menu in the UI.
    /// </summary>
    public interface ITagTreeNodeContextMenuViewModel
    {
        /// <summary>
        /// Called when the context menu has been opened.
        /// </summary>
        /// <param name="target">The target of the tree node view.</param>
        void ContextMenuOpened(ITagTreeNodeView target);

        /// <summary>
        /// Called when the context menu has been closed.
        /// </summary>
        /// <param name="target">The target of the tree node view.</param>
        void ContextMenuClosed(ITagTreeNodeView target);
    }
}
