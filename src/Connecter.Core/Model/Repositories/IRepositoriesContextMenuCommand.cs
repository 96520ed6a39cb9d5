namespace Connecter.Model.Repositories
{
    /// <summary>
    /// A command of the repositories context menu.
    /// </summary>
    public interface IRepositoriesContextMenuCommand : ICommand<RepositoriesContextMenuCommandContext>
    {
    }

    /// <summary>
    /// A command of the repositories context menu that shows a check mark.
    /// </summary>
    public interface ICheckableRepositoriesContextMenuCommand : ICheckableCommand<RepositoriesContextMenuCommandContext>
    {
    }

    /// <summary>
    /// A group (submenu) of commands of the repositories context menu.
    /// </summary>
    public interface IRepositoriesContextMenuCommandGroup : ICommandGroup<RepositoriesContextMenuCommandContext>
    {
    }
}
