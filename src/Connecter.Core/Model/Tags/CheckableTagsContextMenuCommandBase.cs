/*
 * Abstract base for checkable tag context-menu commands. Derived classes supply a checkable status
 * and an execute step for the tag context.
 */
namespace Connecter.Model.Tags
{
    public abstract class CheckableTagsContextMenuCommandBase :
        CheckableCommandBase,
        ICheckableTagsContextMenuCommand
    {
        public abstract CheckableCommandStatus GetStatus(
            TagsContextMenuCommandContext ctx);

        public abstract void Execute(
            TagsContextMenuCommandContext ctx);
    }
}
