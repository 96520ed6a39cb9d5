/*
 * Packs a folder of exported Unreal assets into one CUAP file in the destination folder.
 * ExecuteAsync writes a manifest into the source folder and removes any old package at the target
 * path. It then rewrites previews as PNG and zips the whole source folder. Next it asks
 * EnsureAssetDirectoryIsContainedAction about the destination folder, and only on Success copies
 * the previews next to the packaged item and registers them. Any exception is logged and shown as
 * a popup, and the source folder is deleted in every case, so all its contents must be used before
 * ExecuteAsync returns.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Integration;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.UnrealEngine
{
    using sybelio.IO;
    using sybelio.Diagnostics;
    using Connecter;

    internal class PckageAssetAction
    {

        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        /// <summary>
        /// Created here rather than injected; it writes the manifest through the same file system.
        /// </summary>
        private readonly UAssetPackageMetadataService mPackageMetadataService;
        private readonly PckageAssetActionParams mParams;
        /// <summary>
        /// Supplies the source folder layout used throughout: its root, the manifest path and the
        /// previews folder.
        /// </summary>
        private readonly UAssetFolderPackage mFolderPackage;

        public PckageAssetAction(IFileSystem fileSystem,
            IItemsManager itemsManager,
            IItemPreviewsManager itemPreviewsManager,
            IMessageDialog messageDialog,
            ICurrentStateService currentStateService,
            IRepositoriesManager repositoriesManager,
            IPopupNotificationsQueue popupNotificationsQueue,
            PckageAssetActionParams prms)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mItemPreviewsManager = itemPreviewsManager;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mPackageMetadataService = new UAssetPackageMetadataService(fileSystem);
            mParams = prms;
            mFolderPackage = new UAssetFolderPackage(mParams.SrcDirectoryPath);
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // The package is named after the first exported asset. An empty ExportedAssets
                // makes First throw InvalidOperationException, which ends in the catch below.
                var packageFileName = FileName.Create(mParams.ExportedAssets.First().Name, FileExtensions.CUAP);
                var packageFilePath = mParams.DestDirectoryPath.GetFilePath(packageFileName);

                // The manifest and the PNG previews must exist in the source folder before
                // CreatePackage, because the zip takes the folder as it stands.
                await CreateManifestAsync().ConfigureAwait(false);

                DeletePackageIfExists(packageFilePath);
                ConvertPreviewsToPng();
                CreatePackage(packageFilePath);

                // Previews are attached only when this returns Success; any other result leaves
                // the package without custom previews.
                var ensureAssetDirectoryResult = await EnsureDirectoryIsContainedAsync(packageFilePath.DirectoryPath).ConfigureAwait(false);
                if (ensureAssetDirectoryResult == EnsureAssetDirectoryResult.Success)
                {
                    // Need to get previews on a background thread or UI will freeze, hence the ConfigureAwait
                    await AssignPreviewsIfAvailableAsync(packageFilePath).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while packaging assets");
                mPopupNotificationsQueue.PushErrorNotification("Exporting assets from Unreal Engine failed", "Unexpected error occured");
            }
            finally
            {
                // This runs after success or failure. By then the previews have already been
                // copied into the item folder, because the package only links to them.
                DeleteSourceDirectory();
            }
        }

        private async Task CreateManifestAsync()
        {
            var metadata = new UAssetsPackageMetadata(DateTime.UtcNow, mParams.ExportedAssets);
            await mPackageMetadataService.WriteMetadataToFileAsync(mFolderPackage.ManifestFilePath, metadata).ConfigureAwait(false);
        }

        private void DeletePackageIfExists(FilePath packageFilePath)
        {
            // make sure that we don't have any leftover packages.
            mFileSystem.DeleteFile(packageFilePath);
        }

        /// <summary>
        /// Each supported preview is rewritten as PNG, with trailing digits trimmed from its name,
        /// and the original is deleted, unless it already is that PNG. The delete sits outside the
        /// using block, so the read stream is already closed.
        /// </summary>
        private void ConvertPreviewsToPng()
        {
            foreach (var filePath in GetSupportedPreviewsFromFolder())
            {
                // Load to an image format so users can zip with other formats if necessary.
                using(var fs = mFileSystem.OpenFileStreamForReading(filePath))
                {
                    // The image is decoded while the stream is open; the stream closes at the end
                    // of the using block, before the original is deleted.
                    var bitmapSource = BitmapSourceFactory.FromStream(fs);
                    var destinationFilePath = filePath.ChangeExtension(FileExtensions.PNG);
                    // For example, "Thumb01.jpg" becomes "Thumb01.png" and then "Thumb.png".
                    destinationFilePath = destinationFilePath.ChangeFileName(destinationFilePath.FileName.TrimDigitsFromEnd());
                    // A PNG whose name has no trailing digits is already in place: it is kept as is.
                    if (destinationFilePath == filePath)
                        continue;

                    bitmapSource.Save(mFileSystem, destinationFilePath, BitmapSourceSaveFormat.Png);
                }

                // delete original file.
                mFileSystem.DeleteFile(filePath);
            }
        }

        /// <summary>
        /// The zip holds everything in the source folder, including the manifest and the converted
        /// previews.
        /// </summary>
        private void CreatePackage(FilePath packageFilePath)
        {
            mFileSystem.CreateZipFromDirectory(mFolderPackage.DirectoryPath, packageFilePath);
        }

        private async Task AssignPreviewsIfAvailableAsync(FilePath packageFilePath)
        {
            if (mFileSystem.DirectoryExists(mFolderPackage.PreviewsDirectoryPath))
            {
                // The items manager resolves the item that stands for the new package file; its
                // folder is where the previews are copied.
                var item = await mItemsManager.GetItemForAsync(packageFilePath).ConfigureAwait(false);
                await AssignPreviewsAsync(item).ConfigureAwait(false);
            }
        }

        private async Task AssignPreviewsAsync(IBaseItem item)
        {
            var previewsFilePath = CopyPreviewsToItemFolder(item);
            // With LinkOnly, the item points at the copies made in its own folder, which is why
            // they are copied out of the source folder first.
            await mItemPreviewsManager.AddCustomImagePreviewsAsync(item, previewsFilePath, ImageStorageMode.LinkOnly, HidePreviewsOptions.Default).ConfigureAwait(false);
        }

        private IEnumerable<FilePath> CopyPreviewsToItemFolder(IBaseItem item)
        {
            var destinationFilePaths = new List<FilePath>();
            // The list is filled eagerly, so every copy is made inside this method and not when
            // the caller enumerates the result.
            foreach (var filePath in GetSupportedPreviewsFromFolder())
            {
                var destinationFilePath = item.DirectoryPath.GetFilePath(filePath.FileName);
                // GetNextAvailableFilePath gives a free path when a file with that name is already
                // in the item folder, so nothing there is overwritten.
                destinationFilePath = mFileSystem.GetNextAvailableFilePath(destinationFilePath);
                mFileSystem.CopyFile(filePath, destinationFilePath);

                destinationFilePaths.Add(destinationFilePath);
            }

            return destinationFilePaths;
        }

        private IEnumerable<FilePath> GetSupportedPreviewsFromFolder()
        {
            // With no previews folder there is nothing to convert or copy, and both callers simply
            // loop zero times.
            if (!mFileSystem.DirectoryExists(mFolderPackage.PreviewsDirectoryPath))
            {
                return Enumerable.Empty<FilePath>();
            }

            // Only files directly in the previews folder are taken, and only those whose extension
            // the previews manager reports as a supported image format.
            return mFileSystem.EnumerateFilePaths(mFolderPackage.PreviewsDirectoryPath, "*", SearchOption.TopDirectoryOnly)
                              .Where(p => mItemPreviewsManager.IsImageFormatSupported(p.FileExtension));

        }

        private void DeleteSourceDirectory()
        {
            try
            {
                // The folder is deleted permanently rather than moved to the recycle bin.
                mFileSystem.DeleteDirectory(mFolderPackage.DirectoryPath.FullPath, moveToRecycleBin: false);
            }
            catch (Exception)
            {
                // If something goes wrong here, then this does not affect the user
                //User interaction is complete.  We're just cleaning up temp folder
                //files here.
            }
        }

        private async Task<EnsureAssetDirectoryResult> EnsureDirectoryIsContainedAsync(DirectoryPath assetDirectory)
        {
            // The dialog, state, repository and notification services are passed on, so any user
            // prompt or notification for the destination folder comes from that action.
            var ensureDirectroyIsContainedAction = new EnsureAssetDirectoryIsContainedAction(mMessageDialog,
                                                                                             mCurrentStateService,
                                                                                             mRepositoriesManager,
                                                                                             mPopupNotificationsQueue,
                                                                                             new EnsureAssetDirectoryIsContainedActionParams(assetDirectory));
            return await ensureDirectroyIsContainedAction.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
