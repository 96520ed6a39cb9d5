using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Contains data about changes to version control system
    /// </summary>
    public class VersionActivity
    {
        /// <summary>
        /// Time when activity was trigerred
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Name of version control system member, that trigerred activity
        /// </summary>
        public string MemberName { get; private set; }

        /// <summary>
        /// Event that trigerred this activity.
        /// </summary>
        public object Event { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timestamp"><see cref="Timestamp"/></param>
        /// <param name="memberName"><see cref="MemberName"/></param>
        /// <param name="evnt"><see cref="Event"/></param>
        public VersionActivity(DateTime timestamp, string memberName, object evnt)
        {
            // The values are stored exactly as given, with no checks, so MemberName and Event may
            // be null. Event is typed as object, so readers must test its runtime type before they
            // use it.
            this.Timestamp = timestamp;
            this.MemberName = memberName;
            this.Event = evnt;
        }
    }

    /// <summary>
    /// Base class for all version control system plugins. By inhereting this class and applying attribute <see cref="Connecter.VersionControlSystemExportAttribute"/> you can make your own custom version control plugin.
    /// </summary>
    /// <remarks>
    /// This class is not a true interface and it can be changed by adding new members. This is due to creating unbreakable chain of dependent contract versions.
    /// This class is impossible to change w/o changing the whole chain. Thus, this is just because we loose the ability to avoid changing contract.
    /// </remarks>
    internal abstract class IVersionControlSystemContract : IVersionControlSystem, IActionsWithExuctionStatusManager<IVersionControlItemAction>
    {
        /// <summary>
        /// Gets flag that indicates if version control system is enabled (e.g. supports all required plugins)
        /// </summary>
        public bool IsEnabled { get { return false; } }
        /// <summary>
        /// Occurs when is enabled status has changed
        /// </summary>
        public event EventHandler IsEnabledChanged;
        /// <summary>
        /// Gets availability status of version control system.
        /// </summary>
        public VersionControlSystemStatus Status { get { return VersionControlSystemStatus.Available; } }
        /// <summary>
        /// Gets version control actions.
        /// </summary>
        public IEnumerable<IVersionControlItemAction> Actions { get { return null; } }
        /// <summary>
        /// Workaround... This event must occur when new actions are available for any reason.
        /// Corollary, that all newly added actions must be run before this event gets callled.
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<IVersionControlItemAction>> ActionsAvailable;
        /// <summary>
        /// Workaround... This event must occur when new actions are removed for any reason.
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;
        /// <summary>
        /// Occurs when action has started.
        /// </summary>
        public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionStarted;
        /// <summary>
        /// Occurs when action has finished.
        /// </summary>
        public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionFinished;
        /// <summary>
        /// Must be 0 if previews are not supported, otherwise a non-negative number.
        /// </summary>
        public int MaxPreviewsCount { get { return 0; } }
        /// <summary>
        /// Must be null, if not supported.
        /// </summary>
        public IReadOnlyList<FileExtension> SupportedPreviewExtensions { get { return null; } }
        /// <summary>
        /// Gets or sets directory path for version downloads.
        /// </summary>
        public DirectoryPath VersionDownloadsDirectoryPath { get { return null; } set { } }
        /// <summary>
        /// Gets publisher for version.
        /// </summary>
        public VersionPublisher Publisher { get { return null; } }
        /// <summary>
        /// Gets interval for version comments update
        /// </summary>
        public TimeSpan CommentsUpdateInterval { get { return default(TimeSpan); } }
        /// <summary>
        /// Checks if version control system support current <see cref="CurrentWorkspaceSettings"/>
        /// </summary>
        public bool IsSupportedForCurrentWorkspace { get { return false; } }
        /// <summary>
        /// Adds comment to version
        /// </summary>
        /// <param name="item">Item info <see cref="IBaseItem"/> </param>
        /// <param name="version">Version of the item's file content</param>
        /// <param name="text">Text of the comment</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">CommentAdditionFailed</exception>
        public Task AddCommentToVersionAsync(IBaseItem item, IVersionDetails version, string text){ return null; }
        /// <summary>
        /// v2: Adds new variant to the latest full version. <paramref name="items">New files from one source - batch processing is highly recommended</paramref>
        /// </summary>
        /// <remarks>
        /// Version control system can request previews here: 
        /// <see cref="ItemNewVariantContentSourcePair.ContentSource"/> 
        /// calling GetCustomPreviewSource1Async, GetCustomPreviewSource2Async, GetCustomPreviewSource3Async
        /// and GetCustomVersionPreviewThumb1Async, GetCustomVersionPreviewThumb2Async, GetCustomVersionPreviewThumb3Async
        /// Number of inputs must match number of outputs!! If not - <see cref="UserVisibleException"/> must be thrown.
        /// Inputs and outputs are expected to be in the same order.
        /// </remarks>
        /// <param name="items">Files to add to repo.</param>
        /// <param name="uploadProgress">Uploading progress, may be null.</param>
        /// <param name="description">Description for the new version of variants.</param>
        /// <param name="customPreviewSources">
        /// Required if <see cref="MaxPreviewsCount"/> is not zero.
        /// You must use exactly <see cref="MaxPreviewsCount"/> in the collection or none (if none of the preview was specified by plugin).
        /// Previews will be exported into the same folder as version content is located.
        /// Preview's display name will be created from export name: (VersionExportName_v{0}).
        /// If format of the preview <see cref="SupportedPreviewExtensions"/>.
        /// </param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">VariantAdditionFailed</exception>
        public Task<IEnumerable<AddNewVersionResult>> AddNewVariantAsync(IEnumerable<ItemNewVariantContentSourcePair> items, string description, IEnumerable<CustomVersionPreviewSource> customPreviewSources, IProgress<StoreFileContentProgressData> uploadProgress){ return null; }
        /// <summary>
        /// Adds new full version to the item
        /// </summary>
        /// <remarks>
        /// Version control system can request previews here: 
        /// <see cref="ItemNewVersionContentSourcePair.ContentSource"/> 
        /// calling GetCustomPreviewSource1Async, GetCustomPreviewSource2Async, GetCustomPreviewSource3Async
        /// and GetCustomVersionPreviewThumb1Async, GetCustomVersionPreviewThumb2Async, GetCustomVersionPreviewThumb3Async
        /// Number of inputs must match number of outputs!! If not - <see cref="UserVisibleException"/> must be thrown.
        /// Inputs and outputs are expected to be in the same order.
        /// </remarks>
        /// <param name="items">New files from multple sources, statuses and comment</param>
        /// <param name="uploadProgress">Uploading progress, may be null.</param>
        /// <param name="description">Description of the version to be showed in Version history tab.</param>
        /// <param name="statuses">Any statuses wanted for this new version.</param>
        /// <param name="comment">Any comment wanted for this new version.</param>
        /// <param name="customPreviewSources">
        /// Required if <see cref="MaxPreviewsCount"/> is not zero.
        /// You must use exactly <see cref="MaxPreviewsCount"/> in the collection or none (if none of the preview was specified by plugin).
        /// Previews will be exported into the same folder as version content is located.
        /// Preview's display name will be created from export name: (VersionExportName_v{0}).
        /// If format of the preview <see cref="SupportedPreviewExtensions"/>
        /// </param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">NewVersionAdditionFailed</exception>
        public Task<IEnumerable<AddNewVersionResult>> AddNewVersionAsync(IEnumerable<ItemNewVersionContentSourcePair> items, string description, IEnumerable<Status> statuses, string comment, IEnumerable<CustomVersionPreviewSource> customPreviewSources, IProgress<StoreFileContentProgressData> uploadProgress){ return null; }
        /// <summary>
        /// Updates statuses of specified version
        /// </summary>
        /// <param name="item">Item to work with</param>
        /// <param name="version">Version for the statuses update. May be old one.</param>
        /// <param name="status">New value of statuses. Status of none means remove status</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">StatusUpdateFailed</exception>
        public Task AddStatusToVersionAsync(IBaseItem item, IVersionDetails version, Status status){ return null; }
        /// <summary>
        /// Gets maximum size for the preview, bytes.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public long GetMaxPreviewFileSize(FileExtension format){ return 0L; }
        /// <summary>
        /// Gets history for specified version.
        /// </summary>
        /// <param name="version">Version with explicit details. You only can ask for history of specific version.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        public Task<IEnumerable<VersionActivity>> GetActivityHistoryAsync(IVersionDetails version){ return null; }
        /// <summary>
        /// Gets comments for version control system
        /// </summary>
        /// <param name="version">Version with explicit details. You only can ask for comments of specific version.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">CommentAdditionFailed</exception>
        public Task<IEnumerable<IComment>> GetCommentsAsync(IVersionDetails version){ return null; }
        /// <summary>
        /// Gets custom version preview source, intended to be used when customizing new version creation.
        /// </summary>
        /// <param name="customPreviewFilePath">Path to the file that will be converted into preview</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        public Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync(FilePath customPreviewFilePath, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets status of file content for item.
        /// </summary>
        /// <param name="item">Item to request status of file content</param>
        /// <param name="options">Options for file content status verification</param>
        /// <param name="cancellation">Cancelleation token.</param>
        /// <returns>Task is successful if status was queried. Result contains status and additional data for statuses.</returns>
        public Task<FileContentStatusResult> GetFileContentStatusForItemAsync(IBaseItem item, GetFileContentStatusOptions options, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Download preview asynchronously.
        /// </summary>
        /// <param name="item">Item to download version previews to</param>
        /// <param name="preview">Preview to download</param>
        /// <param name="cancellation">Cancellation token, can be used when chain should be canceled.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        /// <exception cref="IOException">In case download was failed due to IOProblems</exception>
        /// <see cref="FileStatus"/>
        /// <see cref="VersionControlSystemStatus"/>
        public Task<DownloadVersionFileContentResult> GetPreviewContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Download preview asynchronously.
        /// </summary>
        /// <param name="item">Item to download version previews to</param>
        /// <param name="preview">Preview to download</param>
        /// <param name="cancellation">Cancellation token, can be used when chain should be canceled.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        /// <exception cref="IOException">In case download was failed due to IOProblems</exception>
        /// <see cref="FileStatus"/>
        /// <see cref="VersionControlSystemStatus"/>
        public Task<GetVersionFileContentResult> GetPreviewContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Download preview thumbnail synchronously.
        /// </summary>
        /// <param name="item">Item info <see cref="IBaseItem"/></param>
        /// <param name="preview">Preview to download</param>
        /// <param name="cancellation">Cancellation token, can be used when chain should be canceled.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        /// <exception cref="IOException">In case download was failed due to IOProblems</exception>
        /// <see cref="FileStatus"/>
        /// <see cref="VersionControlSystemStatus"/>
        public Task<DownloadVersionFileContentResult> GetPreviewThumbnailContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Download preview thumbnail asynchronously.
        /// </summary>
        /// <param name="item"><see cref="IBaseItem"/></param>
        /// <param name="preview">Preview to download</param>
        /// <param name="cancellation">Cancellation token, can be used when chain should be canceled.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        /// <exception cref="IOException">In case download was failed due to IOProblems</exception>
        public Task<GetVersionFileContentResult> GetPreviewThumbnailContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets running action type for file content for item.
        /// </summary>
        /// <param name="item">Item <see cref="IBaseItem"/> to request running action of version control system</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns></returns>
        public Task<VersionControlActionType> GetRunningActionTypeForItemAsync(IBaseItem item, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets single version for specified version.
        /// </summary>
        /// <param name="item">Item details <see cref="IBaseItem"/></param>
        /// <param name="version">Version details of specific version</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        public Task<IItemVersion> GetVersionAsync(IBaseItem item, IVersionDetails version, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets versions for item asynchronously
        /// </summary>
        /// <param name="item">Item <see cref="IBaseItem"/> to request versions</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        public Task<IEnumerable<IItemVersion>> GetVersionsForItemAsync(IBaseItem item, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets variants for version.
        /// </summary>
        /// <param name="version">Version to get variants for</param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        public Task<IEnumerable<IVersionVariant>> GetVersionVariantsAsync(IVersionDetails version, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets number of variants for version.
        /// </summary>
        /// <param name="version">Version to get variants for</param>
        /// <param name="cancellation">Cancellation token. If token gets canceled task will be still executed but canceled action won't be canceled. But do canceled task.</param>
        /// <returns></returns>
        public Task<int> GetVersionVariantsCount(IVersionDetails version, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Checks if current user has rights to performe specific version control action
        /// </summary>
        /// <param name="type">Version control action type <see cref="VersionControlActionType"/></param>
        /// <returns>Flag that represents pemission.</returns>
        public bool HasPermissionsForAction(VersionControlActionType type){ return false; }
        /// <summary>
        /// Checks if current user has rights to change statuses of existing version.
        /// </summary>
        /// <returns>Flag that represents pemission.</returns>
        public bool HasPermissionsToChangeWorkflowsStatuses(){ return false; }
        /// <summary>
        /// Checks if current user has rights to comment revisions.
        /// </summary>
        /// <returns>Flag that represents pemission.</returns>
        public bool HasPermissionsToComment(){ return false; }
        /// <summary>
        /// Check if there is item running or pending version control actions.
        /// </summary>
        /// <remarks>If action status is <see cref="ActionExecutionStatus.Error"/> and action hasn't been removed, task returns false</remarks>
        /// <param name="item">Item <see cref="IBaseItem"/> to request version control actions.</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        public Task<bool> HasRunningOrPendingActionsForItemAsync(IBaseItem item, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Checks if version content is available at the current <see cref="IBaseItem.DownloadsDirectoryPath"/> directory.
        /// </summary>
        /// <param name="item"><see cref="IBaseItem"/></param>
        /// <param name="revision">Version details that object will download</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>True if content is available (be it in old or new state).</returns>
        public Task<bool> IsContentForVersionAvailablAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Check if downloading is in progress for specific version.
        /// </summary>
        /// <param name="item"><see cref="IBaseItem"/></param>
        /// <param name="revision">Version details that object will download</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>True if for specific version for version downloading is in progress.</returns>
        public Task<bool> IsDownloadingContentForAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Checks if version content is available to the current <see cref="IBaseItem.DownloadsDirectoryPath"/> directory.
        /// </summary>
        /// <param name="item">Item info <see cref="IBaseItem"/></param>
        /// <param name="revision">Version details that object will contribute to review session.</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>True if version is available at current <see cref="IBaseItem.DownloadsDirectoryPath"/> directory as part of current workspace folder.</returns>
        public Task<bool> IsFileContentAvailablForReviewAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Loads default preview for default version
        /// </summary>
        /// <param name="item">Item to download version previews to</param>
        /// <param name="cancellation">Cancellation token, can be used when chain should be canceled.</param>
        /// <returns>Picture with default preview for default version of specified item or null. Exception is in case error only is.</returns>
        /// <exception cref="IOException">In case download was failed due to IOProblems</exception>
        /// <see cref="VersionControlSystemStatus"/>
        public Task<BitmapSource> LoadDefaultVersionPreviewThumbnailAsync(IBaseItem item, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Remvoes finished actions of all items. <see cref="VersionControlActionType"/>
        /// </summary>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        public Task RemoveFinishedActionsAsync(){ return null; }
        /// <summary>
        /// Removes selected items from version control.
        /// </summary>
        /// <param name="items">Items to remove from versioning</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">ItemsRemovalFailed</exception>
        public Task RemoveFromVersionControlAsync(IEnumerable<IBaseItem> items){ return null; }
        /// <summary>
        /// Removes variants from version control.
        /// </summary>
        /// <param name="item">Item to work with</param>
        /// <param name="variant">Varians to remove.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        public Task RemoveVariantAsync(IBaseItem item, IVersionVariant variant){ return null; }
        /// <summary>
        /// Reverts file content changes to latest full version.
        /// </summary>
        /// <param name="items">Data to revert.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">ItemRevertionFailed if ALL items were failed.</exception>
        public Task<IEnumerable<RevertFileContentToVersionResult>> RevertFileContentToLatestVersionAsync(IEnumerable<IBaseItem> items){ return null; }
        /// <summary>
        /// Reverts file content changes to version.
        /// </summary>
        /// <param name="item">Item to revert to version</param>
        /// <param name="version">Version details to revert to</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">ItemRevertionFailed</exception>
        public Task<RevertFileContentToVersionResult> RevertFileContentToVersionAsync(IBaseItem item, IVersionDetails version){ return null; }
        /// <summary>
        /// Review versions using plugins own strategy (e.g. Web view)
        /// </summary>
        /// <param name="item"></param>
        /// <param name="revisions">Version to review. Should be in one part of version chain.</param>
        public Task<ReviewVersionsResult> ReviewRevisionsAsync(IBaseItem item, IEnumerable<IRevisionDetails> revisions)
        {
            // Every member of this base returns a fixed default. Task-returning members return
            // null rather than a task, bool members return false, and counts and sizes return
            // zero. Any plugin that derives from it must override every member it wants to be
            // used.
            return null;
        }
        /// <summary>
        /// Revert version.
        /// </summary>
        /// <param name="items">Items to revert</param>
        /// <param name="description">New version's description</param>
        /// <param name="uploadProgress">Uploading progress, may be null.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">ItemRollbackFailed if all items failed to rollback successfully.</exception>
        public Task<IEnumerable<RollbackToVersionResult>> RollbackToVersionAsync(IEnumerable<ItemRollbackToRevisionData> items, string description, IProgress<StoreFileContentProgressData> uploadProgress){ return null; }
        /// <summary>
        /// Updates comment text.
        /// </summary>
        /// <param name="comment">Comment to update</param>
        /// <param name="text">Comment text</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">CommentUpdateFailed</exception>
        public Task UpdateCommentAsync(IComment comment, string text){ return null; }
        /// <summary>
        /// Updates statuses of specified version
        /// </summary>
        /// <param name="item">Item to work with</param>
        /// <param name="version">Version to update</param>
        /// <param name="statuses">New value of statuses</param>
        /// <param name="comment">Comment for new statuses. No comment will be added if string is null or empty.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">StatusesUpdateFailed</exception>
        public Task UpdateStatusesAsync(IBaseItem item, IVersionDetails version, IEnumerable<Status> statuses, string comment){ return null; }
        /// <summary>
        /// Validates version before new version will be added.
        /// </summary>
        /// <param name="item">Item to work with</param>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>Task is return if success or exception in another case.</returns>
        /// <exception cref="UserVisibleException">FileNewVersionValidationFailed</exception>
        public Task<ValidateForNewVersionResult> ValidateForNewVersionAsync(ItemNewVersionContentSourcePair item, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Downloads (if needed) version file content asynchronously.
        /// </summary>
        /// <param name="item">IItem info <see cref="IBaseItem"/></param>
        /// <param name="revision">Version details that object will download</param>
        /// <param name="cancellation">Cancellation token, can be used when chain should be canceled.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is or cancellation is requested.</returns>
        /// <exception cref="IOException">In case download was failed due to IOProblems. It is still indication that content is not available and review must be offline</exception>
        /// <exception cref="UserVisibleException">In case version is not downloaded yet and error appears during downloading version</exception>
        /// <see cref="FileStatus"/>
        /// <see cref="VersionControlSystemStatus"/>
        public Task<DownloadVersionFileContentResult> GetRevisionContentAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation){ return null; }
        /// <summary>
        /// Gets all version control actions running or pending or waiting to be removed
        /// </summary>
        /// <param name="cancellation">Cancellation token.</param>
        /// <returns>Task with succcess or error result. Exception is in case error only is.</returns>
        public Task<IEnumerable<IVersionControlItemAction>> GetAllActionsAsync(CancellationToken cancellation){ return null; }
    }
}
