/*
 * Tile for one entry inside an archive. It loads a full-size preview of that entry through the
 * parent's previews generator. Unlike the item tile, it implements no context menu interface, so
 * it provides no context commands.
 */
using Connecter.Model;
using Connecter.ViewModels.Items;
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.Items;

namespace Connecter.ViewModels.MultiImageViewer.Items
{
    internal class ZipArchiveEntryImageViewModel : ImageViewModelBase
    {
        internal Connecter.ArchiveEntryPath ArchiveEntryPath { get; private set; }
        private IPreviewsGenerator PreviewsGenerator => mParent.PreviewsGenerator;

        public ZipArchiveEntryImageViewModel(
            MultiImageViewerViewModel parent,
            Connecter.ArchiveEntryPath archiveEntryPath)
            : base(parent)
        {
            ArchiveEntryPath = archiveEntryPath;
            ItemInfoViewModel = ItemInfoViewModel.WithItemName(ArchiveEntryPath.FileName.Value);
        }

        protected override async Task LoadImageAsync(CancellationToken cancellation)
        {
            // The supported-format check uses the entry's file extension. An unsupported entry
            // leaves the tile with no image and no failure message.
            if (!PreviewsGenerator.IsImageFormatSupported(ArchiveEntryPath.FileExtension)) return;

            var generationResult = await PreviewsGenerator.GenerateFullSizePreviewForAsync(ArchiveEntryPath, cancellation);
            if (generationResult.IsSuccessful)
            {
                Image = generationResult.Bitmap;
            }
            else
            {
                // A failed generation shows the friendly state for its status, using the same
                // mapping as file-based tiles.
                LoadingImageFailed(generationResult.Status);
            }
        }
    }
}
