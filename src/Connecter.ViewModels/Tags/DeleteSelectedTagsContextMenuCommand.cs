/*
 * Context-menu command that deletes the selected tags; its status is the same for every context
 * because the status object is built once in the constructor.
 */
using System.Linq;
using Connecter.Model;
using Connecter.Model.Tags;

namespace Connecter.ViewModels.Tags
{
    internal class DeleteSelectedTagsContextMenuCommand : CommonCommandBase, ICommand<TagsViewContextMenuCommandContext>
    {
        private const string Title = "Delete";
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;
        public override double OrderingPriority => TagsContextMenuCommandOrdering.DeleteSelectedTags;
        private readonly CommandStatus mStatus;

        public DeleteSelectedTagsContextMenuCommand()
        {
            mStatus = new CommandStatus(Title);
        }

        public CommandStatus GetStatus(TagsViewContextMenuCommandContext ctx)
        {
            return mStatus;
        }

        public void Execute(TagsViewContextMenuCommandContext ctx)
        {
            if (!ctx.TagViews.Any())
                return;

            // A single tag view deletes itself; for several, the tree view of the first one
            // deletes the whole selection in one call, which relies on all of them belonging to
            // that tree.
            if (ctx.TagViews.Count() == 1)
            {
                ctx.TagViews.First().DeleteTag();
            }
            else
            {
                var firstCtx = ctx.TagViews.First();
                var tree = firstCtx.TreeView;
                tree.DeleteTags(ctx.TagViews);
            }
        }
    }
}
