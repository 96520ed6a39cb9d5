/*
 * Tag command that deletes the selected tag views through the first view's TreeView. Its status
 * never depends on the selection.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ITagsContextMenuCommand))]
    class DeleteSelectedTagsContextMenuCommand : TagsContextMenuCommandBase
    {
        /// <summary>
        /// One status instance is shared by all calls, so "Delete" is offered even when no view is
        /// selected.
        /// </summary>
        private static readonly CommandStatus mStatus = new CommandStatus( "Delete" );

        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.DeleteSelectedTags;
        
        public override CommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            return mStatus;
        }

        public override void Execute( TagsContextMenuCommandContext ctx )
        {
            if ( !ctx.TagViews.Any() ) return;

            // An empty context returns early. Otherwise only the first view's TreeView is used,
            // and it receives the whole TagViews sequence.
            var node = ctx.TagViews.First();
            var treeView = node.TreeView;
            treeView.DeleteTags( ctx.TagViews );
        }
    }
}
