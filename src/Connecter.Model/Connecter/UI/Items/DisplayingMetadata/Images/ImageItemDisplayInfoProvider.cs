/*
 * Builds the image-properties panel content for one item. Each provider starts from a shared
 * placeholder with zero values, then asks the image files manager for the item's image info. On
 * success it replaces DisplayInfo with the image keywords plus four formatted rows. The
 * constructor subscribes to change events on the item and on its file description, so a new file
 * path or any file description change starts the lookup again. OnDispose removes both handlers.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.ComponentModel;

namespace Connecter.UI.Items.DisplayingMetadata.Images
{
    internal class ImageItemDisplayInfoProvider : ItemDisplayInfoProviderBase
    {
        private readonly IImageFilesManager mImageFilesManager;
        private readonly IBaseItem mItem;
        /// <summary>
        /// Static and built once for all instances, with width and height 0, resolution 0 and bit
        /// depth 0. The panel therefore shows the same four rows before any info has loaded.
        /// </summary>
        private static readonly ItemDisplayInfo mEmtpyDisplayInfo = new ItemDisplayInfo(GetProperties(0, 0, 0f, 0f, 0));

        public ImageItemDisplayInfoProvider(IImageFilesManager imageFilesManager, IBaseItem item, CancellationToken cancellation)
            : base(mEmtpyDisplayInfo, cancellation)
        {
            mImageFilesManager = imageFilesManager;
            mItem = item;
            mItem.PropertyChanged += OnItemPropertyChangedEventHandler;
            mItem.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;
        }

        protected override async Task RunCoreAsync()
        {
            var result = await mImageFilesManager.GetImageFileInfoAsync(mItem, mCancellation).ConfigureAwait(false);

            // On failure DisplayInfo is left as it was, so the placeholder or the last successful
            // result stays on screen.
            if (result.IsSuccessful)
            {
                DisplayInfo = new ItemDisplayInfo(result.ImageFileInfo.Keywords, GetProperties(result.ImageFileInfo));
            }
        }

        private IEnumerable<ItemPropertyDisplayInfo> GetProperties(ImageInfo imageFileInfo)
        {
            return GetProperties(imageFileInfo.Width, imageFileInfo.Height, imageFileInfo.HorizontalResolution, imageFileInfo.VerticalResolution, imageFileInfo.BitsPerPixel);
        }

        /// <summary>
        /// Both the placeholder and the loaded info use this one method, so the rows always come in
        /// the same order: dimensions, aspect, resolution, bit depth. For example, width 1920 and
        /// height 1080 give "Dimensions 1920 x 1080 px".
        /// </summary>
        private static IEnumerable<ItemPropertyDisplayInfo> GetProperties(int width, int height, float dpiX, float dpiY, int bpp)
        {
            return new[]
            {
                ItemPropertyDisplayInfo.CreateFormatted("Dimensions {0} x {1} px", width, height),
                ItemPropertyDisplayInfo.CreateFormatted("Image aspect: {0}", AspectRatio.FromImageWidthAndHeight(width, height)),
                ItemPropertyDisplayInfo.CreateFormatted("Resolution: {0} x {1} dpi", dpiX, dpiY),
                ItemPropertyDisplayInfo.CreateFormatted("Bit depth: {0}", bpp)
            };
        }

        private void OnItemPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to FilePath triggers a reload; other item property changes are
            // ignored.
            if (e.PropertyName == nameof(IBaseItem.FilePath))
            {
                RunAsync();
            }
        }

        private void OnFileDescriptionPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reloads on any file description change, whatever the property name.
            RunAsync();
        }

        protected override void OnDispose()
        {
            mItem.PropertyChanged -= OnItemPropertyChangedEventHandler;
            mItem.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
        }
    }
}
