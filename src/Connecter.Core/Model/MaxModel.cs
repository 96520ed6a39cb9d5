/*
 * Models the data exchanged with a service that reads and edits 3ds Max material files and the
 * asset references of Max files. Requests go through IMatFilesManager, whose extension overloads
 * here fill in ServiceMode.Normal, ServiceCachingOptions.None or CancellationToken.None. They
 * return MatFileActionResult or a subclass that adds a payload, which is empty on every failure.
 * Event classes carry the files and materials affected by renames, additions and deletions, and by
 * asset updates and removals. MaxAssetType is a value object compared by name ignoring case, with
 * four shared instances that the predicates test against.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using sybelio;

namespace Connecter.Model
{
    /// <summary>
    /// Read-only description of one material in a material file, together with the renderer used
    /// for its preview thumbnails; every value is set once in the constructor.
    /// </summary>
    public class MaxMaterialInfo
    {
        public MaxMaterialInfo(FilePath materialFilePath, int index, string name, int materialsCount,
            RendererInfo rendererUsedForPreviews, IEnumerable<BitmapSource> previewThumbnails)
        {
            MaterialFilePath = materialFilePath;
            Index = index;
            Name = name;
            MaterialsCount = materialsCount;
            RendererUsedForPreviews = rendererUsedForPreviews;
            PreviewThumbnails = previewThumbnails;
        }

        public FilePath MaterialFilePath { get; }
        public int Index { get; }
        public string Name { get; }
        public int MaterialsCount { get; }
        public RendererInfo RendererUsedForPreviews { get; }
        public IEnumerable<BitmapSource> PreviewThumbnails { get; }
    }

    /// <summary>
    /// Domain event carrying the details of a material renamed inside a material file.
    /// </summary>
    public class MaterialRenamedInMatFile : IDomainEvent
    {
        public MaxMaterialDetails MaterialDetails { get; }

        public MaterialRenamedInMatFile(MaxMaterialDetails materialDetails)
        {
            MaterialDetails = materialDetails;
        }
    }

    /// <summary>
    /// Records only the file path, not which materials were added.
    /// </summary>
    public class MaterialsAddedToMatFile : IDomainEvent
    {
        public MaterialsAddedToMatFile(FilePath filePath)
        {
            FilePath = filePath;
        }

        public FilePath FilePath { get; }
    }

    /// <summary>
    /// Carries both the file and the details of each material deleted from it.
    /// </summary>
    public class MaterialsDeletedInMatFile : IDomainEvent
    {
        public MaterialsDeletedInMatFile(FilePath filePath, IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            FilePath = filePath;
            MaterialDetailsList = materialDetailsList;
        }

        public FilePath FilePath { get; }
        public IEnumerable<MaxMaterialDetails> MaterialDetailsList { get; }
    }

    /// <summary>
    /// Pairs a file with a list of material details taken from it, in the same shape as the
    /// deletion event.
    /// </summary>
    public class MaxMaterialsDropList
    {
        public MaxMaterialsDropList(FilePath filePath, IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            FilePath = filePath;
            MaterialDetailsList = materialDetailsList;
        }

        public FilePath FilePath { get; }
        public IEnumerable<MaxMaterialDetails> MaterialDetailsList { get; }
    }

    /// <summary>
    /// Overloads that supply default arguments and forward to IMatFilesManager, each chain ending
    /// in the manager's full-signature method. For example, GetMaterialsAsync(path) passes
    /// CancellationToken.None to the two-argument overload. That overload then calls the manager
    /// with ServiceMode.Normal and ServiceCachingOptions.None.
    /// </summary>
    public static class IMatFilesManagerExtensions
    {
        public static Task<GetMaterialsResult> GetMaterialsAsync(this IMatFilesManager matFilesManager,
            FilePath filePath)
        {
            return matFilesManager.GetMaterialsAsync(filePath, CancellationToken.None);
        }

        public static Task<GetMaterialsResult> GetMaterialsAsync(this IMatFilesManager matFilesManager,
            FilePath filePath, CancellationToken cancellation)
        {
            // Passing a token here keeps caching at None (the cached result is used when possible); use the overload
            // with ServiceCachingOptions to force a fresh read.
            return matFilesManager.GetMaterialsAsync(filePath, ServiceMode.Normal,
                ServiceCachingOptions.None, cancellation);
        }

        /// <summary>
        /// Lets callers choose the caching option while the service mode stays Normal.
        /// </summary>
        public static Task<GetMaterialsResult> GetMaterialsAsync(this IMatFilesManager matFilesManager,
            FilePath filePath, ServiceCachingOptions cachingOptions, CancellationToken cancellation)
        {
            return matFilesManager.GetMaterialsAsync(filePath, ServiceMode.Normal, cachingOptions, cancellation);
        }

        public static Task<GetMaterialsDetailsListResult> GetMaterialDetailsListAsync(
            this IMatFilesManager matFilesManager, FilePath filePath)
        {
            return matFilesManager.GetMaterialDetailsListAsync(filePath, CancellationToken.None);
        }

        /// <summary>
        /// The details list has no caching argument; these overloads default only the service mode
        /// and the token.
        /// </summary>
        public static Task<GetMaterialsDetailsListResult> GetMaterialDetailsListAsync(
            this IMatFilesManager matFilesManager, FilePath filePath, CancellationToken cancellation)
        {
            return matFilesManager.GetMaterialDetailsListAsync(filePath, ServiceMode.Normal, cancellation);
        }

        /// <summary>
        /// Lets callers pick the service mode when they have no cancellation token.
        /// </summary>
        public static Task<GetMaterialsDetailsListResult> GetMaterialDetailsListAsync(
            this IMatFilesManager matFilesManager, FilePath filePath, ServiceMode serviceMode)
        {
            return matFilesManager.GetMaterialDetailsListAsync(filePath, serviceMode, CancellationToken.None);
        }

        public static Task<GeneratePreviewsResult> GeneratePreviewsAsync(this IMatFilesManager matFilesManager,
            FilePath filePath, DirectoryPath destDirectoryPath)
        {
            return matFilesManager.GeneratePreviewsAsync(filePath, destDirectoryPath, CancellationToken.None);
        }

        public static Task<GeneratePreviewsResult> GeneratePreviewsAsync(this IMatFilesManager matFilesManager,
            FilePath filePath, DirectoryPath destDirectoryPath, CancellationToken cancellation)
        {
            return matFilesManager.GeneratePreviewsAsync(filePath, destDirectoryPath, ServiceMode.Normal, cancellation);
        }

        /// <summary>
        /// The write operations (delete, rename, copy, move) default only the service mode; none of
        /// these overloads takes a cancellation token.
        /// </summary>
        public static Task<MatFileActionResult> DeleteMaterialAsync(this IMatFilesManager matFilesManager,
            FilePath filePath, IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            return matFilesManager.DeleteMaterialAsync(filePath, materialDetailsList, ServiceMode.Normal);
        }

        public static Task<MatFileActionResult> RenameMaterialAsync(this IMatFilesManager matFilesManager,
            MaxMaterialDetails materialDetails, string newName)
        {
            return matFilesManager.RenameMaterialAsync(materialDetails, newName, ServiceMode.Normal);
        }

        /// <summary>
        /// Copy and move share one signature: the source file, the materials to transfer from it,
        /// and the destination file.
        /// </summary>
        public static Task<MatFileActionResult> CopyMaterialAsync(this IMatFilesManager matFilesManager,
            FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList,
            FilePath destinationFilePath)
        {
            return matFilesManager.CopyMaterialAsync(sourceFilePath, sourceMaterialDetailsList, destinationFilePath,
                ServiceMode.Normal);
        }

        public static Task<MatFileActionResult> MoveMaterialAsync(this IMatFilesManager matFilesManager,
            FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList,
            FilePath destinationFilePath)
        {
            return matFilesManager.MoveMaterialAsync(sourceFilePath, sourceMaterialDetailsList, destinationFilePath,
                ServiceMode.Normal);
        }
    }

    /// <summary>
    /// Outcome of a material-file operation. ServiceNotAvailable and FileContentNotAvailableOnDisk
    /// are shared static instances with fixed messages, and Failed wraps a given error. All three
    /// count as failures, because IsSuccessful is true only for the Successful status.
    /// </summary>
    public class MatFileActionResult
    {
        public static readonly MatFileActionResult ServiceNotAvailable = new MatFileActionResult(
            new MatFileActionError(
                "To setup 3ds Max dedicated instance go to Integrations > Dedicated 3ds Max"),
                MatFileActionStatus.ServiceNotAvailable
            );

        public static readonly MatFileActionResult FileContentNotAvailableOnDisk = new MatFileActionResult(
            new MatFileActionError(
                "The content of the asset is not available on disk"),
                MatFileActionStatus.FileContentNotAvailableOnDisk
            );

        public static MatFileActionResult Failed(string errorMessage)
        {
            return Failed(new MatFileActionError(errorMessage));
        }

        public static MatFileActionResult Failed(MatFileActionError error)
        {
            return new MatFileActionResult(error, MatFileActionStatus.Failed);
        }

        /// <summary>
        /// Error is null on success, so read it only when HasFailed is true.
        /// </summary>
        public static MatFileActionResult Successful()
        {
            return new MatFileActionResult(null, MatFileActionStatus.Successful);
        }

        public MatFileActionError Error { get; }
        public MatFileActionStatus ActionStatus { get; }
        public bool HasFailed => !IsSuccessful;
        public bool IsSuccessful => ActionStatus == MatFileActionStatus.Successful;

        /// <summary>
        /// Protected so subclasses can add a payload while reusing error and status.
        /// </summary>
        protected MatFileActionResult(MatFileActionError error, MatFileActionStatus actionStatus)
        {
            Error = error;
            ActionStatus = actionStatus;
        }
    }

    /// <summary>
    /// Adds the paths of generated preview files. Its static members hide the base ones with new,
    /// so GeneratePreviewsResult.Failed returns this type with an empty PreviewPaths instead of a
    /// plain MatFileActionResult.
    /// </summary>
    public class GeneratePreviewsResult : MatFileActionResult
    {
        /// <summary>
        /// A separate instance from the base field of the same name:
        /// MatFileActionResult.ServiceNotAvailable still yields the base type, which has no
        /// PreviewPaths.
        /// </summary>
        public static readonly new GeneratePreviewsResult ServiceNotAvailable = new GeneratePreviewsResult(
            Enumerable.Empty<FilePath>(),
            new MatFileActionError(
                "To setup 3ds Max dedicated instance go to Integrations > Dedicated 3ds Max"),
                MatFileActionStatus.ServiceNotAvailable
            );

        public static readonly new GeneratePreviewsResult FileContentNotAvailableOnDisk = new GeneratePreviewsResult(
            Enumerable.Empty<FilePath>(),
            new MatFileActionError(
                "The content of the asset is not available on disk"),
                MatFileActionStatus.FileContentNotAvailableOnDisk
            );

        public static new GeneratePreviewsResult Failed(string errorMessage)
        {
            return Failed(new MatFileActionError(errorMessage));
        }

        public static new GeneratePreviewsResult Failed(MatFileActionError error)
        {
            return new GeneratePreviewsResult(Enumerable.Empty<FilePath>(), error, MatFileActionStatus.Failed);
        }

        /// <summary>
        /// Stores the caller's sequence as given; only the failure results set an empty sequence
        /// themselves.
        /// </summary>
        public static GeneratePreviewsResult Successful(IEnumerable<FilePath> previewPaths)
        {
            return new GeneratePreviewsResult(previewPaths, null, MatFileActionStatus.Successful);
        }

        public IEnumerable<FilePath> PreviewPaths { get; }

        private GeneratePreviewsResult(IEnumerable<FilePath> previwPaths, MatFileActionError error,
            MatFileActionStatus actionStatus)
            : base(error, actionStatus)
        {
            PreviewPaths = previwPaths;
        }
    }

    /// <summary>
    /// Same pattern as GeneratePreviewsResult, with a list of material details as the payload.
    /// </summary>
    public class GetMaterialsDetailsListResult : MatFileActionResult
    {
        public static readonly new GetMaterialsDetailsListResult ServiceNotAvailable =
            new GetMaterialsDetailsListResult(
                Enumerable.Empty<MaxMaterialDetails>(),
                new MatFileActionError(
                    "To setup 3ds Max dedicated instance go to Integrations > Dedicated 3ds Max"),
                    MatFileActionStatus.ServiceNotAvailable
                );

        public static readonly new GetMaterialsDetailsListResult FileContentNotAvailableOnDisk =
            new GetMaterialsDetailsListResult(
                Enumerable.Empty<MaxMaterialDetails>(),
                new MatFileActionError(
                    "The content of the asset is not available on disk"),
                    MatFileActionStatus.FileContentNotAvailableOnDisk
                );

        public static new GetMaterialsDetailsListResult Failed(string errorMessage)
        {
            return Failed(new MatFileActionError(errorMessage));
        }

        public static new GetMaterialsDetailsListResult Failed(MatFileActionError error)
        {
            return new GetMaterialsDetailsListResult(Enumerable.Empty<MaxMaterialDetails>(), error,
                MatFileActionStatus.Failed);
        }

        public static GetMaterialsDetailsListResult Successful(IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            return new GetMaterialsDetailsListResult(materialDetailsList, null, MatFileActionStatus.Successful);
        }

        public IEnumerable<MaxMaterialDetails> MaterialDetailsList { get; }

        private GetMaterialsDetailsListResult(IEnumerable<MaxMaterialDetails> materialDetailsList,
            MatFileActionError error, MatFileActionStatus actionStatus)
            : base(error, actionStatus)
        {
            MaterialDetailsList = materialDetailsList;
        }
    }

    /// <summary>
    /// Same pattern again, with material information including thumbnails as the payload; the
    /// GetMaterialsAsync overloads return this type.
    /// </summary>
    public class GetMaterialsResult : MatFileActionResult
    {
        public static readonly new GetMaterialsResult ServiceNotAvailable = new GetMaterialsResult(
            Enumerable.Empty<MaxMaterialInfo>(),
            new MatFileActionError(
                "To setup 3ds Max dedicated instance go to Integrations > Dedicated 3ds Max"),
                MatFileActionStatus.ServiceNotAvailable
            );

        public static readonly new GetMaterialsResult FileContentNotAvailableOnDisk = new GetMaterialsResult(
            Enumerable.Empty<MaxMaterialInfo>(),
            new MatFileActionError(
                "The content of the asset is not available on disk"),
                MatFileActionStatus.FileContentNotAvailableOnDisk
            );

        public static new GetMaterialsResult Failed(string errorMessage)
        {
            return Failed(new MatFileActionError(errorMessage));
        }

        public static new GetMaterialsResult Failed(MatFileActionError error)
        {
            return new GetMaterialsResult(Enumerable.Empty<MaxMaterialInfo>(), error, MatFileActionStatus.Failed);
        }

        public static GetMaterialsResult Successful(IEnumerable<MaxMaterialInfo> materials)
        {
            return new GetMaterialsResult(materials, null, MatFileActionStatus.Successful);
        }

        public IEnumerable<MaxMaterialInfo> Materials { get; }

        private GetMaterialsResult(IEnumerable<MaxMaterialInfo> materials, MatFileActionError error,
            MatFileActionStatus actionStatus)
            : base(error, actionStatus)
        {
            Materials = materials;
        }
    }

    /// <summary>
    /// Event carrying the asset container and the metadata entries affected by a removal.
    /// </summary>
    public class MaxAssetsRemoved : IDomainEvent
    {
        public MaxAssetsRemoved(IMaxAssets maxAssets, IEnumerable<IMaxAssetMetadata> affectedAssetsMetadata)
        {
            MaxFileAssets = maxAssets;
            AffectedAssetsMetadata = affectedAssetsMetadata;
        }

        public IMaxAssets MaxFileAssets { get; }
        public IEnumerable<IMaxAssetMetadata> AffectedAssetsMetadata { get; }
    }

    /// <summary>
    /// Counterpart of MaxAssetsRemoved for updates, with the same two values.
    /// </summary>
    public class MaxAssetsUpdated : IDomainEvent
    {
        public MaxAssetsUpdated(IMaxAssets maxAssets, IEnumerable<IMaxAssetMetadata> affectedAssetsMetadata)
        {
            MaxFileAssets = maxAssets;
            AffectedAssetsMetadata = affectedAssetsMetadata;
        }

        public IMaxAssets MaxFileAssets { get; }
        public IEnumerable<IMaxAssetMetadata> AffectedAssetsMetadata { get; }
    }

    /// <summary>
    /// Metadata for one asset referenced by a Max file; its file name and directory are derived
    /// from Path or restored from serialized data.
    /// </summary>
    public class MaxAssetMetadataDetails : IMaxAssetMetadataDetails
    {
        /// <summary>
        /// Derives FileName and DirectoryPath from path. DirectoryPath is set to Empty first so it
        /// keeps a value if TryCreateFromFilePath does not call back. The callback assignment is
        /// why the property has a private setter.
        /// </summary>
        public MaxAssetMetadataDetails(Guid guid, MaxAssetType type, string path, bool isRenderOutput)
        {
            Guid = guid;
            Type = type;
            Path = path;
            IsRenderOutput = isRenderOutput;
            FileName = FileName.FromPath(Path);
            DirectoryPath = DirectoryPath.Empty;
            DirectoryPath.TryCreateFromFilePath(Path, result => DirectoryPath = result);
        }

        /// <summary>
        /// Used by Newtonsoft.Json when deserializing: the stored FileName and DirectoryPath are
        /// taken as they are and not derived again from Path.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public MaxAssetMetadataDetails(Guid guid, MaxAssetType type, string path, FileName fileName, DirectoryPath directoryPath, bool isRenderOutput)
        {
            Guid = guid;
            Type = type;
            Path = path;
            FileName = fileName;
            DirectoryPath = directoryPath;
            IsRenderOutput = isRenderOutput;
        }

        public Guid Guid { get; }
        public MaxAssetType Type { get; }
        public string Path { get; }
        public FileName FileName { get; }
        public DirectoryPath DirectoryPath { get; private set; }
        public bool IsRenderOutput { get; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// Shortcuts that test the asset's Type against the shared MaxAssetType instances.
    /// </summary>
    public static class IMaxAssetMetadataExternsions
    {
        public static bool IsBitmapAsset(this IMaxAssetMetadataDetails asset)
        {
            return asset.Type.IsBitmap();
        }

        public static bool IsXrefAsset(this IMaxAssetMetadataDetails asset)
        {
            return asset.Type.IsXref();
        }

        public static bool IsOtherAsset(this IMaxAssetMetadataDetails asset)
        {
            return asset.Type.IsOther();
        }

        public static bool IsExternalLinkAsset(this IMaxAssetMetadataDetails asset)
        {
            return asset.Type.IsExternalLink();
        }

        /// <summary>
        /// Checks bitmap first, then XRef, then external link. Any other type maps to
        /// ExternalReferenceType.Other, including Other itself and a type built with an unlisted
        /// name such as new MaxAssetType("Script").
        /// </summary>
        public static ExternalReferenceType GetExternalReferenceType(this IMaxAssetMetadataDetails asset)
        {
            if (asset.IsBitmapAsset())
                return ExternalReferenceType.Bitmap;
            else if (asset.IsXrefAsset())
                return ExternalReferenceType.XRef;
            else if (asset.IsExternalLinkAsset())
                return ExternalReferenceType.ExternalLink;

            return ExternalReferenceType.Other;
        }
    }

    /// <summary>
    /// Asset category whose EqualsCore compares Name ignoring case, so "bitmap" and "Bitmap" are
    /// equal there. The public constructor allows names beyond the four shared instances.
    /// </summary>
    public class MaxAssetType : ValueObject<MaxAssetType>
    {
        public static readonly MaxAssetType Bitmap = new MaxAssetType("Bitmap");
        public static readonly MaxAssetType XRef = new MaxAssetType("XRef");
        public static readonly MaxAssetType ExternalLink = new MaxAssetType("ExternalLink");
        public static readonly MaxAssetType Other = new MaxAssetType("Other");

        public string Name { get; }

        /// <summary>
        /// True for Other and ExternalLink; Bitmap and XRef are not classified as proxies.
        /// </summary>
        public bool IsClassifiedAsProxy => this.IsOther() || this.IsExternalLink();

        public MaxAssetType(string name)
        {
            Name = name;
        }

        protected override bool EqualsCore(MaxAssetType other)
        {
            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        protected override int GetHashCodeCore()
        {
            // Lowercases the name before hashing so names differing only in case, which EqualsCore
            // treats as equal, give the same hash.
            return Name.ToLower().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Each predicate compares the type with one shared instance through the == operator.
    /// </summary>
    public static class MaxAssetTypesExtensions
    {
        public static bool IsBitmap(this MaxAssetType type)
        {
            return type == MaxAssetType.Bitmap;
        }

        public static bool IsXref(this MaxAssetType type)
        {
            return type == MaxAssetType.XRef;
        }

        public static bool IsOther(this MaxAssetType type)
        {
            return type == MaxAssetType.Other;
        }

        public static bool IsExternalLink(this MaxAssetType type)
        {
            return type == MaxAssetType.ExternalLink;
        }
    }

    /// <summary>
    /// Result of reading asset references from a Max file. Only the Successful factory sets
    /// MaxAssets; the failure and not-on-disk results leave it null. Both non-success factories set
    /// InvalidAssetsMetadata to an empty sequence.
    /// </summary>
    public class GetMaxAssetsFromFileResult
    {
        public static GetMaxAssetsFromFileResult Successful(FilePath filePath, IMaxAssets maxAssets, IEnumerable<InvalidAssetMetadataInfo> invalidAssetsMetadata)
        {
            return new GetMaxAssetsFromFileResult(filePath, GetMaxAssetsFromFileStatus.Successful)
            {
                MaxAssets = maxAssets,
                InvalidAssetsMetadata = invalidAssetsMetadata,
            };
        }

        /// <summary>
        /// Keeps the exception and uses the FailedWithUnexpectedError status.
        /// </summary>
        public static GetMaxAssetsFromFileResult Failed(FilePath filePath, Exception ex)
        {
            return new GetMaxAssetsFromFileResult(filePath, GetMaxAssetsFromFileStatus.FailedWithUnexpectedError)
            {
                Exception = ex,
                InvalidAssetsMetadata = Enumerable.Empty<InvalidAssetMetadataInfo>(),
            };
        }

        /// <summary>
        /// Sets no exception: this status reports missing file content, not an error raised while
        /// reading.
        /// </summary>
        public static GetMaxAssetsFromFileResult ContentNotAvailableOnDisk(FilePath filePath)
        {
            return new GetMaxAssetsFromFileResult(filePath, GetMaxAssetsFromFileStatus.FileContentNotAvaialbleOnDisk)
            {
                InvalidAssetsMetadata = Enumerable.Empty<InvalidAssetMetadataInfo>()
            };
        }

        public bool IsSuccessful => Status == GetMaxAssetsFromFileStatus.Successful;
        public FilePath FilePath { get; private set; }
        public Exception Exception { get; private set; }
        public GetMaxAssetsFromFileStatus Status { get; private set; }
        public IMaxAssets MaxAssets { get; private set; }
        public IEnumerable<InvalidAssetMetadataInfo> InvalidAssetsMetadata { get; private set; }

        /// <summary>
        /// Private so the three factories are the only way to create results; their object
        /// initializers can use the private setters because they run inside the class.
        /// </summary>
        private GetMaxAssetsFromFileResult(FilePath filePath, GetMaxAssetsFromFileStatus status)
        {
            Status = status;
            FilePath = filePath;
        }
    }

    /// <summary>
    /// Records an asset path in a file whose metadata was invalid, with the exception raised for
    /// it.
    /// </summary>
    public class InvalidAssetMetadataInfo
    {
        public InvalidAssetMetadataInfo(FilePath filePath, string assetPath, Exception exception)
        {
            FilePath = filePath;
            AssetPath = assetPath;
            Exception = exception;
        }

        public FilePath FilePath { get; private set; }
        public string AssetPath { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Outcome of updating asset metadata, using a bool instead of a status enum. On failure the
    /// assets object is still kept, with an empty affected list and the exception.
    /// </summary>
    public class UpdateMaxAssetsResult
    {
        public static UpdateMaxAssetsResult Successful(IMaxAssets assets, IEnumerable<IMaxAssetMetadata> affectedAssetsMetadata)
        {
            return new UpdateMaxAssetsResult()
            {
                MaxFileAssets = assets,
                AffectedAssetsMetadata = affectedAssetsMetadata,
                IsSuccessful = true,
            };
        }

        public static UpdateMaxAssetsResult Failed(IMaxAssets assets, Exception ex)
        {
            return new UpdateMaxAssetsResult()
            {
                MaxFileAssets = assets,
                AffectedAssetsMetadata = Enumerable.Empty<IMaxAssetMetadata>(),
                IsSuccessful = false,
                Exception = ex,
            };
        }

        public bool IsSuccessful { get; private set; }
        public IMaxAssets MaxFileAssets { get; private set; }
        public IEnumerable<IMaxAssetMetadata> AffectedAssetsMetadata { get; private set; }
        public Exception Exception { get; private set; }

        private UpdateMaxAssetsResult()
        {

        }
    }
}
