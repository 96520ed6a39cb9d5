/*
 * Packs the files of the selected, non-missing items into an archive through the archives
 * application service. The menu entry appears only when at least one such item exists, and its
 * label reads "Zip Asset" for a single target and "Zip Selection" otherwise.
 */
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items.ContextMenuCommands
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ZipAssets : ItemsContextMenuCommandBase
    {
        private readonly IArchivesApplicationService mArchivesApplicationService;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ArchiveOperations |
                                                                   ItemsContextMenuCommandType.ArchiveOperations;
        
        [ImportingConstructor]
        public ZipAssets(IArchivesApplicationService archivesApplicationService)
        {
            mArchivesApplicationService = archivesApplicationService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            return ctx.EnumerateAllNonMissingItems().Any() ? 
                CommandStatus.Enabled(ctx.TargetsSingleItem ? "Zip Asset" : "Zip Selection") : 
                CommandStatus.NotAvailable;
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Items whose files are missing are skipped, and the paths are materialized before the
            // awaited archive call; ConfigureAwait(false) lets the continuation run without
            // returning to the calling context.
            var filePaths = ctx.EnumerateAllNonMissingItems().Select(i => i.FilePath).ToArray();

            await mArchivesApplicationService.ArchiveAssetsAsync(filePaths).ConfigureAwait(false);
        }
    }
}
