/*
 * Harvests type-specific asset metadata from a stream, chosen by file extension, and can then
 * store a JPEG thumbnail for the result. ExecuteAsync sends each request to exactly one harvester,
 * and the first extension check that matches wins. Most harvesters read the same stream several
 * times and set Position back to 0 between readers, so the stream must be seekable. Readers that
 * need a path use the source file path, or a temporary copy for archive entries. Zip archives
 * recurse: each file entry is harvested by a new instance that shares these services but has its
 * own parameters.
 */
#pragma warning disable 1591
#pragma warning disable SA1600 // Elements must be documented
#pragma warning disable SA1602 // Enumeration items must be documented
#pragma warning disable SA1649 // File name must match first type name

namespace Connecter.Teamwork.MetadataHervester
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.Items;
    using sybelio.IO;

    /// <summary>
    /// One instance serves one stream and its parameters; every harvester reads the state fixed at
    /// construction and changes only the stream position.
    /// </summary>
    internal class HarvestMetadataFromStreamAction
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
        private readonly IUAssetsPackagesService mUAssetsPackagesService;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IPreviewsStorage mPreviewsStorage;
        private readonly IC4dFilesManager mC4DFilesManager;
        /// <summary>
        /// Holds the stream, content source, extension, thumbnail location, previews flag and
        /// cancellation token, in the order the zip-entry constructor call passes them.
        /// </summary>
        private readonly HarvestMetadataFromStreamActionParams mParams;

        public HarvestMetadataFromStreamAction(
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
            IUAssetsPackagesService uAssetsPackagesService,
            IPreviewsGenerator previewsGenerator,
            IPreviewsStorage previewsStorage,
            IC4dFilesManager c4DFilesManager,
            HarvestMetadataFromStreamActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mSettingsManager = settingsManager;
            this.mMaxFilesManager = maxFilesManager;
            this.mMatFilesManager = matFilesManager;
            this.mMaxAssetsManager = maxAssetsManager;
            this.mVideoFilesManager = videoFilesManager;
            this.mAudioFilesManager = audioFilesManager;
            this.mImageFilesManager = imageFilesManager;
            this.mRevitFilesReader = revitFilesReader;
            this.mRevitFamiliesManager = revitFamiliesManager;
            this.mUAssetsPackagesService = uAssetsPackagesService;
            this.mPreviewsGenerator = previewsGenerator;
            this.mPreviewsStorage = previewsStorage;
            this.mC4DFilesManager = c4DFilesManager;
            this.mParams = prms;
        }

        /// <summary>
        /// These properties read through to the parameters object on each access, so they reflect
        /// it as it is at that moment.
        /// </summary>
        private Stream Stream => this.mParams.Stream;

        private bool IncludePreviews => this.mParams.IncludePreviews;

        private string ThumbnailLocation => this.mParams.ThumbnailLocation;

        private FileExtension FileExtension => this.mParams.FileExtension;

        private CancellationToken Cancellation => this.mParams.Cancellation;

        private MetadataFileContentSource ContentSource => this.mParams.ContentSource;

        /// <summary>
        /// Harvests first and stores a thumbnail only when previews are requested and a metadata
        /// object exists, because the thumbnail location is written onto that object. Unknown
        /// extensions therefore get no thumbnail.
        /// </summary>
        public async Task<AssetMetadata> ExecuteAsync()
        {
            var assetMetadata = await this.HarvestMetadataSync().ConfigureAwait(false);
            if (this.IncludePreviews && assetMetadata != null)
            {
                await this.StoreThumbnailAsync(assetMetadata).ConfigureAwait(false);
            }

            return assetMetadata;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first match, so an extension accepted by
        /// two checks goes to the earlier one. For example, an extension the image manager accepts
        /// is never offered to the video or audio managers. Returns null when nothing matches.
        /// </summary>
        private async Task<AssetMetadata> HarvestMetadataSync()
        {
            if (this.FileExtension.IsMax())
            {
                return await this.HarvestMaxFileAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsMat())
            {
                return await this.HarvestMatFileAsync().ConfigureAwait(false);
            }

            if (this.mImageFilesManager.IsImage(this.FileExtension))
            {
                return await this.HarvestImageFileAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsRFA())
            {
                return await this.HarvestRevitFamiliesAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsRVT())
            {
                return await this.HarvestRevitFileAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsSBSAR())
            {
                return await this.HarvestSubstanceFileAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsZip())
            {
                return await this.HarvestZipAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsCuap())
            {
                return await this.HarvestCuapFileAsync().ConfigureAwait(false);
            }

            if (this.mVideoFilesManager.IsVideo(this.FileExtension))
            {
                return await this.HarvestVideoFileAsync().ConfigureAwait(false);
            }

            if (this.mAudioFilesManager.IsAudio(this.FileExtension))
            {
                return await this.HarvestAudioFileAsync().ConfigureAwait(false);
            }

            if (this.FileExtension.IsC4D())
            {
                return await this.HarvestC4dFileAsync().ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Runs four independent readers over the same stream and merges whatever succeeded.
        /// Returns null only when all four fail.
        /// </summary>
        private async Task<AssetMetadata> HarvestMaxFileAsync()
        {
            var sceneInfoResult = await this.mMaxFilesManager.GetMaxFileSceneInfoAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            // Each reader leaves the stream where it stopped, so the position goes back to the
            // start before the next reader.
            this.Stream.Position = 0;
            var rendererResult = await this.mMaxFilesManager.GetMaxFileRendererAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            this.Stream.Position = 0;
            var versionResult = await this.mMaxFilesManager.GetMaxFileVersionAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            this.Stream.Position = 0;
            var maxAssetsData = await this.mMaxAssetsManager.GetAssetsFromStreamAsync(this.Stream, FileExtensions.MAX, this.Cancellation).ConfigureAwait(false);
            // For example, if only the version read succeeds, the result carries MaxVersion, while
            // SceneInfo and Renderer keep their defaults.
            if (sceneInfoResult.IsSuccessful || rendererResult.IsSuccessful || versionResult.IsSuccessful || maxAssetsData.IsSuccessful)
            {
                // Within this branch ExternalFiles is always filled from the assets result,
                // whether or not that result itself succeeded.
                var maxAssetTemp = new MaxAssetMetadata
                {
                    ExternalFiles = maxAssetsData.AssetsMetadata.ToArray(),
                };
                if (sceneInfoResult.IsSuccessful)
                {
                    maxAssetTemp.SceneInfo = SceneInfoMetadata.FromSceneInfo(sceneInfoResult.Value);
                }

                if (rendererResult.IsSuccessful)
                {
                    maxAssetTemp.Renderer = rendererResult.Value.Name;
                }

                if (versionResult.IsSuccessful)
                {
                    maxAssetTemp.MaxVersion = versionResult.Value;
                }

                return maxAssetTemp;
            }

            return null;
        }

        /// <summary>
        /// The C4D reader takes only a file path, so archive entries, which have no path, yield
        /// null here.
        /// </summary>
        private async Task<AssetMetadata> HarvestC4dFileAsync()
        {
            if (this.ContentSource.Type == FileContentLocationType.File)
            {
                var rendererResult = await this.mC4DFilesManager.GetActiveRendererAsync(this.ContentSource.FilePath, this.Cancellation).ConfigureAwait(false);
                if (rendererResult.IsSuccessful)
                {
                    return new C4dAssetMetadata
                    {
                        Renderer = rendererResult.Value.Name,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// The materials reader needs a path: a real file is read in place, while an archive entry
        /// is first written to a temporary .mat file.
        /// </summary>
        private async Task<AssetMetadata> HarvestMatFileAsync()
        {
            GetMaterialsResult matResult = null;
            switch (this.ContentSource.Type)
            {
                case FileContentLocationType.File:
                    matResult = await this.mMatFilesManager.GetMaterialsAsync(
                            this.ContentSource.FilePath,
                            ServiceCachingOptions.None,
                            this.Cancellation)
                        .ConfigureAwait(false);
                    break;
                case FileContentLocationType.ArchiveEntry:
                    {
                        // The random temp name keeps concurrent harvests from writing to the same
                        // file.
                        var tempFilePath = this.mSettingsManager.GetRandomTempFile(FileExtensions.MAT);
                        try
                        {
                            // The whole stream is copied to disk because the entry exists only in
                            // memory.
                            this.mFileSystem.WriteDataToFile(tempFilePath, this.Stream.GetData());
                            matResult = await this.mMatFilesManager.GetMaterialsAsync(
                                    tempFilePath,
                                    ServiceCachingOptions.None,
                                    this.Cancellation)
                                .ConfigureAwait(false);
                        }
                        finally
                        {
                            // Removal runs in finally, so the temp copy is removed even when the
                            // read throws or is cancelled.
                            this.mFileSystem.DeleteFileAsync(tempFilePath, false);
                        }
                    }

                    break;
            }

            // The stream is set back to the start before the assets scan, whichever branch ran
            // above.
            this.Stream.Position = 0;
            var maxAssetsData = await this.mMaxAssetsManager.GetAssetsFromStreamAsync(this.Stream, FileExtensions.MAT, this.Cancellation).ConfigureAwait(false);
            // Either result alone is enough to build metadata. Each material keeps only its name
            // and the name of the renderer used for previews.
            if (maxAssetsData.IsSuccessful || matResult.IsSuccessful)
            {
                var matAssetMetadata = new MatAssetMetadata();

                matAssetMetadata.ExternalFiles = maxAssetsData.AssetsMetadata.ToArray();
                matAssetMetadata.Materials = matResult.Materials.Select(
                        m => new MatMaterialDTO
                        {
                            Name = m.Name,
                            Renderer = m.RendererUsedForPreviews.Name,
                        })
                    .ToArray();

                return matAssetMetadata;
            }

            return null;
        }

        /// <summary>
        /// Reads basic image info and then embedded metadata from the same stream, resetting
        /// between the two reads.
        /// </summary>
        private async Task<AssetMetadata> HarvestImageFileAsync()
        {
            var imageInfoTask = await this.mImageFilesManager.GetImageInfoAsync(this.Stream, this.FileExtension, this.Cancellation).ConfigureAwait(false);
            this.Stream.Position = 0;
            var imageMetadataTask = await this.mImageFilesManager.GetImageMetadataAsync(this.Stream, this.Cancellation).ConfigureAwait(false);

            // Returns null only when both reads fail. If one fails, the metadata is still built
            // from both results' values.
            if (imageInfoTask.HasFailed && imageMetadataTask.HasFailed)
            {
                return null;
            }

            var imageAssetMetadata = new ImageAssetMetadata();

            imageAssetMetadata.ImageInfo = imageInfoTask.Value;
            imageAssetMetadata.MetadataList = imageMetadataTask.Value.ToArray();
            return imageAssetMetadata;
        }

        private async Task<AssetMetadata> HarvestVideoFileAsync()
        {
            var meta = await this.mVideoFilesManager.GetMetadataAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            var assetMetadata = new VideoAssetMetadata();
            assetMetadata.MetadataList = meta.Value.ToArray();
            return assetMetadata;
        }

        /// <summary>
        /// Extensions that count as audio but have no metadata reader still return an empty audio
        /// object rather than null. ExecuteAsync then still tries to store a thumbnail for them.
        /// </summary>
        private async Task<AssetMetadata> HarvestAudioFileAsync()
        {
            if (this.mAudioFilesManager.CanGetMetadata(this.FileExtension))
            {
                var meta = await this.mAudioFilesManager.GetMetadataAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
                var assetMetadata = new AudioAssetMetadata();
                assetMetadata.MetadataList = meta.Value.ToArray();
                return assetMetadata;
            }

            return AudioAssetMetadata.Empty();
        }

        /// <summary>
        /// A .rvt file yields only its version, and returns null when the reader finds none.
        /// </summary>
        private async Task<AssetMetadata> HarvestRevitFileAsync()
        {
            var versionResult = await this.mRevitFilesReader.GetRevitVersionAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            if (versionResult.HasVersion)
            {
                var revitAssetMetadata = new RvtAssetMetadata();
                revitAssetMetadata.RevitVersion = versionResult.Version;
                return revitAssetMetadata;
            }

            return null;
        }

        /// <summary>
        /// Combines the Revit version read from the stream with the family types read from a file
        /// path. The stream is reset after the version read because the archive-entry branch copies
        /// its data afterwards.
        /// </summary>
        private async Task<AssetMetadata> HarvestRevitFamiliesAsync()
        {
            var versionResult = await this.mRevitFilesReader.GetRevitVersionAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            this.Stream.Position = 0;
            GetRevitFamilyTypesResult familiesResult = null;
            switch (this.ContentSource.Type)
            {
                case FileContentLocationType.File:
                    familiesResult = await this.mRevitFamiliesManager.GetFamilyTypesAsync(
                            this.ContentSource.FilePath,
                            ServiceMode.Normal,
                            ServiceCachingOptions.None,
                            this.Cancellation)
                        .ConfigureAwait(false);
                    break;
                case FileContentLocationType.ArchiveEntry:
                    {
                        // As with .mat files, an archive entry is written to a randomly named temp
                        // .rfa file and removed in finally.
                        var tempFilePath = this.mSettingsManager.GetRandomTempFile(FileExtensions.RFA);
                        try
                        {
                            this.mFileSystem.WriteDataToFile(tempFilePath, this.Stream.GetData());
                            familiesResult = await this.mRevitFamiliesManager.GetFamilyTypesAsync(
                                    tempFilePath,
                                    ServiceMode.Normal,
                                    ServiceCachingOptions.None,
                                    this.Cancellation)
                                .ConfigureAwait(false);
                        }
                        finally
                        {
                            this.mFileSystem.DeleteFileAsync(tempFilePath, false);
                        }

                        break;
                    }
            }

            // Either the version or the families is enough to build the result, and both values
            // are copied from their results.
            if (versionResult.HasVersion || familiesResult.IsSuccessful)
            {
                var revitAssetMetadata = new RfaAssetMetadata();
                revitAssetMetadata.RevitVersion = versionResult.Version;
                revitAssetMetadata.Families = familiesResult.Families.ToArray();
                return revitAssetMetadata;
            }

            return null;
        }

        /// <summary>
        /// Flattens the preset labels of every material in the archive into one array. For example,
        /// two materials with presets A, B and C give A, B, C in material order.
        /// </summary>
        private async Task<AssetMetadata> HarvestSubstanceFileAsync()
        {
            var reader = new Sybelio.FileFormats.Substance.SBSARFileReader();
            var materials = await reader.GetMaterialsAsync(this.Stream).ConfigureAwait(false);

            var asset = new SbsarAssetMetadata();
            asset.Presets = materials.SelectMany(m => m.Presets)
                .Select(p => p.Label)
                .ToArray();
            return asset;
        }

        /// <summary>
        /// Opening the archive with the default constructor reads it and disposes the caller's
        /// stream when the archive is disposed. Directory entries are skipped, and entries with no
        /// metadata are left out, so the list can be empty.
        /// </summary>
        private async Task<AssetMetadata> HarvestZipAsync()
        {
            var metadataList = new List<AssetMetadata>();
            using (var zipArchive = new ZipArchive(this.Stream))
            {
                foreach (var entry in zipArchive.Entries)
                {
                    if (entry.IsFile())
                    {
                        // Each entry's own stream is disposed as soon as its harvest finishes, so
                        // only one entry stream is open at a time.
                        using (var stream = entry.ToMemoryStream())
                        {
                            // A zip inside the zip has a zip extension, so it is harvested
                            // recursively through the same path.
                            var assetMetadata = await this.HarvestZipEntryMetadataAsync(stream, entry.FileExtension()).ConfigureAwait(false);
                            if (assetMetadata != null)
                            {
                                metadataList.Add(assetMetadata);
                            }
                        }
                    }
                }
            }

            return new ZipAssetMetadata(metadataList);
        }

        /// <summary>
        /// Reads the package entries and then its metadata, resetting the stream between the two
        /// reads. The results are not kept, and the method returns null, so ExecuteAsync stores no
        /// thumbnail for these files.
        /// </summary>
        private async Task<AssetMetadata> HarvestCuapFileAsync()
        {
            await this.mUAssetsPackagesService.ReadEntriesAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            this.Stream.Position = 0;
            await this.mUAssetsPackagesService.ReadMetadataAsync(this.Stream, this.Cancellation).ConfigureAwait(false);
            return null;
        }

        private async Task<AssetMetadata> HarvestZipEntryMetadataAsync(Stream stream, FileExtension fileExtension)
        {
            // A fresh instance is built for each entry so it gets its own stream and an
            // ArchiveEntry source. The thumbnail location is null, and the previews flag and token
            // are passed on.
            var harvester = new HarvestMetadataFromStreamAction(
                this.mFileSystem,
                this.mSettingsManager,
                this.mMaxFilesManager,
                this.mMatFilesManager,
                this.mMaxAssetsManager,
                this.mVideoFilesManager,
                this.mAudioFilesManager,
                this.mImageFilesManager,
                this.mRevitFilesReader,
                this.mRevitFamiliesManager,
                this.mUAssetsPackagesService,
                this.mPreviewsGenerator,
                this.mPreviewsStorage,
                this.mC4DFilesManager,
                new HarvestMetadataFromStreamActionParams(
                    stream,
                    MetadataFileContentSource.ArchiveEntry(),
                    fileExtension,
                    null,
                    this.IncludePreviews,
                    this.Cancellation));
            // Any exception from one entry, other than cancellation of the shared token, drops only
            // that entry. Other entries in the archive are still harvested.
            try
            {
                return await harvester.ExecuteAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException && this.Cancellation.IsCancellationRequested))
            {
                return null;
            }
        }

        /// <summary>
        /// Only files on disk get a thumbnail, because the previews generator takes a path. Archive
        /// entries and any other source type return null, so nested zip entries never store
        /// thumbnails even when previews are requested.
        /// </summary>
        private async Task<BitmapSource> GenerateThumbnailAsync()
        {
            switch (this.ContentSource.Type)
            {
                case FileContentLocationType.ArchiveEntry:
                    return null;
                case FileContentLocationType.File:
                    var thumbnailData = await this.mPreviewsGenerator.GenerateThumbnailPreviewForAsync(
                            this.ContentSource.FilePath,
                            this.Cancellation)
                        .ConfigureAwait(false);
                    return thumbnailData.Bitmap;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Nothing is stored or changed when no bitmap was produced.
        /// </summary>
        private async Task StoreThumbnailAsync(AssetMetadata assetMetadata)
        {
            var bitmap = await this.GenerateThumbnailAsync().ConfigureAwait(false);
            if (bitmap != null)
            {
                // A given thumbnail location is used as the file name; otherwise a new GUID with a
                // .jpg extension is used.
                var thumbnailFileName = this.ThumbnailLocation.IsNotNullOrEmpty()
                    ? this.ThumbnailLocation.ToFileName()
                    : FileName.Create(GuidGenerator.NewStringGuid(true), FileExtensions.JPG);
                // The bitmap is always encoded as high-quality JPEG, whatever extension the given
                // location has.
                var result = await this.mPreviewsStorage.StoreAsync(
                        thumbnailFileName,
                        bitmap.GetImageData(
                            BitmapSourceSaveFormat.Jpeg,
                            BitmapSourceSaveQuality.High))
                    .ConfigureAwait(false);
                // The location is recorded on the metadata only when storing reports success, so a
                // failed store leaves ThumbnailLocation unchanged.
                if (result)
                {
                    assetMetadata.ThumbnailLocation = thumbnailFileName.ToString();
                }
            }
        }
    }

#pragma warning restore SA1600 // Elements must be documented
#pragma warning restore SA1602 // Enumeration items must be documented
}
#pragma warning restore 1591
#pragma warning restore SA1649 // File name must match first type name
#pragma warning restore SA1600 // Elements must be documented
