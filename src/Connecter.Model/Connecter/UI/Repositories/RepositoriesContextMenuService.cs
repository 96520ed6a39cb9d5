/*
 * Shared context-menu registry for the repositories view, exported once through MEF. Both kinds of
 * command, plain and checkable, are imported from the composition container, merged into a single
 * sequence and handed to the base registry. The base registry builds the sections that the
 * interface exposes.
 */
using Connecter.Model;
using Connecter.Model.Repositories;
using Connecter.Services;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.UI.Repositories
{
    [Export(typeof(IRepositoriesContextMenuService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RepositoriesContextMenuService : ContextMenuCommandsRegistry<IRepositoriesContextMenuCommand, ICheckableRepositoriesContextMenuCommand, IRepositoriesContextMenuCommandGroup, RepositoriesContextMenuCommandContext>, IRepositoriesContextMenuService
    {
        [ImportingConstructor]
        public RepositoriesContextMenuService(IDispatcherService dispatcherService, [ImportMany] IEnumerable<IRepositoriesContextMenuCommand> contextMenuCommands,
            [ImportMany] IEnumerable<ICheckableRepositoriesContextMenuCommand> checkableContextMenuCommands) : base(dispatcherService)
        {
            // The checkable commands are appended after the plain ones. An empty import on either
            // side only leaves that part of the sequence empty.
            var allCommands = contextMenuCommands.Cast<ICommonCommand>().Concat<ICommonCommand>(checkableContextMenuCommands);
            // Registration runs in the constructor, so the sections are ready as soon as MEF
            // delivers the shared instance.
            RegisterCommands(allCommands);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base registry's Sections, so the
        /// same list is visible through IRepositoriesContextMenuService.
        /// </summary>
        IReadOnlyList<CommandSection<ICommonCommand>> IRepositoriesContextMenuService.Sections
        {
            get
            {
                return Sections;
            }
        }
    }
}
