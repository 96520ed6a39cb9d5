/*
 * Tile for an item's file. It loads a full-size preview through the parent's previews generator
 * and shows either the bitmap or a friendly failure state. It also supplies single-item context
 * menu data combined with the parent's context-specific commands.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels.Items;

namespace Connecter.ViewModels.MultiImageViewer.Items
{
    internal class ImageViewModel : ImageViewModelBase, IMultiImageViewerImageItemViewModel
    {
        internal IBaseItem Item { get; private set; }
        private IPreviewsGenerator PreviewsGenerator => mParent.PreviewsGenerator;

        public ImageViewModel(
            MultiImageViewerViewModel parent,
            IBaseItem item)
            : base(parent)
        {
            Item = item;
            // The info panel starts with the item's file name and can be refreshed later through
            // RefresItemInfo.
            ItemInfoViewModel = ItemInfoViewModel.WithItemName(item.FileName.Value);
        }

        public ItemsContextMenuCommandsData CreateContext(ItemsContextMenuCommandExecutionContext executionContext)
        {
            return new ItemsContextMenuCommandsData(ItemsContextMenuCommandContext.ForSingleItem(Item, executionContext), mParent.ContextSpecificCommands);
        }

        public void RefresItemInfo()
        {
            ItemInfoViewModel.ShowInfo(Item.FileName.Value);
        }

        protected override async Task LoadImageAsync(CancellationToken cancellation)
        {
            // For unsupported formats the method returns with no image and no failure message. The
            // base still toggles IsLoading around the call.
            if (!mParent.PreviewsGenerator.IsImageFormatSupported(Item.Extension)) return;

            // The shared cancellation token stops this generation when the tile is disposed.
            var generationResult = await PreviewsGenerator.GenerateFullSizePreviewForAsync(Item.FilePath, cancellation);
            if (generationResult.IsSuccessful)
            {
                Image = generationResult.Bitmap;
            }
            else
            {
                LoadingImageFailed(generationResult.Status);
            }
        }
    }
}
