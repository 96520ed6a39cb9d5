/*
 * Exported as one shared IVersionControlSystem that reports version control as disabled and not
 * available, and answers every query with a fixed empty, false, zero, null, failed or cancelled
 * value without doing any work. Per-item calls still return well-formed results, so callers can
 * take their normal result-handling paths. Every asynchronous member returns an already completed
 * task built with Task.FromResult, and every CancellationToken parameter is ignored. The only
 * state is the settable VersionDownloadsDirectoryPath.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Windows.Media.Imaging;

namespace Connecter.Personal.Components.VersionControl
{
  [Export(typeof(IVersionControlSystem))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class VersionControlSystem : IVersionControlSystem
  {
    #region Versions content and previews properties

    /// <summary>
    /// Each read returns an empty sequence, matching what GetAllActionsAsync yields.
    /// </summary>
    public IEnumerable<IVersionControlItemAction> Actions => Enumerable.Empty<IVersionControlItemAction>();

    /// <summary>
    /// Zero allowed previews, together with the empty SupportedPreviewExtensions and a
    /// GetMaxPreviewFileSize of 0, means no preview format is accepted.
    /// </summary>
    public int MaxPreviewsCount => 0;

    /// <summary>
    /// ToArray turns the empty sequence into a zero-length array, which satisfies IReadOnlyList.
    /// </summary>
    public IReadOnlyList<FileExtension> SupportedPreviewExtensions => Enumerable.Empty<FileExtension>().ToArray();

    /// <summary>
    /// A plain auto-property with no default, so it is null until a caller assigns it.
    /// </summary>
    public DirectoryPath VersionDownloadsDirectoryPath { get; set; }
    #endregion

    #region IVersionControlSystem members

    public event SingleValueArgsEventHandler<IEnumerable<IVersionControlItemAction>> ActionsAvailable;

    public event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;

    public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionStarted;

    public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionFinished;

    #region Configuration

    #region Enabling and availability

    public bool IsEnabled => false;

    public event EventHandler IsEnabledChanged;

    public bool IsSupportedForCurrentWorkspace => false;

    /// <summary>
    /// NotAvailable agrees with IsEnabled and IsSupportedForCurrentWorkspace both being false.
    /// </summary>
    public VersionControlSystemStatus Status => VersionControlSystemStatus.NotAvailable;

    #endregion Enabling and availability

    #region Content settings

    public long GetMaxPreviewFileSize(FileExtension format) => 0;

    #endregion Content settings

    #region Update requests interval settings

    /// <summary>
    /// A fixed 15-minute interval, returned even though the system reports itself disabled.
    /// </summary>
    public TimeSpan CommentsUpdateInterval => TimeSpan.FromMinutes(15);

    #endregion Update requests interval settings

    #endregion Configuration

    #region Default preview image provider

    /// <summary>
    /// The cast types the null literal so that Task.FromResult infers Task&lt;BitmapSource&gt;;
    /// callers receive a completed task whose result is null.
    /// </summary>
    public Task<BitmapSource> LoadDefaultVersionPreviewThumbnailAsync(IBaseItem item, CancellationToken cancellation) => Task.FromResult((BitmapSource)null);

    #endregion Default preview image provider

    #region Versions content and previews methods

    /// <summary>
    /// False for every action type, so permission checks deny everything.
    /// </summary>
    public bool HasPermissionsForAction(VersionControlActionType type) => false;

    public bool HasPermissionsToComment() => false;

    public bool HasPermissionsToChangeWorkflowsStatuses() => false;

    /// <summary>
    /// These checks complete at once with false whatever item or revision is passed.
    /// </summary>
    public Task<bool> HasRunningOrPendingActionsForItemAsync(IBaseItem item, CancellationToken cancellation) => Task.FromResult(false);

    public Task<bool> IsDownloadingContentForAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation) => Task.FromResult(false);

    public Task<bool> IsContentForVersionAvailablAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation) => Task.FromResult(false);

    public Task<bool> IsFileContentAvailablForReviewAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation) => Task.FromResult(false);

    public Task<IEnumerable<IVersionControlItemAction>> GetAllActionsAsync(CancellationToken cancellation) => Task.FromResult(Enumerable.Empty<IVersionControlItemAction>());

    /// <summary>
    /// Revision content reports Cancelled, while the two preview downloads below report Failed;
    /// callers that tell these results apart will treat them differently.
    /// </summary>
    public Task<DownloadVersionFileContentResult> GetRevisionContentAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation) => Task.FromResult(DownloadVersionFileContentResult.Cancelled(null));

    public Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync(FilePath customPreviewFilePath, CancellationToken cancellation) => Task.FromResult((CustomVersionPreviewSource)null);

    public Task<DownloadVersionFileContentResult> GetPreviewContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation) => Task.FromResult(DownloadVersionFileContentResult.Failed(null));

    public Task<DownloadVersionFileContentResult> GetPreviewThumbnailContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation) => Task.FromResult(DownloadVersionFileContentResult.Failed(null));

    /// <summary>
    /// The byte-returning variants use the argument-less Failed result.
    /// </summary>
    public Task<GetVersionFileContentResult> GetPreviewContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation) => Task.FromResult(GetVersionFileContentResult.Failed());

    public Task<GetVersionFileContentResult> GetPreviewThumbnailContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation) => Task.FromResult(GetVersionFileContentResult.Failed());

    /// <summary>
    /// The options are ignored and every item is reported as NotVersioned.
    /// </summary>
    public Task<FileContentStatusResult> GetFileContentStatusForItemAsync(IBaseItem item, GetFileContentStatusOptions options, CancellationToken cancellation) => Task.FromResult(FileContentStatusResult.NotVersioned);

    /// <summary>
    /// Completes with null, so callers must handle a missing version object.
    /// </summary>
    public Task<IItemVersion> GetVersionAsync(IBaseItem item, IVersionDetails version, CancellationToken cancellation) => Task.FromResult((IItemVersion)null);

    public Task<IEnumerable<IItemVersion>> GetVersionsForItemAsync(IBaseItem item, CancellationToken cancellation) => Task.FromResult(Enumerable.Empty<IItemVersion>());

    public Task<VersionControlActionType> GetRunningActionTypeForItemAsync(IBaseItem item, CancellationToken cancellation) => Task.FromResult(VersionControlActionType.None);

    /// <summary>
    /// Produces one Cancelled result per input pair, keyed by that item's Guid; for example two
    /// pairs give two Cancelled results carrying their two Guids. ToArray runs the Select at call
    /// time, so a null items argument throws synchronously instead of faulting the task.
    /// AsEnumerable makes the inferred type Task&lt;IEnumerable&lt;AddNewVersionResult&gt;&gt;.
    /// </summary>
    public Task<IEnumerable<AddNewVersionResult>> AddNewVersionAsync(IEnumerable<ItemNewVersionContentSourcePair> items, string description, IEnumerable<Status> statuses, string comment, IEnumerable<CustomVersionPreviewSource> customPreviewSources, IProgress<StoreFileContentProgressData> uploadProgress) => Task.FromResult(items.Select(i => AddNewVersionResult.Cancelled(i.Item.Guid)).ToArray().AsEnumerable());

    public Task<IEnumerable<AddNewVersionResult>> AddNewVariantAsync(IEnumerable<ItemNewVariantContentSourcePair> items, string description, IEnumerable<CustomVersionPreviewSource> customPreviewSources, IProgress<StoreFileContentProgressData> uploadProgress) => Task.FromResult(items.Select(i => AddNewVersionResult.Cancelled(i.Item.Guid)).ToArray().AsEnumerable());

    /// <summary>
    /// Cancelled() carries no item Guid, so rollback results can be matched to their inputs only by
    /// position.
    /// </summary>
    public Task<IEnumerable<RollbackToVersionResult>> RollbackToVersionAsync(IEnumerable<ItemRollbackToRevisionData> items, string description, IProgress<StoreFileContentProgressData> uploadProgress) => Task.FromResult(items.Select(i => RollbackToVersionResult.Cancelled()).ToArray().AsEnumerable());

    /// <summary>
    /// Every review request completes with the unexpected-error failure.
    /// </summary>
    public Task<ReviewVersionsResult> ReviewRevisionsAsync(IBaseItem item, IEnumerable<IRevisionDetails> revisions) => Task.FromResult(ReviewVersionsResult.FailedWithUnexpectedError());

    /// <summary>
    /// The bool result is discarded because the return type is plain Task; the operation completes
    /// at once and the item, version and text are ignored.
    /// </summary>
    public Task AddCommentToVersionAsync(IBaseItem item, IVersionDetails version, string text) => Task.FromResult(true);

    public Task AddStatusToVersionAsync(IBaseItem item, IVersionDetails version, Status status) => Task.FromResult(true);

    public Task RemoveFromVersionControlAsync(IEnumerable<IBaseItem> items) => Task.FromResult(true);

    /// <summary>
    /// Reads item.Guid at call time, so a null item throws before any task is returned.
    /// </summary>
    public Task<RevertFileContentToVersionResult> RevertFileContentToVersionAsync(IBaseItem item, IVersionDetails version) => Task.FromResult(RevertFileContentToVersionResult.Cancelled(item.Guid));

    /// <summary>
    /// Unlike AddNewVersionAsync, this gives no per-item results: the sequence is empty whatever
    /// the input.
    /// </summary>
    public Task<IEnumerable<RevertFileContentToVersionResult>> RevertFileContentToLatestVersionAsync(IEnumerable<IBaseItem> items) => Task.FromResult(Enumerable.Empty<RevertFileContentToVersionResult>());

    public Task RemoveFinishedActionsAsync() => Task.FromResult(true);

    public Task<IEnumerable<VersionActivity>> GetActivityHistoryAsync(IVersionDetails version) => Task.FromResult(Enumerable.Empty<VersionActivity>());

    public Task<IEnumerable<IComment>> GetCommentsAsync(IVersionDetails version) => Task.FromResult(Enumerable.Empty<IComment>());

    public Task UpdateStatusesAsync(IBaseItem item, IVersionDetails version, IEnumerable<Status> status, string comment) => Task.FromResult(true);

    public Task UpdateCommentAsync(IComment comment, string text) => Task.FromResult(true);

    public Task RemoveVariantAsync(IBaseItem mItem, IVersionVariant variant) => Task.FromResult(true);

    public Task<IEnumerable<IVersionVariant>> GetVersionVariantsAsync(IVersionDetails version, CancellationToken cancellation) => Task.FromResult(Enumerable.Empty<IVersionVariant>());

    /// <summary>
    /// Zero agrees with the empty sequence from GetVersionVariantsAsync.
    /// </summary>
    public Task<int> GetVersionVariantsCount(IVersionDetails version, CancellationToken cancellation) => Task.FromResult(0);

    public VersionPublisher Publisher => null;

    /// <summary>
    /// Validation succeeds for any item, so a caller that validates first and then calls
    /// AddNewVersionAsync gets a Cancelled result only at the add step.
    /// </summary>
    public Task<ValidateForNewVersionResult> ValidateForNewVersionAsync(ItemNewVersionContentSourcePair item, CancellationToken cancellation) => Task.FromResult(ValidateForNewVersionResult.Successful);

    #endregion Versions content and previews methods

    #endregion IVersionControlSystem members
  }
}
