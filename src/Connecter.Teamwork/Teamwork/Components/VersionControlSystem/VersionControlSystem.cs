/*
 * Gives the teamwork module one shared version-control service for the active workspace. It queues
 * item actions in a batch executor and reports on them, checks the user's version-control
 * permissions, and finds downloaded revision files on disk. It also reads item versions and
 * variants through workspace queries. The constructor stores the injected services, creates a temp
 * folder for preview downloads and subscribes to the executor's four action events and to
 * catalogue-loaded and shutdown messages. The service starts NotAvailable and disabled. Action
 * queries scan the executor's Actions, while each version query runs one lambda inside a workspace
 * query context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;

using sybelio;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    [Export(typeof(Connecter.Teamwork.Components.VersionControlSystem.VersionControlSystem))]
    [Export(typeof(IVersionControlSystem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal partial class VersionControlSystem : IVersionControlSystem, IActionsWithExuctionStatusManager<IVersionControlItemAction>, IActionsWithExuctionStatusManager
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IConnecterAppApi mConnecterAppApi;
        private readonly IImageFilesManager mImageFilesManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly ITransactionManager mTransactionManager;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ICachedFileInfoDataProvider mCachedFileInfoDataProvider;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly VersionControlSystemSettingsProvider mSettingsProvider;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IStorageSchema mStorageSchema;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        /// <summary>
        /// Holds the queue of version-control actions. Actions, GetAllActionsAsync and
        /// HasRunningOrPendingActionsForItemAsync all read from it, and its four events are
        /// subscribed in the constructor.
        /// </summary>
        private readonly VersionControlActionsBatchExecutor mBatchExecutor;
        /// <summary>
        /// Chosen once per instance as a random temp data directory and kept for the instance's
        /// lifetime.
        /// </summary>
        private readonly DirectoryPath mPreviewDownloadsDirectoryPath;

        private bool mShowUpdateToLatestVersionWarning;
        private IStorageProvider mStorageProvider;

        /// <summary>
        /// The as-cast yields null when no user is active or the active user is not a hosted
        /// teamwork user, so Publisher needs such a user to be signed in.
        /// </summary>
        private IHostedTeamworkWorkspaceUser User { get { return mTeamworkModuleState.ActiveUser as IHostedTeamworkWorkspaceUser; } }

        public event EventHandler IsEnabledChanged;

        [ImportingConstructor]
        public VersionControlSystem(
            sybelio.IO.IFileSystem fileSystem,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            IConnecterAppApi connecterAppApi,
            ISettingsManager settingsManager,
            ITransactionManager transactionManager,
            ITeamworkModuleState teamworkModuleState,
            ICurrentStateService currentStateService,
            VersionControlSystemSettingsProvider settings,
            IPermissionsManager permissionsManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ICachedFileInfoDataProvider cachedFileInfoDataProvider,
            IPopupNotificationsQueue popupNotificationsQueue,
            IPreviewsGenerator previewsGenerator,
            IItemPreviewsManager itemPreviewsManager,
            IImageFilesManager imageFilesManager,
            IStorageSchema storageSchema,
            IRootRepositoriesContainer rootRepositoriesContainer)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mConnecterAppApi = connecterAppApi;
            mTeamworkModuleState = teamworkModuleState;
            mSettingsProvider = settings;
            mPreviewsGenerator = previewsGenerator;
            mItemPreviewsManager = itemPreviewsManager;
            mPermissionsManager = permissionsManager;
            mCurrentStateService = currentStateService;
            mTransactionManager = transactionManager;
            mImageFilesManager = imageFilesManager;
            mStorageSchema = storageSchema;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCachedFileInfoDataProvider = cachedFileInfoDataProvider;
            // Each instance gets its own random directory, so preview downloads from separate
            // instances do not share a folder.
            mPreviewDownloadsDirectoryPath = settingsManager.GetRandomTempDataDirectory();

            // Stays NotAvailable until later initialization changes it, so callers see no version
            // control right after construction.
            Status = VersionControlSystemStatus.NotAvailable;

            mBatchExecutor = new VersionControlActionsBatchExecutor(permissionsManager, popupNotificationsQueue);
            // All four executor events are handled here, so listeners of this service's events
            // depend on these subscriptions being made before any action is queued.
            mBatchExecutor.ActionsAvailable += OnBatchExecutorActionAvailableEventHandler;
            mBatchExecutor.ActionsRemoved += OnBatchExecutorActionsRemovedEventHandler;
            mBatchExecutor.ActionStarted += OnBatchExecutorActionStartedEventHandler;
            mBatchExecutor.ActionFinished += OnBatchExecutorActionFinishedEventHandler;

            // Registered to run on the UI thread, so the handler may touch UI-bound state when
            // catalogued items finish loading.
            MessageBus.RegisterEventHandler<CataloguedItemsLoaded>(OnCataloguedItemsLoadedEventHandler, EventRegistrationOptions.ExecuteOnUIThread);
            // The returned task is not awaited, so the directory may still be being created when
            // the constructor returns.
            mFileSystem.CreateDirectoryIfNotExistsAsync(mPreviewDownloadsDirectoryPath);
            // Registers for the application shutdown message by its string name; a different name
            // would not match.
            messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnAppIsShuttingDownMessageHandler);
        }

        /// <summary>
        /// Exposes the initialization to other code in the assembly and completes when
        /// InitializeInternalAsync completes.
        /// </summary>
        internal async Task InitializeAsync()
        {
            await InitializeInternalAsync();
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            private set
            {
                // Skipping unchanged values means IsEnabledChanged fires only on a real
                // transition, such as false to true, and never for a repeated assignment.
                if (mIsEnabled == value)
                {
                    return;
                }
                mIsEnabled = value;
                RaiseIsEnabledChanged();
            }
        }
        public bool IsSupportedForCurrentWorkspace
        {
            // Version control applies only when a workspace is open and it is a hosted team
            // workspace (its settings and storage come from the server: InitializeInternalAsync).
            get { return mTeamworkModuleState.ActiveWorkspace != null && mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork; }
        }
        public VersionControlSystemStatus Status { get; private set; }
        public IEnumerable<IVersionControlItemAction> Actions { get { return mBatchExecutor.Actions; } }
        /// <summary>
        /// Fixed cap of 10 previews regardless of workspace or user.
        /// </summary>
        public int MaxPreviewsCount { get { return 10; } }
        public IReadOnlyList<FileExtension> SupportedPreviewExtensions { get { return VersionPreviewPolicy.SupportedPreviewExtensions; } }

        private DirectoryPath mVersionDownloadsDirectoryPath;
        private bool mIsEnabled;

        public DirectoryPath VersionDownloadsDirectoryPath
        {
            get
            {
                // The settings value is read lazily and cached on first non-empty use. While the
                // cached path is still empty, every get reads the setting again.
                if (mVersionDownloadsDirectoryPath.IsNullOrEmpty())
                {
                    mVersionDownloadsDirectoryPath = mSettingsProvider.VersionDownloadsDirectory;
                }
                return mVersionDownloadsDirectoryPath;
            }
            // Assignments go through OnNewDirectoryPathChanged instead of writing the field
            // directly, so the change can be handled beyond just storing the value.
            set { OnNewDirectoryPathChanged(value); }
        }

        public event SingleValueArgsEventHandler<IEnumerable<IVersionControlItemAction>> ActionsAvailable;
        public event SingleValueArgsEventHandler<IEnumerable<Guid>> ActionsRemoved;
        public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionStarted;
        public event SingleValueArgsEventHandler<IVersionControlItemAction> ActionFinished;

        /// <summary>
        /// Constant 15 minutes between comment refreshes.
        /// </summary>
        public TimeSpan CommentsUpdateInterval { get { return TimeSpan.FromMinutes(15); } }

        public VersionPublisher Publisher
        {
            get
            {
                // Builds a new publisher from the current user's Guid and Name on every access.
                return new VersionPublisher(User.Guid, User.Name);
            }
        }

        public Task<IEnumerable<IVersionControlItemAction>> GetAllActionsAsync(CancellationToken cancellation)
        {
            return mBatchExecutor.GetAllActionsAsync(cancellation);
        }

        public long GetMaxPreviewFileSize(FileExtension format)
        {
            return VersionPreviewPolicy.GetMaxPreviewFileSize(format);
        }

        public bool HasPermissionsForAction(VersionControlActionType type)
        {
            // Maps the action type to the permission set it needs, then asks the permissions
            // manager whether the user holds it.
            var permissions = VersionControlActionPermissionsResolver.GetPermissionsForActionType(type);
            return mPermissionsManager.HasPermissionsFor(permissions);
        }

        public bool HasPermissionsToComment()
        {
            return mPermissionsManager.HasPermissionsFor(ItemPermissions.VersionControl.Comment);
        }

        public bool HasPermissionsToChangeWorkflowsStatuses()
        {
            return mPermissionsManager.HasPermissionsFor(ItemPermissions.VersionControl.ChangeWorkflowStatus);
        }

        public async Task<bool> IsDownloadingContentForAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation)
        {
            // Only a running download counts, so a queued download for the same revision returns
            // false. The item must be the same instance, compared by reference, not just an equal
            // ID. Revisions are compared with IsSameRevisionAs. The token only stops the scan from
            // starting.
            return await Task.Run(() => Actions.OfType<DownloadFileContentForVersionAction>().Any(
                a => { return a.Status == ActionExecutionStatus.Running && ReferenceEquals(a.Item, item) && a.Params.Revision.IsSameRevisionAs(revision); }),
                cancellation);
        }

        public async Task<bool> HasRunningOrPendingActionsForItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            return await mBatchExecutor.HasRunningOrPendingActionsForItemAsync(item, cancellation);
        }

        public async Task<bool> IsFileContentAvailablForReviewAsync(IBaseItem item, IRevisionDetails revision, CancellationToken cancellation)
        {
            return await Task.Run(() =>
            {
                // With no download directory configured, no file can exist, so the method answers
                // false without touching the file system.
                if (VersionDownloadsDirectoryPath.IsNullOrEmpty()) return false;

                // The path is derived from the directory, the item and the revision, so each
                // revision of an item maps to its own file, and availability means only that this
                // file exists.
                var filePath = ItemDownloadLocationProvider.GetDownloadFilePath(VersionDownloadsDirectoryPath, item, revision);
                return mFileSystem.FileExists(filePath);
            }, cancellation);
        }

        public async Task<VersionControlActionType> GetRunningActionTypeForItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            return await Task.Run(() =>
            {
                // Only the first running action is checked. For example, if action A runs for item
                // X and action B runs for item Y, asking about Y finds A, and the method returns
                // the default type.
                var action = Actions.FirstOrDefault(a => a.Status == ActionExecutionStatus.Running);
                if (action != null && ReferenceEquals(action.Item, item))
                    return action.Type;
                // The default enum value signals that no action is running for this item.
                return default(VersionControlActionType);
            }, cancellation);
        }

        public async Task<IEnumerable<long>> GetVerionedItemIDsAsync(CancellationToken cancellation)
        {
            // Runs inside a workspace query context and returns the IDs of the items that have
            // versions.
            return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().GetIDsForVersionedItems(), cancellation);
        }

        public async Task<IItemVersion> GetVersionAsync(IBaseItem item, IVersionDetails version, CancellationToken cancellation)
        {
            // Looks the version up by the item's ID together with the version number, not by the
            // version's own ID.
            return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().GetVersion(item.ID, version.VersionNumber), cancellation);
        }

        public async Task<IEnumerable<IItemVersion>> GetVersionsForItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().GetVersionsForItem(item.ID), cancellation);
        }

        public async Task<int> GetVersionVariantsCount(IVersionDetails version, CancellationToken cancellation)
        {
            // Counts variants by the version's ID inside the query, without loading the variants
            // themselves.
            return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().GetVariantsCount(version.ID), cancellation);
        }

        public async Task<IEnumerable<IVersionVariant>> GetVersionVariantsAsync(IVersionDetails version, CancellationToken cancellation)
        {
            return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
                ctx =>
                {
                    // Loads the version entity by ID in the same query context and returns its
                    // Variants collection from there.
                    var versionEntity = ctx.ItemVersionsProvider().GetVersionByID(version.ID);
                    return versionEntity.Variants;
                }, cancellation);
        }
    }
}
