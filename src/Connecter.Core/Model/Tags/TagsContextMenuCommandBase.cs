/*
 * Abstract base for tag context-menu commands. Derived classes supply a status check and an
 * execute step for the tag context.
 */
namespace Connecter.Model.Tags
{
    public abstract class TagsContextMenuCommandBase :
        CommonCommandBase,
        ITagsContextMenuCommand
    {
        public abstract CommandStatus GetStatus(
            TagsContextMenuCommandContext ctx);

        public abstract void Execute(
            TagsContextMenuCommandContext ctx);
    }
}
