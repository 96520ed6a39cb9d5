/*
 * Shared MEF service that gathers every exported plain and checkable tag context-menu command into
 * one registry. It exposes the registry's sections through the tags context-menu service
 * interface.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.Services;

namespace Connecter.UI.Tags
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (Connecter.Model.Tags.ITagsContextMenuService))]
    class TagsContextMenuService : ContextMenuCommandsRegistry<ITagsContextMenuCommand, ICheckableTagsContextMenuCommand, ITagsContextMenuCommandGroup, TagsContextMenuCommandContext>, Connecter.Model.Tags.ITagsContextMenuService
    {
        [ImportingConstructor]
        public TagsContextMenuService( IDispatcherService dispatcherService,
            [ImportMany] IEnumerable<ITagsContextMenuCommand> contextMenuCommands,
            [ImportMany] IEnumerable<ICheckableTagsContextMenuCommand> checkableContextMenuCommands )
            : base( dispatcherService )
        {
            // Cast gives both sequences the common element type ICommonCommand so that Concat can
            // join them. A plain command that does not implement it throws InvalidCastException on
            // enumeration.
            var commands = contextMenuCommands.Cast<ICommonCommand>()
                                             .Concat( checkableContextMenuCommands );
            RegisterCommands( commands );
        }

        /// <summary>
        /// Explicit implementation that forwards the base registry's Sections.
        /// </summary>
        IReadOnlyList<CommandSection<ICommonCommand>> Connecter.Model.Tags.ITagsContextMenuService.Sections => Sections;
    }
}
