using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.MetadataHervester
{
    /// <summary>
    /// Harvests one file of a harvest run: a file whose size and dates match the stored timestamp
    /// keeps its stored metadata (unless the run refreshes all files); any other file is read
    /// through HarvestMetadataFromStreamAction and its metadata stored. Either way the file's
    /// metadata goes into the run's list, so the processors see every file scanned.
    /// </summary>
    internal class HarvestFileMetadataAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMaxFilesManager mMaxFilesManager;
        private readonly IMatFilesManager mMatFilesManager;
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly IVideoFilesManager mVideoFilesManager;
        private readonly IAudioFilesManager mAudioFilesManager;
        private readonly IImageFilesManager mImageFilesManager;
        private readonly IRevitFilesReader mRevitFilesReader;
        private readonly IRevitFamiliesManager mRevitFamiliesManager;
        private readonly IAssetMetadataStorage mStorage;
        private readonly IUAssetsPackagesService mUAssetsPackagesService;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IPreviewsStorage mPreviewsStorage;
        private readonly IC4dFilesManager mC4DFilesManager;
        private readonly HarvestFileMetadataActionParams mParams;

        public HarvestFileMetadataAction(
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IMaxFilesManager maxFilesManager,
            IMatFilesManager matFilesManager,
            IMaxAssetsManager maxAssetsManager,
            IVideoFilesManager videoFilesManager,
            IAudioFilesManager audioFilesManager,
            IImageFilesManager imageFilesManager,
            IRevitFilesReader revitFilesReader,
            IRevitFamiliesManager revitFamiliesManager,
            IAssetMetadataStorage storage,
            IUAssetsPackagesService uAssetsPackagesService,
            IPreviewsGenerator previewsGenerator,
            IPreviewsStorage previewsStorage,
            IC4dFilesManager c4DFilesManager,
            HarvestFileMetadataActionParams prms)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mMaxFilesManager = maxFilesManager;
            mMatFilesManager = matFilesManager;
            mMaxAssetsManager = maxAssetsManager;
            mVideoFilesManager = videoFilesManager;
            mAudioFilesManager = audioFilesManager;
            mImageFilesManager = imageFilesManager;
            mRevitFilesReader = revitFilesReader;
            mRevitFamiliesManager = revitFamiliesManager;
            mStorage = storage;
            mUAssetsPackagesService = uAssetsPackagesService;
            mPreviewsGenerator = previewsGenerator;
            mPreviewsStorage = previewsStorage;
            mC4DFilesManager = c4DFilesManager;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            var fileInfo = mParams.FileInfo;
            var filePath = fileInfo.FullName.ToFilePath();
            var timestamp = new AssetMetadataTimestamp(fileInfo.Length, fileInfo.CreationTimeUtc, fileInfo.LastWriteTimeUtc);

            var stored = await mStorage.GetTimestampAsync(filePath).ConfigureAwait(false);
            if (!mParams.RefreshMetadata && stored.HasTimestamp && stored.Timestamp.Equals(timestamp))
            {
                var storedMetadata = await mStorage.GetAssetMetadataAsync(filePath, mParams.Cancellation).ConfigureAwait(false);
                if (storedMetadata != null)
                {
                    mParams.MetadataList.Add(storedMetadata);
                }
                return;
            }

            // The readers rewind the stream between reads, so the file is read into memory first.
            using (var stream = new MemoryStream(await mFileSystem.ReadFileBytesAsync(filePath).ConfigureAwait(false)))
            {
                var action = new HarvestMetadataFromStreamAction(mFileSystem, mSettingsManager, mMaxFilesManager,
                    mMatFilesManager, mMaxAssetsManager, mVideoFilesManager, mAudioFilesManager, mImageFilesManager,
                    mRevitFilesReader, mRevitFamiliesManager, mUAssetsPackagesService, mPreviewsGenerator,
                    mPreviewsStorage, mC4DFilesManager,
                    new HarvestMetadataFromStreamActionParams(stream, MetadataFileContentSource.File(filePath), filePath.FileExtension,
                        stored.ThumbnailLocation, mParams.IncludePreviews, mParams.Cancellation));

                var metadata = await action.ExecuteAsync().ConfigureAwait(false);
                if (metadata != null)
                {
                    var data = await mStorage.StoreAsync(filePath, timestamp, metadata).ConfigureAwait(false);
                    mParams.MetadataList.Add(data);
                }
            }
        }
    }
}
