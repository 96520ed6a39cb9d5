/*
 * Implements the image uploader interface without storing or sending anything. UploadAsync ignores
 * its arguments and returns a link picked at random from a fixed list of sample URLs, and
 * GetMetadataAsync returns ImageMetadata.Empty for any item and preview.
 */
using Connecter.Model.BusinessObjects;
using Dropbox.Api.Files;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;
using System;
using System.Collections.Generic;
using static Connecter.Serializers;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{

    internal class FixedLinksImageFilesUploader : IImageFilesUploader
    {
        #region Instance Fields

        /// <summary>
        /// Keys run from 0 to the list length minus one, so a random index in that range always
        /// finds an entry.
        /// </summary>
        private readonly Dictionary<int, string> mNumberLinkMap = null;

        private readonly Random mRandom = new Random();

        #endregion

        public FixedLinksImageFilesUploader()
        {
            string[] links =
            {
                 @"https://previews.example/samples/sample-01.jpg",
    @"https://previews.example/samples/sample-02.jpg",
    @"https://previews.example/samples/sample-03.jpg",
    @"https://previews.example/samples/sample-04.jpg",
    @"https://previews.example/samples/sample-05.jpg",
    @"https://previews.example/samples/sample-06.jpg",
    @"https://previews.example/samples/sample-07.jpg",
    @"https://previews.example/samples/sample-08.jpg",
    @"https://previews.example/samples/sample-09.jpg",
    @"https://previews.example/samples/sample-10.jpg",
    @"https://previews.example/samples/sample-11.jpg",
    @"https://previews.example/samples/sample-12.jpg",
    @"https://previews.example/samples/sample-13.jpg"
            };

            mNumberLinkMap = new Dictionary<int, string>();

            // Each key is the link's position in the array, here 0 through 12 for the 13 links.
            for (int i = 0; i < links.Length; ++i)
            {
                mNumberLinkMap.Add(i, links[i]);
            }
        }

        #region Public Methods

        public async Task<ImageMetadata> GetMetadataAsync(
            IBaseItem item,
            IItemPreview preview)
        {
            // The method has no await, so it completes synchronously and never returns null
            // metadata.
            return ImageMetadata.Empty;
        }

        public async Task<ImageFileContentLinks> UploadAsync(
            IBaseItem item,
            IItemPreview preview,
            BitmapSource thumbnail,
            BitmapSource fullSizeImage,
            ImageMetadata imageMetadata)
        {
            // Random.Next excludes its upper bound, so with 13 entries the key is 0 through 12.
            var thumbnailContentLink = mNumberLinkMap[mRandom.Next(0, mNumberLinkMap.Count)];
            // The same sample link is used for both the thumbnail and the full-size link.
            return new ImageFileContentLinks(thumbnailContentLink, thumbnailContentLink);
        }

        #endregion
    }
}
