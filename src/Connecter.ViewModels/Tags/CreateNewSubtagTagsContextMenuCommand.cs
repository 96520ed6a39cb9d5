/*
 * Context-menu command that starts adding a subtag under the selected tag view, offered only when
 * exactly one tag view is selected.
 */
using System.Linq;
using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.UI;

namespace Connecter.ViewModels.Tags
{
    internal class CreateNewSubtagTagsContextMenuCommand : CommonCommandBase, ICommand<TagsViewContextMenuCommandContext>
    {
        private const string Title = "Create new subtag";
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;
        public override double OrderingPriority => TagsContextMenuCommandOrdering.CreateNewSubtagTags;

        public CommandStatus GetStatus(TagsViewContextMenuCommandContext ctx)
        {
            return ctx.TagViews.Count() == 1
                ? new CommandStatus(Title)
                : CommandStatus.NotAvailable;
        }

        public void Execute(TagsViewContextMenuCommandContext ctx)
        {
            // The guard keeps Execute from throwing on an empty selection; with several, only the
            // first tag view gets the subtag.
            if (ctx.TagViews.Any())
            {
                ctx.TagViews.First().AddNewSubtag();
            }
        }
    }
}
