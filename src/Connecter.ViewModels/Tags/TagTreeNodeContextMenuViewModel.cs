/*
 * Context menu view model for a tag tree node. It takes its command sections from the tags context
 * menu service and builds a command context holding the tags that the menu's commands should act
 * on.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.Tags;
using System.Linq;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.ViewModels.Tags
{
    /// <summary>
    /// NonShared creation gives each import its own instance, so no menu state is shared between
    /// nodes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("TagTreeNodeContextMenuViewModel")]
    internal class TagTreeNodeContextMenuViewModel : ContextMenuWithCommandsViewModelBase<ITagTreeNodeView, TagsContextMenuCommandContext>,
                                                     ITagTreeNodeContextMenuViewModel
    {
        [ImportingConstructor]
        public TagTreeNodeContextMenuViewModel(IDispatcherService dispatcherService, ITagsContextMenuService tagsContextMenuService)
            : base(dispatcherService, tagsContextMenuService.Sections)
        {
        }


        protected override TagsContextMenuCommandContext CreateContext(ITagTreeNodeView target)
        {
            // If the node that opened the menu is part of the selection, the commands act on the
            // whole selection; otherwise they act on that node alone. For example, with three tags
            // selected, opening the menu on a fourth, unselected tag gives a context holding only
            // that fourth tag.
            IEnumerable<ITagTreeNodeView> selectedTags = target.TreeView.SelectedTags.Contains(target)
                                                         ? target.TreeView.SelectedTags
                                                         : new[] { target };

            return new TagsContextMenuCommandContext(selectedTags);
        }
    }
}
