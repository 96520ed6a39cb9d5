using System.Collections.Generic;
using Ixsavo;

namespace Ixsavo.Model.Repositories
{
    /// <summary>
    /// Besides the command-related generic types, this service exposes its commands grouped into
    /// sections.
    /// </summary>
    public interface IRepositoriesContextMenuService : IContextMenuService<IRepositoriesContextMenuCommand, ICheckableRepositoriesContextMenuCommand, IRepositoriesContextMenuCommandGroup>
    {
        IReadOnlyList<CommandSection<ICommonCommand>> Sections { get; }
    }
}
