/*
 * Loads a PBR material from a material source by choosing a loader from the source type and
 * turning that loader's outcome into a LoadPbrMaterialFromSourceResult tied to the source. Load is
 * the only entry point. It dispatches to one method per source type. File paths are then split
 * into substance archives and zip archives, and zip files and archive entry lists share one core
 * method. Each branch builds a new loader with no cancellation. On success it copies the loader's
 * material into Material and the loader's textures into the result.
 */
using sybelio.IO;
using System.Threading;
using Sybelio.OpenGL.PBR;
using Connecter.IO;
using Connecter.Model;
using Connecter.Components.ModelsVisualizer.Substance;
using Connecter.Components.ModelsVisualizer.PBR;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    /// <summary>
    /// This class picks a loader from the material source type and wraps its outcome. Material is
    /// updated only when a load succeeds.
    /// </summary>
    internal class MaterialLoader
    {
        #region Instance fields
        /// <summary>
        /// Only the directory and zip loaders use it. The substance and texture-file paths do not
        /// pass it on.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Passed to every loader except the substance one.
        /// </summary>
        private readonly IPreviewsGenerator mPreviewsGenerator;
        /// <summary>
        /// Passed to all four loaders.
        /// </summary>
        private readonly IDefaultTextureProvider mDefaultTextureProvider;
        /// <summary>
        /// Its Type picks the branch in Load. Each branch reads only the member that matches that
        /// type: FilePath, DirectoryPath, TextureFilePaths or ArchiveEntriesList.
        /// </summary>
        private readonly MaterialSource mMaterialSource;
        /// <summary>
        /// Shared unchanged by all four loaders.
        /// </summary>
        private readonly MaterialLoadOptions mLoadOptions;
        /// <summary>
        /// Read only on the substance path, where it sets the generated texture size.
        /// </summary>
        private readonly RenderingQuality mRenderingQuality;
        #endregion //Instance fields

        /// <summary>
        /// This keeps its previous value after a failed load, so it is null if no load has ever
        /// succeeded.
        /// </summary>
        public IGLPbrMaterial Material { get; private set; }

        #region Constructors public
        /// <summary>
        /// All fields are readonly and set here, so one instance stays bound to one source, one set
        /// of options and one quality for its lifetime.
        /// </summary>
        public MaterialLoader(IFileSystem fileSystem,
            IPreviewsGenerator previewsGenerator,
            IDefaultTextureProvider defaultTextureProvider,
            LoadMaterialParams prms
            )
        {
            this.mFileSystem = fileSystem;
            this.mPreviewsGenerator = previewsGenerator;
            this.mDefaultTextureProvider = defaultTextureProvider;
            this.mLoadOptions = prms.LoadOptions;
            this.mMaterialSource = prms.MaterialSource;
            this.mRenderingQuality = prms.RenderingQuality;
        }

        #endregion //Constructors public

        #region Instance methods public
        /// <summary>
        /// Load has no try block, so any exception a loader throws reaches the caller instead of
        /// becoming a result. Calling Load again runs a new loader with the same settings.
        /// </summary>
        public LoadPbrMaterialFromSourceResult Load()
        {
            // An unknown source type becomes a NotSupportedException inside the result instead of
            // being thrown.
            switch (this.mMaterialSource.Type)
            {
                // File paths are split again by extension in LoadFromFile.
                case MaterialSourceType.FilePath:
                    return this.LoadFromFile();

                case MaterialSourceType.DirectoryPath:
                    return this.LoadFromDirectory();

                case MaterialSourceType.TextureFilePaths:
                    return this.LoadFromTextureFiles();

                // Archive entry lists take the same zip route as plain archive files, but with the
                // listed entries.
                case MaterialSourceType.ArchiveEntriesList:
                    return this.LoadFromArchiveEntriesList();

                default:
                    return LoadPbrMaterialFromSourceResult.WithUnexpectedError(
                        this.mMaterialSource,
                        new System.NotSupportedException("Type not supported"));
            }
        }

        /// <summary>
        /// The choice between the substance and zip loaders rests only on the path's extension. The
        /// file's content is not inspected here.
        /// </summary>
        private LoadPbrMaterialFromSourceResult LoadFromFile()
        {
            var ret = default(LoadPbrMaterialFromSourceResult);
            // Any extension not in the substance list, whatever it is, goes to the zip loader.
            if(SubstancesSupportedExtensions.Contains(this.mMaterialSource.FilePath.FileExtension))
            {
                ret = this.LoadFromSubstanceFile();
            }
            else
            {
                ret = this.LoadFromZipFile();
            }
            return ret;
        }

        private LoadPbrMaterialFromSourceResult LoadFromZipFile()
        {
            // This passes no entry paths, unlike the entries-list source, which names the archive
            // entries to use.
            return this.LoadFromZipFileCore(
                this.mMaterialSource.FilePath,
                System.Linq.Enumerable.Empty<ArchiveEntryPath>());
        }

        private LoadPbrMaterialFromSourceResult LoadFromSubstanceFile()
        {
            var ret = default(LoadPbrMaterialFromSourceResult);
            // A new substance loader is created on each call, so LoadedTextures below reflects
            // only this load.
            var loader = new SBSARMaterialLoader(
                this.mDefaultTextureProvider,
                this.mLoadOptions
                );
            // The texture size comes from the rendering quality. The workflow is fixed to
            // metallic-roughness whatever the archive holds.
            var result = loader.Load(
                this.mMaterialSource.FilePath,
                Sybelio.FileFormats.Substance.SBSMaterialOptions.DDSCompression |
                  Sybelio.FileFormats.Substance.SBSMaterialOptions.DisableVerticalFlip |
                  Sybelio.FileFormats.Substance.SBSMaterialOptions.DisableSegmentationProcessImageHSL,   
                new SBSARMaterialLoadParams(
                    size: SBSRenderingQualityService.GetTextureSize(this.mRenderingQuality),
                    workflowType: Sybelio.FileFormats.Substance.SBSWorkflowType.MetallicRoughness,
                    imageGenerationOptions: Sybelio.FileFormats.Substance.SBSImageGenerationOptions.DDSCompression
                    ),
                CancellationToken.None);

            if (result.IsSuccessful)
            {
                // The material is stored before the result is built, so a caller that reads
                // Material after Load sees the new one only on success.
                this.Material = result.Material;
                // The texture list is read from the loader object rather than from its result. The
                // ignored file names come from the result.
                ret = LoadPbrMaterialFromSourceResult.Successful(
                    this.mMaterialSource, loader.LoadedTextures, result.IgnoredFileNames);
            }
            else
            {
                // The loader result builds the failure result for this source. Material keeps its
                // earlier value.
                ret = result.CreateFailedLoadMaterialResult(this.mMaterialSource);
            }
            return ret;
        }

        private LoadPbrMaterialFromSourceResult LoadFromDirectory()
        {
            var ret = default(LoadPbrMaterialFromSourceResult);
            // The directory loader gets the file system so it can enumerate the directory itself.
            // The path, options and an uncancellable token travel in its params object.
            var loader = new PbrMaterialFromDirectoryLoader(
                this.mFileSystem,
                this.mPreviewsGenerator,
                this.mDefaultTextureProvider,
                new PbrMaterialFromDirectoryLoaderParams(
                    this.mMaterialSource.DirectoryPath,
                    this.mLoadOptions,
                    CancellationToken.None)
                );

            // The call is synchronous, and its outcome is reported through the result's status,
            // not through return codes.
            var result = loader.Load();

            if (result.IsSuccessful)
            {
                this.Material = result.Material;
                ret = LoadPbrMaterialFromSourceResult.Successful(
                    this.mMaterialSource, loader.LoadedTextures, result.IgnoredFileNames);
            }
            else
            {
                ret = result.CreateFailedLoadMaterialResult(this.mMaterialSource);
            }
            return ret;
        }

        private LoadPbrMaterialFromSourceResult LoadFromTextureFiles()
        {
            var ret = default(LoadPbrMaterialFromSourceResult);
            // The texture-file loader gets no file system. It receives the explicit list of
            // texture paths through its params.
            var loader = new PbrMaterialFromFilesLoader(
                this.mPreviewsGenerator,
                this.mDefaultTextureProvider,
                new PbrMaterialFromFilesLoaderParams(
                    this.mMaterialSource.TextureFilePaths,
                    this.mLoadOptions,
                    CancellationToken.None)
                );

            var result = loader.Load();

            if (result.IsSuccessful)
            {
                this.Material = result.Material;
                ret = LoadPbrMaterialFromSourceResult.Successful(
                    this.mMaterialSource, loader.LoadedTextures, result.IgnoredFileNames);
            }
            else
            {
                ret = result.CreateFailedLoadMaterialResult(this.mMaterialSource);
            }
            return ret;
        }

        /// <summary>
        /// The archive property is spelled ArhiveFilePath on the entries-list type.
        /// </summary>
        private LoadPbrMaterialFromSourceResult LoadFromArchiveEntriesList()
        {
            // This shares the zip path with loose zip files. Only the archive path and the entry
            // list differ.
            return this.LoadFromZipFileCore(
                this.mMaterialSource.ArchiveEntriesList.ArhiveFilePath,
                this.mMaterialSource.ArchiveEntriesList.EntryPaths);
        }

        /// <summary>
        /// Serves both FilePath and ArchiveEntriesList sources. The result is always tagged with
        /// the whole mMaterialSource, not with archiveFilePath alone.
        /// </summary>
        private LoadPbrMaterialFromSourceResult LoadFromZipFileCore(FilePath archiveFilePath, System.Collections.Generic.IEnumerable<ArchiveEntryPath> archiveEntryPaths)
        {
            LoadPbrMaterialFromSourceResult ret;
            // Besides the archive path, the zip loader receives the entry paths, which are empty
            // for a loose zip file and listed for an entries-list source.
            var loader = new PbrMaterialFromZipLoader(
                this.mFileSystem,
                this.mPreviewsGenerator,
                this.mDefaultTextureProvider,
                new PbrMaterialFromZipLoaderParams(
                    zipFilePath: archiveFilePath,
                    archiveEntryPaths: archiveEntryPaths,
                    this.mLoadOptions,
                    CancellationToken.None)
                );

            var result = loader.Load();

            if (result.IsSuccessful)
            {
                // Material is replaced only here on the zip route, so a failed zip load leaves any
                // material from an earlier successful load in place.
                this.Material = result.Material;
                ret = LoadPbrMaterialFromSourceResult.Successful(
                    this.mMaterialSource, loader.LoadedTextures, result.IgnoredFileNames);
            }
            else
            {
                ret = result.CreateFailedLoadMaterialResult(this.mMaterialSource);
            }
            return ret;
        }
        #endregion //Instance methods public
    }
}
