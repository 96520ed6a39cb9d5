/*
 * Context-menu command for tags, exported through MEF as a shared ITagsContextMenuCommand, that
 * offers "Change Color" and hands the selected tags to the tags application service.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ITagsContextMenuCommand))]
    class ChangeColorTagsContextMenuCommand : TagsContextMenuCommandBase
    {
        private readonly ITagsApplicationService mTagsApplicationService;

        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;

        public override double OrderingPriority => TagsContextMenuCommandOrdering.ChangeColorTags;

        [ImportingConstructor]
        public ChangeColorTagsContextMenuCommand( ITagsApplicationService tagsApplicationService )
        {
            mTagsApplicationService = tagsApplicationService;
        }

        public override CommandStatus GetStatus( TagsContextMenuCommandContext ctx )
        {
            // Any selection of one or more views enables the item. An empty context yields
            // NotAvailable.
            if ( ctx.TagViews.Any() ) return CommandStatus.Enabled( "Change Color" );

            return CommandStatus.NotAvailable;
        }

        public override void Execute( TagsContextMenuCommandContext ctx )
        {
            // Passes ctx.GetTags(), the model tags, rather than the TagViews themselves.
            mTagsApplicationService.ChangeColorAsync( ctx.GetTags() );
        }
    }
}
