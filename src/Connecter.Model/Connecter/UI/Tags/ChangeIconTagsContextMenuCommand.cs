/*
 * Tag context-menu command in the first group, exported as a shared MEF part, that enables "Change
 * Icon" for a non-empty selection and passes the tags to ChangeIconAsync.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ITagsContextMenuCommand))]
    class ChangeIconTagsContextMenuCommand : TagsContextMenuCommandBase
    {
        private readonly ITagsApplicationService mTagsApplicationService;

        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.ChangeIconTags;

        [ImportingConstructor]
        public ChangeIconTagsContextMenuCommand( ITagsApplicationService tagsApplicationService )
        {
            mTagsApplicationService = tagsApplicationService;
        }

        public override CommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            // No view in the context means NotAvailable. One view or many enable it with the same
            // label.
            if ( ctx.TagViews.Any() ) return CommandStatus.Enabled( "Change Icon" );

            return CommandStatus.NotAvailable;
        }

        public override void Execute( TagsContextMenuCommandContext ctx )
        {
            // Works on ctx.GetTags(), not on the views, so the whole result goes to the service in
            // one call.
            mTagsApplicationService.ChangeIconAsync( ctx.GetTags() );
        }
    }
}
