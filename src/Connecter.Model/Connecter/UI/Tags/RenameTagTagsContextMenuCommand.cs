/*
 * Rename command for tags: it is offered only for exactly one selected tag view, which it switches
 * into rename mode.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ITagsContextMenuCommand))]
    class RenameTagTagsContextMenuCommand : TagsContextMenuCommandBase
    {
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.RenameTagTags;

        public override CommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            // Zero or several views give NotAvailable, so this command never renames a
            // multi-selection.
            if ( ctx.TagViews.Count() != 1 ) return CommandStatus.NotAvailable;

            return new CommandStatus( "Rename" );
        }

        public override void Execute( TagsContextMenuCommandContext ctx )
        {
            // Kept even though GetStatus requires one view, because First() throws on an empty
            // sequence.
            if ( !ctx.TagViews.Any() ) return;

            var node = ctx.TagViews.First();
            node.EnterRenameMode();
        }
    }
}
