namespace Connecter.Model
{
    using TagsCommandContext = Connecter.Model.Tags.TagsContextMenuCommandContext;

    /// <summary>
    /// A command of the tags context menu.
    /// </summary>
    public interface ITagsContextMenuCommand : ICommand<TagsCommandContext>
    {
    }

    /// <summary>
    /// A command of the tags context menu that shows a check mark.
    /// </summary>
    public interface ICheckableTagsContextMenuCommand : ICheckableCommand<TagsCommandContext>
    {
    }

    /// <summary>
    /// A group (submenu) of commands of the tags context menu.
    /// </summary>
    public interface ITagsContextMenuCommandGroup : ICommandGroup<TagsCommandContext>
    {
    }
}
