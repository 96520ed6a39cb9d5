/*
 * Abstract base for repository context-menu commands. Derived classes supply a status check and an
 * execute step for the selection context.
 */
namespace Connecter.Model.Repositories
{
    public abstract class RepositoriesContextMenuCommandBase :
        CommonCommandBase,
        IRepositoriesContextMenuCommand
    {
        public abstract CommandStatus GetStatus(
            RepositoriesContextMenuCommandContext ctx);

        public abstract void Execute(
            RepositoriesContextMenuCommandContext ctx);
    }
}
