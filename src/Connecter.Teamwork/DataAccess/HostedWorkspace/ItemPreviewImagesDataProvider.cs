/*
 * Supplies preview images for hosted-workspace items, either reading them from the workspace's
 * PostgreSQL database or generating them from linked files. A preview counts as stored in the
 * database when LocalFileNameEnc is set; otherwise its FilePath is used. Full-size loads and hash
 * queries all go through one task factory limited to a single concurrent task, so they never
 * overlap. Thumbnails are derived from the full-size image.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using sybelio.Presentation.WPF.Media;
using System.Windows.Media.Imaging;
using System.Data.Entity;
using Npgsql;
using Connecter.Cryptography;
using Connecter.Model;
using Connecter.DataAccess;
using sybelio;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    internal class ItemPreviewImagesDataProvider : IItemPreviewImagesDataProvider
    {
        #region Data Members

        private readonly ISettingsManager mSettingsManager;
        private readonly IHostedTeamworkWorkspace mWorkspace;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        /// <summary>
        /// Built with concurrency level 1, so queued loads and queries run one at a time.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;

        /// <summary>
        /// Tolerance passed to IsCloseTo when judging whether a full-size image is already near the
        /// thumbnail size.
        /// </summary>
        private readonly int mThumbnailSizeThreshold = 2;

        #endregion

        #region Constructors

        public ItemPreviewImagesDataProvider(
            ISettingsManager settingsManager, 
            IPreviewsGenerator previewsGenerator,
            IHostedTeamworkWorkspace workspace)
        {
            mWorkspace = workspace;
            mSettingsManager = settingsManager;
            mPreviewsGenerator = previewsGenerator;
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        }

        #endregion

        #region Methods

        public ImageStorageType GetStorageType(ICustomImagePreview preview)
        {
            // A local file name marks an image stored in the database; without one the image is
            // an external file.
            if (!preview.LocalFileNameEnc.IsNullOrEmpty())
                return ImageStorageType.StoredInWorkspace;

            return ImageStorageType.LinkedFromFS;
        }

        /// <summary>
        /// Uses the same LocalFileNameEnc test as GetStorageType, so a StoredInWorkspace preview
        /// reports its LocalFileNameEnc and a LinkedFromFS one its full file path.
        /// </summary>
        public string GetStorageLocation(ICustomImagePreview preview)
        {
            if (!preview.LocalFileNameEnc.IsNullOrEmpty())
                return preview.LocalFileNameEnc;

            return preview.FilePath.FullPath;
        }

        /// <summary>
        /// Returns null when the full-size load yields null. With a max of 256, a preview recorded
        /// as 200x150 comes back unchanged, while one recorded as 1024x768 is resized unless a
        /// pixel dimension is close to 256.
        /// </summary>
        public async Task<BitmapSource> GetThumbnailAsync(ICustomImagePreview preview, CancellationToken cancellation)
        {
            var fullSize = await this.GetFullSizeImageAsync(preview, cancellation).ConfigureAwait(false);
            if (fullSize == null)
                return null;

            // The first check below uses the dimensions recorded on the preview, and the second
            // uses the decoded bitmap's pixel size.
            var max = mSettingsManager.ItemThumbnailsMaxSize;

            /* We won't resize the image, if the original one's is smaller than the thumbnails one */
            if (preview.Width < max && preview.Height < max)
                return fullSize;

            /* If the original one has a size that is close to the thumbnail max size, we won't resize it. */
            if (fullSize.PixelWidth.IsCloseTo(max, mThumbnailSizeThreshold) || fullSize.PixelHeight.IsCloseTo(max, mThumbnailSizeThreshold))
                return fullSize;

            return fullSize.Resize(mSettingsManager.ItemThumbnailsMaxSize);
        }

        public Task<BitmapSource> GetFullSizeImageAsync(ICustomImagePreview preview, ImageGenerationOptions imageGenerationOptions, CancellationToken cancellation)
        {
            // The whole load, including generation for linked files, occupies the single slot, so
            // a slow generation delays queued database reads.
            return mTaskFactory.Run(async () =>
            {
                if (preview.LocalFileNameEnc.IsNullOrEmpty())
                {
                    var generated = await mPreviewsGenerator.GenerateFullSizePreviewForAsync(preview.FilePath, imageGenerationOptions, cancellation).ConfigureAwait(false);
                    return generated.Bitmap;
                }

                /* Workaround, to make sure queries aren't run in parallel. */
                return GetPreviewFullSizeFromDb(preview);
            });
        }

        public Task<IEnumerable<MD5Hash>> GetStoredImagesHashesForItemAsync(IBaseItem item)
        {
            return mTaskFactory.StartNew<IEnumerable<MD5Hash>>(() =>
            {
                string[] imagesHashes = null;
                using (var context = new Connecter.Teamwork.DataAccess.HostedWorkspaceMainDatabaseContext(this.CreateConnection()))
                {
                    // ToArray runs the query while the context is open, and hashes are parsed only
                    // after it is disposed. An item with no stored images yields an empty
                    // sequence.
                    imagesHashes = context.Set<FullSizePreviewImage>()
                                                 .Where(i => i.Preview.Item.ID == item.ID)
                                                 .Select(i => i.ImageHash)
                                                 .ToArray();
                }

                return imagesHashes.Select(h => MD5Hash.FromString(h)).ToArray();
            });
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Opens a fresh context per call. Returns null when no stored image matches the preview
        /// ID; otherwise BitmapUtil decodes the stored bytes.
        /// </summary>
        private BitmapSource GetPreviewFullSizeFromDb(ICustomImagePreview preview)
        {
            FullSizePreviewImage image = null;
            using (var context = new HostedWorkspaceMainDatabaseContext(this.CreateConnection()))
            {
                image = context.Set<FullSizePreviewImage>()
                                     .FirstOrDefault(i => i.Preview.ID == preview.ID);
            }

            if (image == null)
                return null;

            return BitmapUtil.ReadImage(image.ImageData);
        }

        private NpgsqlConnection CreateConnection()
        {
            return new NpgsqlConnection(this.mWorkspace.ConnectionString);
        }

        #endregion
    }
}
