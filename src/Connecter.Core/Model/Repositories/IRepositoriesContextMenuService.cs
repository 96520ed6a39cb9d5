/*
 * Repository context menu service built on the generic context menu service, with repository
 * commands, checkable commands and groups, plus read-only sections of common commands.
 */
using System.Collections.Generic;
using Connecter;

namespace Connecter.Model.Repositories
{
    public interface IRepositoriesContextMenuService : IContextMenuService<IRepositoriesContextMenuCommand, ICheckableRepositoriesContextMenuCommand, IRepositoriesContextMenuCommandGroup>
    {
        IReadOnlyList<CommandSection<ICommonCommand>> Sections { get; }
    }
}
