/*
 * Context-menu command in the tags view's first group that offers a color change whenever at least
 * one tag view is selected. Execute builds a new ChangeTagColorViewAction from the injected tags
 * manager, dialog and mediator plus the context's tags, then runs it at once. A fresh action is
 * built on each call, so nothing carries over between invocations.
 */
using System.Linq;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.Services;

namespace Connecter.ViewModels.Tags
{
    internal class ChangeColorTagsContextMenuCommand : CommonCommandBase, ICommand<TagsViewContextMenuCommandContext>
    {
        private const string Title = "Change color";
        public override ElementType CommandType => TagsContxtMenuCommandTypes.Group1;
        public override double OrderingPriority => TagsContextMenuCommandOrdering.ChangeColorTags;
        private readonly ITagsManager mTagsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;

        public ChangeColorTagsContextMenuCommand(
            ITagsManager tagsManager,
            IMessageDialog messageDialog,
            IMessageMediator messageMediator)
        {
            mTagsManager = tagsManager;
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
        }

        public CommandStatus GetStatus(TagsViewContextMenuCommandContext ctx)
        {
            // Any selection, single or multiple, enables the item; an empty selection reports it
            // as not available.
            return ctx.TagViews.Any()
                ? CommandStatus.Enabled(Title)
                : CommandStatus.NotAvailable;
        }

        public void Execute(TagsViewContextMenuCommandContext ctx)
        {
            var action = new ChangeTagColorViewAction(
                mTagsManager,
                mMessageDialog,
                mMessageMediator,
                new ChangeTagColorViewActionParams(ctx.GetTags()));
            action.Execute();
        }
    }
}
