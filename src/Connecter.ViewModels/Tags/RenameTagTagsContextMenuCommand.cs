/*
 * Context-menu command that puts the one selected tag view into rename mode; with zero or several
 * selected it reports not available.
 */
using System.Linq;
using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.UI;

namespace Connecter.ViewModels.Tags
{
    internal class RenameTagTagsContextMenuCommand : CommonCommandBase, ICommand<TagsViewContextMenuCommandContext>
    {
        private const string Title = "Rename";
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;
        public override double OrderingPriority => TagsContextMenuCommandOrdering.RenameTagTags;

        public CommandStatus GetStatus(TagsViewContextMenuCommandContext ctx)
        {
            return ctx.TagViews.Count() == 1
                ? new CommandStatus(Title)
                : CommandStatus.NotAvailable;
        }

        public void Execute(TagsViewContextMenuCommandContext ctx)
        {
            // Guards against an empty selection; if several were passed, only the first enters
            // rename mode.
            if (ctx.TagViews.Any())
            {
                ctx.TagViews.First().EnterRenameMode();
            }
        }
    }
}
