/*
 * Single-selection tag command: it is offered only when exactly one tag view is in the context,
 * and it asks that view to add a new subtag.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ITagsContextMenuCommand))]
    class CreateNewSubtagTagsContextMenuCommand : TagsContextMenuCommandBase
    {
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.CreateNewSubtagTags;

        public override CommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            // Count() is compared with 1, so zero views and multi-selections alike return
            // NotAvailable.
            if ( ctx.TagViews.Count() != 1 ) return CommandStatus.NotAvailable;

            return new CommandStatus( "Create New Subtag" );
        }

        public override void Execute( TagsContextMenuCommandContext ctx )
        {
            // This guard is separate from GetStatus, since First() on an empty sequence would
            // throw InvalidOperationException.
            if ( !ctx.TagViews.Any() ) return;

            var node = ctx.TagViews.First();
            node.AddNewSubtag();
        }
    }
}
