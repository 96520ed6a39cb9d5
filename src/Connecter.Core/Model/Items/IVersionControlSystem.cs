/*
 * Version control over items: it tracks its own enablement and status and tells what the current
 * user may do. It reads versions, variants, revisions, previews, comments and activity, and it
 * writes new versions, variants, rollbacks, reverts, reviews, comments and statuses. Queued
 * actions with execution status are managed through the generic and non-generic manager interfaces
 * it extends. Most reads take a CancellationToken, while its asynchronous write calls take none.
 * Adding versions or variants and rolling back report upload progress through IProgress.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Connecter.Model.Items
{
  public interface IVersionControlSystem : IActionsWithExuctionStatusManager<IVersionControlItemAction>,
    IActionsWithExuctionStatusManager
  {
    /// <summary>
    /// Pairs with the IsEnabledChanged event, which uses the plain EventHandler and carries no new
    /// value, so handlers read IsEnabled again.
    /// </summary>
    bool IsEnabled { get; }

    bool IsSupportedForCurrentWorkspace { get; } 

    VersionControlSystemStatus Status { get; }

    /// <summary>
    /// MaxPreviewsCount, SupportedPreviewExtensions and GetMaxPreviewFileSize together bound
    /// previews by count, by format, and by size per format.
    /// </summary>
    int MaxPreviewsCount { get; }

    IReadOnlyList<FileExtension> SupportedPreviewExtensions { get; }

    /// <summary>
    /// The only settable property on this interface.
    /// </summary>
    DirectoryPath VersionDownloadsDirectoryPath { get; set; }

    VersionPublisher Publisher { get; }

    TimeSpan CommentsUpdateInterval { get; }

    event EventHandler IsEnabledChanged;

    long GetMaxPreviewFileSize( FileExtension format );

    /// <summary>
    /// Turns a file path into a CustomVersionPreviewSource, the type that AddNewVersionAsync and
    /// AddNewVariantAsync accept in their preview lists.
    /// </summary>
    Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync( FilePath customPreviewFilePath,
      CancellationToken cancellation );

    /// <summary>
    /// Default thumbnail for an item; unlike the preview calls it takes no revision or preview
    /// argument.
    /// </summary>
    Task<BitmapSource> LoadDefaultVersionPreviewThumbnailAsync( IBaseItem item, CancellationToken cancellation );

    /// <summary>
    /// This check and the two after it are cancellable yes/no questions per item and revision:
    /// content being downloaded, version content available, and file content available for review.
    /// </summary>
    Task<bool> IsDownloadingContentForAsync( IBaseItem item, IRevisionDetails revision, CancellationToken cancellation );

    Task<bool> IsContentForVersionAvailablAsync( IBaseItem item, IRevisionDetails revision, CancellationToken cancellation );

    Task<bool> IsFileContentAvailablForReviewAsync( IBaseItem item, IRevisionDetails revision, CancellationToken cancellation );

    /// <summary>
    /// The permission checks return plain bools, unlike most members here, so they are answered
    /// without awaiting.
    /// </summary>
    bool HasPermissionsForAction( VersionControlActionType type );

    bool HasPermissionsToComment();

    bool HasPermissionsToChangeWorkflowsStatuses();

    /// <summary>
    /// Options are None (0), the default, or ForceRefresh.
    /// </summary>
    Task<FileContentStatusResult> GetFileContentStatusForItemAsync( IBaseItem item, GetFileContentStatusOptions options, CancellationToken cancellation );

    Task<VersionControlActionType> GetRunningActionTypeForItemAsync( IBaseItem item, CancellationToken cancellation );
    
    /// <summary>
    /// Unlike GetRunningActionTypeForItemAsync, this also counts pending actions and answers only
    /// yes or no.
    /// </summary>
    Task<bool> HasRunningOrPendingActionsForItemAsync( IBaseItem item, CancellationToken cancellation );

    /// <summary>
    /// Resolves one version detail to an IItemVersion, while GetVersionsForItemAsync lists every
    /// version of the item.
    /// </summary>
    Task<IItemVersion> GetVersionAsync( IBaseItem item, IVersionDetails version, CancellationToken cancellation );

    Task<IEnumerable<IItemVersion>> GetVersionsForItemAsync( IBaseItem item,
      CancellationToken cancellation );

    /// <summary>
    /// Returns only a count, where GetVersionVariantsAsync returns the variants; it is awaitable
    /// despite lacking the Async suffix.
    /// </summary>
    Task<int> GetVersionVariantsCount( IVersionDetails version, CancellationToken cancellation );
    
    Task<IEnumerable<IVersionVariant>> GetVersionVariantsAsync( IVersionDetails version, CancellationToken cancellation );

    Task<DownloadVersionFileContentResult> GetRevisionContentAsync( IBaseItem item,
      IRevisionDetails revision, CancellationToken cancellation );

    /// <summary>
    /// Previews are fetched four ways, full or thumbnail, each either as bytes in a
    /// GetVersionFileContentResult or as a download in a DownloadVersionFileContentResult.
    /// </summary>
    Task<GetVersionFileContentResult> GetPreviewContentBytesAsync( IBaseItem item,
      IRevisionPreview preview, CancellationToken cancellation );

    Task<DownloadVersionFileContentResult> GetPreviewContentAsync( IBaseItem item,
      IRevisionPreview preview, CancellationToken cancellation );

    Task<GetVersionFileContentResult> GetPreviewThumbnailContentBytesAsync( IBaseItem item,
      IRevisionPreview preview, CancellationToken cancellation );

    Task<DownloadVersionFileContentResult> GetPreviewThumbnailContentAsync( IBaseItem item,
      IRevisionPreview preview,
      CancellationToken cancellation );

    /// <summary>
    /// Activity and comments are read per version, with no item and no CancellationToken.
    /// </summary>
    Task<IEnumerable<VersionActivity>> GetActivityHistoryAsync( IVersionDetails version );

    Task<IEnumerable<IComment>> GetCommentsAsync( IVersionDetails version );
    
    /// <summary>
    /// Validates a single item and source pair, the same pair type that AddNewVersionAsync takes in
    /// a sequence.
    /// </summary>
    Task<ValidateForNewVersionResult> ValidateForNewVersionAsync( ItemNewVersionContentSourcePair item, CancellationToken cancellation );

    /// <summary>
    /// Batch add in which the description, statuses, comment and previews are given once for the
    /// whole sequence of pairs, with upload progress reported through IProgress.
    /// </summary>
    Task<IEnumerable<AddNewVersionResult>> AddNewVersionAsync( IEnumerable<ItemNewVersionContentSourcePair> items,
      string description, IEnumerable<Status> statuses, string comment, IEnumerable<CustomVersionPreviewSource> customPreviewSources,
      IProgress<StoreFileContentProgressData> uploadProgress );

    /// <summary>
    /// Like AddNewVersionAsync, but it takes variant pairs and has no statuses or comment.
    /// </summary>
    Task<IEnumerable<AddNewVersionResult>> AddNewVariantAsync( IEnumerable<ItemNewVariantContentSourcePair> items,
      string description, IEnumerable<CustomVersionPreviewSource> customPreviewSources, IProgress<StoreFileContentProgressData> uploadProgress );

    /// <summary>
    /// Takes one description for all entries and reports upload progress the same way the add calls
    /// do.
    /// </summary>
    Task<IEnumerable<RollbackToVersionResult>> RollbackToVersionAsync( IEnumerable<ItemRollbackToRevisionData> items,
      string description, IProgress<StoreFileContentProgressData> uploadProgress );

    /// <summary>
    /// Reverts one item to a chosen version, whereas RevertFileContentToLatestVersionAsync takes
    /// many items and no version.
    /// </summary>
    Task<RevertFileContentToVersionResult> RevertFileContentToVersionAsync( IBaseItem item,
      IVersionDetails version );

    Task<IEnumerable<RevertFileContentToVersionResult>> RevertFileContentToLatestVersionAsync(
      IEnumerable<IBaseItem> items );

    /// <summary>
    /// Reviews several revisions of one item in one call and returns a single ReviewVersionsResult.
    /// </summary>
    Task<ReviewVersionsResult> ReviewRevisionsAsync( IBaseItem item,
      IEnumerable<IRevisionDetails> revisions );

    Task AddCommentToVersionAsync( IBaseItem item, IVersionDetails version, string text );

    /// <summary>
    /// Needs only the comment object, not its item or version.
    /// </summary>
    Task UpdateCommentAsync( IComment comment, string text );

    /// <summary>
    /// Adds one status, whereas UpdateStatusesAsync takes a whole sequence of statuses along with a
    /// comment.
    /// </summary>
    Task AddStatusToVersionAsync( IBaseItem item, IVersionDetails version, Status status );

    Task UpdateStatusesAsync( IBaseItem item, IVersionDetails version, IEnumerable<Status> statuses, string comment );

    /// <summary>
    /// Acts on many items at once, whereas RemoveVariantAsync removes one variant of one item.
    /// </summary>
    Task RemoveFromVersionControlAsync( IEnumerable<IBaseItem> items );

    Task RemoveVariantAsync( IBaseItem item, IVersionVariant variant );
  }
}
