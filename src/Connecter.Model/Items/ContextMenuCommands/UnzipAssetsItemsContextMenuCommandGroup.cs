/*
 * Groups the three archive extraction commands under one exported, shared menu entry titled
 * Extract Assets. The constructor builds the children with the same archives service it keeps for
 * its own status check. The first two children are UnzipToCurrentFolder variants that differ only
 * in whether each archive gets its own subfolder, and UnzipAssets comes last.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items.ContextMenuCommands
{
    [Export(typeof(IItemsContextMenuCommandGroup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class UnzipAssetsItemsContextMenuCommandGroup : IItemsContextMenuCommandGroup
    {
        readonly IArchivesApplicationService mArchivesApplicationService;

        public string ID => GetType().Name;

        /// <summary>
        /// Uses the lowest possible double value as its ordering priority.
        /// </summary>
        public double OrderingPriority => double.MinValue;

        public ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ArchiveOperations;
        public IEnumerable<IItemsContextMenuCommand> ContextMenuCommands { get; private set; }

        [ImportingConstructor]
        public UnzipAssetsItemsContextMenuCommandGroup(IArchivesApplicationService archivesApplicationService)
        {            
            ContextMenuCommands = new IItemsContextMenuCommand[] {
                new UnzipToCurrentFolder(archivesApplicationService, "Extract to Same Folder", false),
                new UnzipToCurrentFolder(archivesApplicationService, "Extract to a Separate Folder", true),
                new UnzipAssets(archivesApplicationService),                
            };

            // The children above receive the parameter directly, so they do not depend on this
            // field being set first.
            mArchivesApplicationService = archivesApplicationService;
        }

        public CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {

            // Uses the same predicate as each child command, so the group is enabled exactly when
            // its children are; an empty selection also passes.
            if (ctx.SelectedItems.All(r => mArchivesApplicationService.SupportsFormat(r.Result.Extension)))
            {
                return CommandStatus.Enabled("Extract Assets");
            }

            return CommandStatus.NotAvailable;
        }       
    }
}
