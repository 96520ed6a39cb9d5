/*
 * Represents one image in the image-differences viewer. The image comes either from a catalog
 * item, whose full-size preview is generated when the image is loaded, or from a bitmap that is
 * supplied ready-made. The lightbox settings and the preview generator are borrowed from the
 * parent viewer rather than held by this object.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Threading;
using Connecter.Common;
using Connecter.Components.Lightbox;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels.ImageDifferencesViewer;
using Connecter.ViewModels.MultiImageViewer;
using System.Windows;
using System.Collections.Immutable;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    internal class ImageDifferencesImageViewModel : ImageDifferencesImageViewModelBase, IMultiImageViewerImageItemViewModel
    {
        internal IBaseItem Item { get; private set; }

        /// <summary>
        /// This is read through the parent on each access, so a later change to the parent's
        /// options affects the next load.
        /// </summary>
        private ILightboxSettings LightboxSettings { get { return mParent.LightboxSettings; } }

        private IPreviewsGenerator PreviewsGenerator { get { return mParent.PreviewsGenerator; } }

        public ImageDifferencesImageViewModel(ImageDifferencesViewerViewModel parent, IBaseItem item)
            : base(parent)
        {
            Item = item;
        }

        /// <summary>
        /// Item stays unset here, since the bitmap is assigned directly instead of being generated.
        /// </summary>
        public ImageDifferencesImageViewModel(ImageDifferencesViewerViewModel parent, BitmapSource image)
            : base(parent)
        {
            Image = image;
        }

        public ItemsContextMenuCommandsData CreateContext(ItemsContextMenuCommandExecutionContext executionContext)
        {
            // The menu context covers only this item and adds the command set that the parent
            // viewer supplies.
            return new ItemsContextMenuCommandsData(ItemsContextMenuCommandContext.ForSingleItem(Item, executionContext), mParent.ContextSpecificCommands);
        }

        protected override async Task LoadImageAsync(CancellationToken cancellation)
        {
            // The file name is shown before any preview work, so it appears even when the format
            // is unsupported or generation fails.
            ItemInfoViewModel.ShowInfo(Item.FileName.Value);
                                    
            if (PreviewsGenerator.IsImageFormatSupported(Item.Extension))
            {    
                var result = await PreviewsGenerator.GenerateFullSizePreviewForAsync(Item.FilePath,
                    LightboxSettings.ImageGenerationOptions, cancellation);

                // A failed result leaves Image unchanged and raises nothing here.
                if (result.IsSuccessful)
                {
                    Image = result.Bitmap;
                }
            }
        }

        /// <summary>
        /// The value goes to Opacity as is, with no range check or scaling.
        /// </summary>
        internal void OpacityChanged(int opacity)
        {
            Opacity = opacity;
        }
    }
}
