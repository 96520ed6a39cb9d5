/*
 * Lets the user add custom preview images to the item shown in the lightbox, either by choosing
 * files in a dialog or by dropping files onto the lightbox. Both routes send a set of image paths
 * to the image previews application service, which appends them after the item's existing
 * previews. The item type system decides whether the current item accepts previews at all. The
 * previews manager decides, by file extension, which files count as usable images. IsExecuting and
 * IsProcessingDrop are raised for the duration of the work and reset in finally blocks, so they
 * are cleared even when a step throws.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Model;

namespace Connecter.ViewModels.Lightbox
{
    /// <summary>
    /// Lightbox command that attaches user-chosen image files to the current item as custom
    /// previews.
    /// </summary>
    internal class AddCustomPreviewVIewModelCommand : LightboxItemsCommandBase
    {
        /// <summary>
        /// Used to ask whether the current item's type supports previews.
        /// </summary>
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        /// <summary>
        /// Supplies the supported image formats for the dialog filter and the per-extension check
        /// for dropped files.
        /// </summary>
        private readonly IItemPreviewsManager mItemPreviewsManager;
        /// <summary>
        /// Performs the actual attachment of preview images to the item.
        /// </summary>
        private readonly Model.Items.IImagePreviewsApplicationService mImagePreviewsApplicationService;

        public AddCustomPreviewVIewModelCommand(LightboxViewModel lightboxViewModel, IItemTypeSystem itemTypeSystem, IFileBrowserDialog fileBrowserDialog,
            IItemPreviewsManager itemPreviewsManager, Model.Items.IImagePreviewsApplicationService imagePreviewsApplicationService)
            : base("Add Custom Preview", IconConfigurations.AddCustomPreviews, lightboxViewModel)
        {
            this.mTypeSystem = itemTypeSystem; 
            this.mFileBrowserDialog = fileBrowserDialog;
            this.mItemPreviewsManager = itemPreviewsManager;
            this.mImagePreviewsApplicationService = imagePreviewsApplicationService;
        }

        protected override async void ExecuteCommand()
        {
            IsExecuting = true;
            try
            {
                // The item is read when the command runs, so the previews go to whatever item the
                // lightbox shows at that moment.
                var item = mLightboxViewModel.Context.Item;
                var options = new FileBrowserDialogOptions("select images to add");
                options.CanSelectMultipleFiles = true;
                // The dialog opens in the item's own folder, and its filter lists only formats the
                // previews manager supports.
                options.InitialDirectory = item.DirectoryPath;
                options.Filter = new DialogFilesFilter("Image files", mItemPreviewsManager.SupportedImageFormats);
                var dialogResult = await mFileBrowserDialog.ShowDialogAsync(options);
                // Cancelling the dialog returns here, and the finally block still clears
                // IsExecuting.
                if (dialogResult.UserChoice != DialogUserChoice.Ok)
                    return;
                // CustomPreviewInsertPosition.Last places the new previews after any previews the
                // item already has.
                var addPreviewParams = new AddImagePreviewsToItemsParams(item, dialogResult.FilePaths, CustomPreviewInsertPosition.Last);
                await mImagePreviewsApplicationService.AddImagePreviewsAsync(addPreviewParams);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Offered only when there is an item and its type supports previews. The null check runs
        /// first so GetItemType is never called with a null item.
        /// </summary>
        protected override bool SupportsContext(LightboxContext context)
            => context.Item != null && mTypeSystem.GetItemType(context.Item).SupportsPreviews(context.Item);

        /// <summary>
        /// Entering drop mode and completing the drop use the same check, so a drop accepted at
        /// hover time is still accepted on release unless the context changed.
        /// </summary>
        protected override bool CanEnterDropMode(DataObject data)
        {
            return this.CanAddPreviewsFromDataObject(data);
        }

        protected override bool CanCompleteDrop(DataObject data)
        {
            return this.CanAddPreviewsFromDataObject(data);
        }

        /// <summary>
        /// Only files whose extension the previews manager supports are kept. For example, dropping
        /// a .txt and a .png adds just the .png if that format is supported.
        /// </summary>
        protected override async void CompleteDropAction(DataObject data)
        {
            IsProcessingDrop = true;
            try
            {
                var item = mLightboxViewModel.Context.Item;
                var imagesPaths = data.GetFileDropList().Cast<string>().Where(path => this.CanUseImageFileForCustomPreview(path));
                var filteredImagesPaths = imagesPaths.ToFilePaths();
                // When nothing usable remains, no call is made to the service.
                if (filteredImagesPaths.Any())
                    await this.AddImagePreviewsAsync(item, filteredImagesPaths);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsProcessingDrop = false;
            }
        }

        /// <summary>
        /// True only if there is an item, its type supports previews, and the drop holds at least
        /// one usable image file. The checks short-circuit in that order.
        /// </summary>
        private bool CanAddPreviewsFromDataObject(DataObject data)
        {
            IBaseItem item = mLightboxViewModel.Context.Item;

            return item != null
                && mTypeSystem.GetItemType(item).SupportsPreviews(item)
                && this.ContainsSupportedImagesForPreviewsInFilesDropList(data);
        }

        /// <summary>
        /// Called from the drop path, so IsExecuting is raised here inside the span where
        /// IsProcessingDrop is already set.
        /// </summary>
        private async Task AddImagePreviewsAsync(IBaseItem item, IEnumerable<FilePath> imageFilePaths)
        {
            IsExecuting = true;
            
            try
            {
                var addPreviewParams = new AddImagePreviewsToItemsParams(item, imageFilePaths, CustomPreviewInsertPosition.Last);
                await mImagePreviewsApplicationService.AddImagePreviewsAsync(addPreviewParams);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Decided from the file extension alone. The file's content is not inspected.
        /// </summary>
        private bool CanUseImageFileForCustomPreview(string imageFullPath)
            => mItemPreviewsManager.IsImageFormatSupported(FileExtension.FromPath(imageFullPath));

        private bool ContainsSupportedImagesForPreviewsInFilesDropList(DataObject data)
        {
            // A null data object or one without a file drop list is rejected before the list is
            // read.
            if (data == null)
                return false;
            if (!data.ContainsFileDropList())
                return false;
            StringCollection dropList = data.GetFileDropList();
            // Any returns true as soon as one path passes, so mixed drops are accepted and
            // filtered later in CompleteDropAction.
            return dropList.Cast<string>().Any(path => this.CanUseImageFileForCustomPreview(path));
        }
    }
}
