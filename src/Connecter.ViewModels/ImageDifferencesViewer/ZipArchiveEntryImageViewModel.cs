/*
 * Image entry for the differences viewer that stands for a file inside an archive. Its item info
 * is built from the entry's file name. It loads its image through the parent's previews generator.
 */
using Connecter.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    internal class ZipArchiveEntryImageViewModel : ImageDifferencesImageViewModelBase
    {
        internal ArchiveEntryPath ArchiveEntryPath { get; private set; }

        private IPreviewsGenerator PreviewsGenerator
        {
            // Read through the parent on each access rather than kept in a field.
            get { return mParent.PreviewsGenerator; }
        }

        public ZipArchiveEntryImageViewModel(ImageDifferencesViewerViewModel parent, ArchiveEntryPath archiveEntryPath)
            : base(parent)
        {
            ArchiveEntryPath = archiveEntryPath;
            ItemInfoViewModel = Connecter.ViewModels.Items.ItemInfoViewModel.WithItemName(ArchiveEntryPath.FileName.Value);
        }

        protected async override Task LoadImageAsync(CancellationToken cancellation)
        {
            // An unsupported extension skips generation and leaves Image as it was.
            if (PreviewsGenerator.IsImageFormatSupported(ArchiveEntryPath.FileExtension))
            {
                GeneratePreviewResult fullSizePreview = await PreviewsGenerator.GenerateFullSizePreviewForAsync(ArchiveEntryPath, cancellation);
                // A failed preview also leaves Image unchanged, so nothing here reports the
                // failure.
                if (fullSizePreview.IsSuccessful)
                {
                    Image = fullSizePreview.Bitmap;
                }
            }
        }
    }
}
