/*
 * Abstract base for checkable repository context-menu commands. Derived classes report a checkable
 * status and execute against the repository selection context.
 */
namespace Connecter.Model.Repositories
{
    public abstract class CheckableRepositoriesContextMenuCommandBase :
        CheckableCommandBase,
        ICheckableRepositoriesContextMenuCommand
    {
        public abstract CheckableCommandStatus GetStatus(
            RepositoriesContextMenuCommandContext ctx);

        public abstract void Execute(
            RepositoriesContextMenuCommandContext ctx);
    }
}
