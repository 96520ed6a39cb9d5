/*
 * Packages a preview rendering studio into a zip and lays it out in a destination directory.
 * ExecuteAsync renders a thumbnail, builds a manifest, stages the studio file, any external
 * assets, the previews and the manifest in a random subdirectory, and zips that subdirectory. The
 * zip is moved into a folder named after the studio guid, the thumbnail and preview are placed
 * beside it, and a web manifest with storage URLs is written. Asset problems become warnings
 * rather than failures and are returned with the result.
 */
using Connecter.IO;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using sybelio.IO;
using Connecter;
using Connecter.Model;
using FileStorage = sybelio.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class PackageStudioAction
    {
        private readonly FileStorage.IFileSystem mFileSystem;
        private readonly Connecter.Model.IMaxAssetsManager mMaxAssetsManager;
        private readonly Connecter.Model.IPreviewsGenerator mPreviewsGenerator;
        private readonly PackageStudioActionParams mParams;

        /// <summary>
        /// Set only by CreateManifestForWeb during the move step, which ExecuteAsync finishes
        /// before building the result.
        /// </summary>
        private FilePath mManifestFilePath;

        private FilePath StudioFilePath
        {
            get { return mParams.StudioFilePath; }
        }

        private DirectoryPath DestDirectoryPath
        {
            get { return mParams.DestDirectoryPath; }
        }

        private bool SkipExternalFiles
        {
            get { return mParams.SkipExternalFiles; }
        }

        private PackagePreviewRenderingStudioDetails Details
        {
            get { return mParams.Details; }
        }

        /// <summary>
        /// Filled by CopyExternalFiles for missing assets and for assets referenced by a full path;
        /// it is never cleared, so warnings accumulate per instance.
        /// </summary>
        private readonly List<string> mWarnings = 
            new List<string>();


        public PackageStudioAction(FileStorage.IFileSystem fileSystem, 
            Connecter.Model.IMaxAssetsManager maxAssetsManager, 
            Connecter.Model.IPreviewsGenerator previewsGenerator,
            PackageStudioActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mMaxAssetsManager = maxAssetsManager;
            this.mPreviewsGenerator = previewsGenerator;
            this.mParams = prms;
        }

        /// <summary>
        /// Thumbnail generation runs first, so a failure throws before anything is written. The
        /// later steps run in order because each one uses the output of the step before it.
        /// </summary>
        public async Task<PackageStudioResult> ExecuteAsync()
        {
            var thumbnailData = await mPreviewsGenerator
                .GenerateThumbnailPreviewForAsync(Details.PreviewFilePath)
                .ConfigureAwait(false);
            if (!thumbnailData.HasImage)
            {
                throw new Exception("Generating thumbnail failed");
            }

            // The Guid of this one manifest names the zip, the staging folder, the package folder
            // and both manifest files.
            var studioManifest = CreateManifest();
            var packageFilePathOnTempDirectory = await PackageAssetInTempDirectoryAsync(
                studioManifest, thumbnailData.Bitmap)
                    .ConfigureAwait(false);

            var packageFilePath = MovePackageFromTempDirectoryToDestDirectory(
                studioManifest, packageFilePathOnTempDirectory, thumbnailData.Bitmap);

            return new PackageStudioResult(studioManifest, packageFilePath,
                this.mManifestFilePath, packageFilePath.DirectoryPath, mWarnings);
        }

        /// <summary>
        /// CreatedAt is taken as the current UTC time and the version is fixed at 1.0. Only the
        /// file names of the preview and studio are recorded, not their full paths.
        /// </summary>
        private PreviewStudioManifest CreateManifest()
        {
            return new PreviewStudioManifest()
            {
                Guid = Details.Guid,
                Name = Details.Name,
                Author = Details.Author,
                Description = Details.Description,
                CreatedAt = DateTime.UtcNow,
                PreviewFileName = Details.PreviewFilePath.FileName,
                StudioFileName = this.StudioFilePath.FileName,
                Renderer = Details.Renderer,
                Version = new VersionInfo(1, 0)
            };
        }

        /// <summary>
        /// The zip goes straight to &lt;guid&gt;.zip in the destination root. Staging uses a random
        /// subdirectory of the destination, held by a temporary-use scope that is disposed when the
        /// using block ends. Only the zip path is returned.
        /// </summary>
        private async Task<FilePath> PackageAssetInTempDirectoryAsync(
            PreviewStudioManifest studioManifest, BitmapSource thumbnailBitmap)
        {
            var tempZipFilePath = DestDirectoryPath.GetFilePath(studioManifest.Guid.ToString(), FileExtensions.ZIP);
            var tempDirectoryPath = DestDirectoryPath.GetRandomSubdirectoryPath();
            using (var tempDirectoryUsageScope = this.mFileSystem.GetOrCreateDirectoryForTemporaryUse(tempDirectoryPath))
            {
                // The random directory holds one <guid> folder containing Content, Previews and
                // the <guid>.json manifest, and the whole random directory is zipped.
                var tempStudioDirectoryPath = tempDirectoryPath.GetChildDirectoryPath(studioManifest.Guid.ToString());
                var tempContentDirectoryPath = tempStudioDirectoryPath.GetChildDirectoryPath("Content");
                var tempPreviewsDirectoryPath = tempStudioDirectoryPath.GetChildDirectoryPath("Previews");
                this.mFileSystem.CreateDirectory(tempContentDirectoryPath);
                this.mFileSystem.CreateDirectory(tempPreviewsDirectoryPath);

                // Copying files to content directory
                await CopyFilesToContentFolderAsync(tempContentDirectoryPath)
                    .ConfigureAwait(false);

                GeneratePreviewsInTempDirectory(tempPreviewsDirectoryPath, thumbnailBitmap);

                // Creating studio manifest for Package
                var manifestFilePath = tempStudioDirectoryPath.GetFilePath(studioManifest.Guid.ToString(), FileExtensions.JSON);
                var manifestBytes = Connecter.JSONSerializer.Instance.SerializeToString(studioManifest, Newtonsoft.Json.Formatting.Indented);
                this.mFileSystem.WriteDataToFile(manifestFilePath, manifestBytes);

                this.mFileSystem.CreateZipFromDirectory(tempDirectoryPath, tempZipFilePath);
            }

            return tempZipFilePath;
        }

        /// <summary>
        /// The studio file is always copied. Referenced assets are gathered only when
        /// SkipExternalFiles is false and the studio's extension passes IsMax.
        /// </summary>
        private async Task CopyFilesToContentFolderAsync(DirectoryPath contentDirectory)
        {
            this.mFileSystem.CopyFile(StudioFilePath, contentDirectory.GetFilePath(StudioFilePath.FileName));
            if (SkipExternalFiles == false && this.StudioFilePath.FileExtension.IsMax())
            {
                await CopyMaxFileExternalFilesToContentFolderAsync(contentDirectory)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Lists the studio's referenced assets, then analyzes them into found or missing entries.
        /// If listing fails, it returns without a warning and without copying anything. Passing
        /// CancellationToken.None means neither call can be cancelled.
        /// </summary>
        private async Task CopyMaxFileExternalFilesToContentFolderAsync(DirectoryPath contentDirectory)
        {
            var result = await mMaxAssetsManager.GetAssetsFromFileAsync(this.StudioFilePath,
                System.Threading.CancellationToken.None)
                    .ConfigureAwait(false);
            if (!result.IsSuccessful)
            {
                return;
            }

            var analyzeResult = await mMaxAssetsManager.AnalyzeMaxAssetsAsync(result.MaxAssets.AssetsMetadata,
                System.Threading.CancellationToken.None)
                    .ConfigureAwait(false);

            CopyExternalFiles(contentDirectory, analyzeResult.MaxAssetMetadataInfoList);
        }

        /// <summary>
        /// There are three cases: an asset that is not found adds a warning, a found asset with a
        /// stripped path is copied into Content, and a found asset referenced by a full file-system
        /// path adds a warning and is skipped.
        /// </summary>
        private void CopyExternalFiles(DirectoryPath contentDirectory, 
            IEnumerable<Connecter.Model.MaxAssetMetadataInfo> maxAssetMetadataInfoList)
        {
            foreach (var maxAsset in maxAssetMetadataInfoList)
            {
                if (!maxAsset.IsFound)
                {
                    this.mWarnings.Add(string.Format("{0} is missing", 
                        maxAsset.MaxAssetMetadata.FileName));
                    continue;
                }

                if (maxAsset.IsAssetPathStripped)
                {
                    var assetVersionFile = maxAsset.TryGetFilePathWhereAssetExistsInFS();
                    var isAssetInSameDirectoryAsProject = this.StudioFilePath.DirectoryPath == assetVersionFile.DirectoryPath;
                    if (isAssetInSameDirectoryAsProject)
                    {
                        this.mFileSystem.CopyFile(assetVersionFile,
                            contentDirectory.GetFilePath(assetVersionFile.FileName));
                    }
                    else
                    {
                        // Assets outside the studio's directory are placed under Content at the
                        // sub path that GetChildSubPath derives from the studio directory to the
                        // asset's directory.
                        var subdirPath = this.StudioFilePath.DirectoryPath.GetChildSubPath(
                            assetVersionFile.DirectoryPath);
                        var destAssetFilePath = contentDirectory.GetChildDirectoryPath(subdirPath);
                        this.mFileSystem.CopyFile(assetVersionFile,
                                destAssetFilePath.GetFilePath(assetVersionFile.FileName));
                    }
                }
                else
                {
                    this.mWarnings.Add(string.Format("{0} is referenced by a full file-system path",
                        maxAsset.MaxAssetMetadata.FileName));
                    continue;
                }

            }
        }

        

        private void GeneratePreviewsInTempDirectory(DirectoryPath destPreviewsDirectory, BitmapSource thumbnailBitmap)
        {
            SaveThumbnailToDirectory(destPreviewsDirectory, thumbnailBitmap);

            this.mFileSystem.CopyFile(Details.PreviewFilePath,
                destPreviewsDirectory.GetFilePath(Details.PreviewFilePath.FileName));
        }

        /// <summary>
        /// Moves the zip into a &lt;guid&gt; subfolder, overwriting any zip of the same name, then
        /// adds the thumbnail and preview there and writes the web manifest. Returns the path that
        /// MoveFile reports.
        /// </summary>
        private FilePath MovePackageFromTempDirectoryToDestDirectory(
            PreviewStudioManifest studioManifest,
            FilePath packageFilePathOnTempDirectory,
            BitmapSource thumbnailBitmap)
        {
            var destPackageDirectory = DestDirectoryPath.GetChildDirectoryPath(studioManifest.Guid.ToString());
            this.mFileSystem.CreateDirectoryIfNotExists(destPackageDirectory);

            var packageDestPath = this.mFileSystem.MoveFile(packageFilePathOnTempDirectory,
                destPackageDirectory, overwriteIfExists: true);

            CopyPreviews(destPackageDirectory, thumbnailBitmap);
            CreateManifestForWeb(studioManifest);

            return packageDestPath;
        }

        /// <summary>
        /// The thumbnail and preview end up both inside the archive and beside it, under the file
        /// names the web manifest's URLs use.
        /// </summary>
        private void CopyPreviews(DirectoryPath packageDirectoryPath,
            BitmapSource thumbnailBitmap)
        {
            SaveThumbnailToDirectory(packageDirectoryPath, thumbnailBitmap);

            this.mFileSystem.CopyFile(Details.PreviewFilePath, packageDirectoryPath,
                true);
        }

        /// <summary>
        /// Written to &lt;guid&gt;.json in the destination root, outside the guid folder. Unlike
        /// the packaged manifest, it carries storage URLs.
        /// </summary>
        private void CreateManifestForWeb(PreviewStudioManifest studioManifest)
        {
            var webManifest =
                PreviewStudioManifestForWebLibrary.ForGoogleStorage(studioManifest);
            this.mManifestFilePath = DestDirectoryPath.GetFilePath(studioManifest.Guid.ToString(), FileExtensions.JSON);
            this.mFileSystem.WriteDataToFile(this.mManifestFilePath,
                Connecter.JSONSerializer.Instance.SerializeToBytes(webManifest, Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// Uses the same generator as the web manifest, so the saved file name matches the
        /// thumbnail URL.
        /// </summary>
        private string GetThumbnailFileName()
        {
            return ThumbnailNameGenerator.GetThumbnailFileName(Details.PreviewFilePath.FileName);
        }

        /// <summary>
        /// Saved as a high-quality JPEG. It is called once for the staged Previews folder and once
        /// for the final package folder.
        /// </summary>
        private void SaveThumbnailToDirectory(DirectoryPath destPreviewsDirectory,
            BitmapSource thumbnailBitmap)
        {
            var thumbnailFileName = GetThumbnailFileName();
            thumbnailBitmap.Save(this.mFileSystem, destPreviewsDirectory.GetFilePath(thumbnailFileName),
                 BitmapSourceSaveFormat.Jpeg, BitmapSourceSaveQuality.High);
        }
    }
}
