/*
 * Generates preview images for each given asset through the Revit families manager. It then copies
 * each image next to the asset's file and registers the copies as custom previews of that asset.
 * All generated output goes into one random temp directory, taken once per Execute call and
 * deleted in the finally block after the loop. A failure on one asset is reported by popup and
 * does not stop the remaining assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
    internal class GenerateRfaAssetCustomPreviewsAction
    {
        readonly IFileSystem mFileSystem;
        readonly ISettingsManager mSettingsManager;
        readonly IItemPreviewsManager mItemPreviewsManager;
        readonly IRevitFamiliesManager mRevitFamiliesManager;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        readonly IEnumerable<IBaseItem> mAssets;

        public GenerateRfaAssetCustomPreviewsAction(IFileSystem fileSystem, ISettingsManager settingsManager, IItemPreviewsManager itemsPreviewsManager, IRevitFamiliesManager revitFamiliesManager, IPopupNotificationsQueue popupNotificationsQueue, IEnumerable<IBaseItem> assets)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mItemPreviewsManager = itemsPreviewsManager;
            mRevitFamiliesManager = revitFamiliesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mAssets = assets;
        }

        /// <summary>
        /// Because the method is async void, the caller gets nothing to await and cannot see when
        /// it completes. Errors for each asset are caught inside the loop and show up only as log
        /// entries and notifications.
        /// </summary>
        public async void Execute()
        {
            var tempDataDirectory = mSettingsManager.GetRandomTempDataDirectory();
            try
            {
                foreach (var asset in mAssets)
                {
                    try
                    {
                        var generateResult = await mRevitFamiliesManager.GenerateFamilyPreviewsAsync(asset.FilePath, tempDataDirectory, ServiceMode.Database, CancellationToken.None).ConfigureAwait(false);
                        // An unsuccessful result shows an error popup and moves on to the next
                        // asset without touching that asset's previews.
                        if (!generateResult.IsSuccessful)
                        {
                            mPopupNotificationsQueue.PushNotificationWithIcon("Error while changing preview", "MessageDialogErrorIconGeometry");
                            continue;
                        }
                        // Previews are copied out of the temp directory before they are
                        // registered, because the temp directory is deleted once the loop ends.
                        var previewFilePaths = MovePreviewsToItemDirectory(asset, generateResult.PreviewPaths);
                        await mItemPreviewsManager.AddCustomImagePreviewsAsync(asset, previewFilePaths, ImageStorageMode.RelativePath, HidePreviewsOptions.HidePreviewsOnDisk, CustomPreviewInsertPosition.AfterCurrentPreview).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while adding custom rfa file previews");
                        mPopupNotificationsQueue.PushUnexpectedErrorOccured();
                    }
                }
            }
            finally
            {
                mFileSystem.DeleteDirectoryAsync(tempDataDirectory);
            }
        }

        IEnumerable<FilePath> MovePreviewsToItemDirectory(IBaseItem asset, IEnumerable<FilePath> previewPaths)
        {
            return previewPaths.Select(p => MovePreviewToItemDirectory(asset, p)).ToArray();
        }

        FilePath MovePreviewToItemDirectory(IBaseItem asset, FilePath previewFilePath)
        {
            // The target is the asset's file name with a .png extension, in the asset's own
            // folder; for example, Door.rfa gives Door.png. Every preview of the asset starts from
            // this same name before it goes through GetNextAvailableFilePath.
            var filePath = asset.FilePath.DirectoryPath.GetFilePath(string.Format("{0}.png", asset.FileName.NameWithoutExtension));
            filePath = mFileSystem.GetNextAvailableFilePath(filePath);
            mFileSystem.CopyFile(previewFilePath, filePath, true);
            return filePath;
        }
    }
}
