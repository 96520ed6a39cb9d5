/*
 * A context menu for tag tree nodes whose behaviour all comes from the generic base class.
 */
using Connecter.UI;
using Connecter.ViewModels.Tags;
using Connecter.ViewModels;

namespace Connecter.Views
{
    internal class TagTreeViewItemContextMenu
        : ContextMenuBase<ITagTreeNodeContextMenuViewModel, ITagTreeNodeView>
    {
        /// <summary>
        /// Passes the base a fixed view model name.
        /// </summary>
        public TagTreeViewItemContextMenu () : base("TagTreeNodeContextMenuViewModel")
        {
        }
    }
}
