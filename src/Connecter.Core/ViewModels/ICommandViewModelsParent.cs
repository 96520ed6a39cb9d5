namespace Connecter.ViewModels
{
    /// <summary>
    /// Lets command groups tell their parent that a group's menu opened, and ask it to close the
    /// context menu.
    /// </summary>
    public interface ICommandViewModelsParent<TCommandContext> where TCommandContext : class
    {
        void GroupCommandsMenuOpened(CommandGroupViewModel<TCommandContext> commandGroupViewModel);
        void CloseContextMenu();
    }
}
