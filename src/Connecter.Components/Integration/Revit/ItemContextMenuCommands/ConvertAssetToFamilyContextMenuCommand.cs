/*
 * Adds a context-menu command that merges two or more selected DXF, DWG or SKP items into one
 * Revit family file. GetStatus offers the command only when internal features are on and every
 * selected item has one of those formats. OnExecute filters the selection again and passes the
 * file paths to Convert. Convert asks for a family name, builds a free .rfa path in the first
 * asset's folder, runs the conversion and reports the outcome through popup notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit.ItemContextMenuCommands
{
    /// <summary>
    /// MEF finds this class through the export and builds it with the importing constructor below.
    /// </summary>
    [Export(typeof(IItemsContextMenuCommand))]
    class ConvertAssetToFamilyContextMenuCommand : ItemsContextMenuCommandBase
    {
        readonly IFileSystem mFileSystem;
        readonly ITextInputDialog mTextInputDialog;
        readonly IRevitFamiliesManager mRevitFilesManager;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        public override string ID => GetType().Name;

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.RevitConvertAsset;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ExternalOperations;

        [ImportingConstructor]
        public ConvertAssetToFamilyContextMenuCommand(IFileSystem fileSystem, ITextInputDialog textInputDialog, IRevitFamiliesManager revitFilesManager, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;
            mTextInputDialog = textInputDialog;
            mRevitFilesManager = revitFilesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
                return CommandStatus.NotAvailable;

            // At least two items are required, and one unsupported item hides the command; for
            // example, three DWG files plus one PDF give NotAvailable.
            if (ctx.SelectedItems.Count < 2 || ctx.EnumerateSelectedItems().Any(i => !CanExportItem(i)))
                return CommandStatus.NotAvailable;

            return CommandStatus.Enabled("Convert Assets to Family");
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Only items passing CanExportItem reach the conversion, and their paths keep
            // selection order, so the first one decides the output folder.
            var selectedItems = ctx.SelectedItems.Select(r => r.Result).Where(i => CanExportItem(i)).ToArray();
            var selectedItemFilePaths = selectedItems.Select(a => a.FilePath).ToArray();

            Convert(selectedItemFilePaths);
        }

        bool CanExportItem(IBaseItem item)
        {
            return item.IsDXFFile() || item.IsDWGFile() || item.IsSKPFile();
        }

        /// <summary>
        /// Because this is async void, OnExecute returns before the work ends, and exceptions
        /// cannot reach the caller; the catch block is where failures surface, as a popup plus a
        /// log entry.
        /// </summary>
        async void Convert(IEnumerable<FilePath> assetFilePaths)
        {
            try
            {
                var result =
                    await mTextInputDialog.ShowDialogAsync("Enter family name", TextInputMode.Normal).ConfigureAwait(false);

                // A null or empty name ends the command silently, with no conversion and no popup.
                if (result.Text.IsNullOrEmpty())
                    return;

                // For the name Chair, the target becomes Chair.rfa in the first asset's directory.
                var targetCompiledFamilyPath = assetFilePaths.First().DirectoryPath.GetFilePath(result.Text, FileExtensions.RFA);

                targetCompiledFamilyPath = mFileSystem.GetNextAvailableFilePath(targetCompiledFamilyPath);

                var resultConvertFamilyResultStatus = await mRevitFilesManager.ConvertAssetsToFamilyAsync(
                    targetCompiledFamilyPath, assetFilePaths).ConfigureAwait(false);

                ProcessResult(resultConvertFamilyResultStatus);
            }
            catch (Exception ex)
            {
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
                Log.Error(ex, "Error while converting asset to family");
            }
        }

        void ProcessResult(RevitActionResult result)
        {
            // Only Successful and Failed produce a popup; any other status ends quietly.
            switch (result.ActionStatus)
            {
                case RevitFileActionStatus.Successful:
                    mPopupNotificationsQueue.PushNotification("Asset converted successfully");
                    return;
                case RevitFileActionStatus.Failed:
                    if (result.Error.Message.IsNotNullOrEmpty())
                        mPopupNotificationsQueue.PushErrorNotification(result.Error.Message);
                    else
                        mPopupNotificationsQueue.PushUnexpectedErrorOccured();
                    break;
            }
        }
    }
}
