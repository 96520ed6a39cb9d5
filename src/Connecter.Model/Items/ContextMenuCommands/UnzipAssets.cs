/*
 * Offers an extraction command for the selected archives. It passes all their paths to the
 * archives service in a single call and leaves the choice of destination to that service. The
 * command is enabled only when every selected item's extension is supported. Extraction errors are
 * logged and not shown to the user.
 */
using Connecter.Model;
using System.Linq;

namespace Connecter.Model.Items.ContextMenuCommands
{
    /// <summary>
    /// Unzip the selected assets
    /// </summary>
    /// <remarks>This command is available in the Extention of Items Context Menu.</remarks>
    internal class UnzipAssets : ItemsContextMenuCommandBase
    {
        readonly IArchivesApplicationService mArchivesApplicationService;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ArchiveOperations;

        public UnzipAssets(IArchivesApplicationService archivesApplicationService)
        {
            mArchivesApplicationService = archivesApplicationService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // All returns true for an empty sequence, so the command is also enabled when nothing
            // is selected.
            if (ctx.SelectedItems.All(r => mArchivesApplicationService.SupportsFormat(r.Result.Extension)))
            {
                return CommandStatus.Enabled("Extract to Folder");
            }
            return CommandStatus.NotAvailable;
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Missing items are skipped, and if none remain the service is never called.
            var filePathsToUnzip = ctx.EnumerateAllNonMissingItems().Select(i => i.FilePath).ToArray();
            if (filePathsToUnzip.Any())
            {
                try
                {
                    await mArchivesApplicationService.ExtractAsync(filePathsToUnzip).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while unzipping assets");
                }
            }
        }        
    }
}
