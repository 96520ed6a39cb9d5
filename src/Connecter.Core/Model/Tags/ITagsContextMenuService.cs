/*
 * Tag context menu service built on the generic context menu service, with tag commands, checkable
 * commands, groups and common-command sections.
 */
using System.Collections.Generic;
using Connecter;

namespace Connecter.Model.Tags
{
    public interface ITagsContextMenuService : IContextMenuService<ITagsContextMenuCommand, ICheckableTagsContextMenuCommand, ITagsContextMenuCommandGroup>
    {
        IReadOnlyList<CommandSection<ICommonCommand>> Sections { get; }
    }
}
