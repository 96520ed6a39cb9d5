/*
 * Adds a context-menu entry that extracts the selected package files into a folder the user picks.
 * GetStatus enables the entry only when every selected item is not flagged IsFileMissingInFS and
 * passes IsCuapFile. OnExecute first asks for a destination folder, then collects the file paths
 * of all selected items and passes them to UAssetPackageExtractor in a single call. Any exception
 * in that flow is logged and shown as an unexpected-error popup instead of escaping the async void
 * handler.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;

    [SuppressMessage("Sonar Code Smell", "S101:Rule \"Types should be named in PascalCase\"")]
    internal class ExtractAssetPakItemsContextMenuCommand : ItemsContextMenuCommandBase
    {
        public const String CommandID = "UneralEngine_ExtractAssetPak";

        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly UAssetPackageExtractor mPackageExtractor;

        public override String ID => CommandID;

        /// <summary>
        /// Differs from the active-project variant's priority of 1, which sets the order of the two
        /// entries in the menu.
        /// </summary>
        public override Double OrderingPriority => 2;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ExternalOperations;

        public ExtractAssetPakItemsContextMenuCommand(IFolderBrowserDialog folderBrowserDialog, IPopupNotificationsQueue popupNotificationsQueue, UAssetPackageExtractor packageExtractor)
        {
            mFolderBrowserDialog = folderBrowserDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mPackageExtractor = packageExtractor;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if(IsAvailableFor(ctx))
            {
                return CommandStatus.Enabled("Load in UE Project");
            }

            return CommandStatus.NotAvailable;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so the catch below is the only
        /// place its failures are handled.
        /// </summary>
        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                // ConfigureAwait(false) lets the steps after the dialog run off the calling
                // context.
                var destinationContentFolder = await mFolderBrowserDialog.BrowseForFolderAsync("Select content folder").ConfigureAwait(false);
                // Nothing is extracted and nothing is reported when the dialog result fails the
                // IsNotNullOrEmpty check.
                if(!destinationContentFolder.IsNotNullOrEmpty())
                {
                    return;
                }

                // The paths keep the selection order and are copied into an array before the
                // extractor runs.
                var packages = ctx.SelectedItems.Select(i => i.Result.FilePath).ToArray();
                await mPackageExtractor.ExtractAsync(destinationContentFolder, packages).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                // The log records the exception detail, while the user only sees a generic popup.
                Log.Error(ex, "Error while unpackaging assets");
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        private Boolean IsAvailableFor(ItemsContextMenuCommandContext ctx)
        {
            // All is true for an empty selection, so the entry is enabled when no items are
            // selected.
            return ctx.SelectedItems.All(i => !i.Result.IsFileMissingInFS && i.Result.IsCuapFile());
        }
    }
}
