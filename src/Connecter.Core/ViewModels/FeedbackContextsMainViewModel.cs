/*
 * Manages the feedback contexts shown for one feedback target and tracks which one is current.
 * Asset contexts (entity-type) and added contexts (external images or preview-state snapshots) sit
 * in two observable lists, and WPF views are exposed over both lists. Reads and writes of
 * workspace data go through mBehavior, which InitializeBehavior picks by target type;
 * InitializeAsync or SetState must run before any member that uses it. Adding a view model to
 * either list makes the collection handler subscribe to its IsSelected changes and load its
 * thumbnail. Selecting a view model then goes through HandleIsSelectedChagned, which may ask the
 * user before it swaps CurrentContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Connecter.Components.Feedback;
using Connecter.Components.Lightbox;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Target and FeedbackManager return null until a behavior exists, but GetFeedbackState and the
    /// add and remove methods dereference mBehavior directly, so they need InitializeAsync or
    /// SetState to have run first.
    /// </summary>
    public class FeedbackContextsMainViewModel : BaseViewModel
    {
        /// <summary>
        /// Every IsSelected change of every context view model passes through this one guard
        /// instance, including the nested changes the selection handler makes itself.
        /// </summary>
        private readonly EventCascadeGuard mSelectionGuard = new EventCascadeGuard();

        internal IItemsManager ItemsManager { get; private set; }

        internal IMessageDialog MessageDialog { get; private set; }

        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        internal IPreviewsGenerator PreviewsGenerator { get; private set; }

        internal IDispatcherService DispatcherService { get; private set; }

        internal IFileBrowserDialog FileBrowserDialog { get; private set; }

        internal IFeedbackLocalStorage FeedbackLocalStorage { get; private set; }

        internal ITeamworkModuleState TeamworkModuleState { get; private set; }

        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        internal ICataloguedItemsContainer CataloguedItemsContainer { get; private set; }

        internal ILightboxPresenterService LightboxPresenterService { get; private set; }

        /// <summary>
        /// Set by EnableAddContextFromCurrentPreviewState; while it is null the matching command is
        /// hidden and AddContextFromCurrentPreviewStateAsync does nothing.
        /// </summary>
        private Func<IFeedbackContext> mCreateContextFromCurrentPreviewState;

        /// <summary>
        /// Handed to each FeedbackContextViewModel when it is constructed, so replacing this field
        /// later only affects view models created after the change.
        /// </summary>
        private Func<IFeedbackContext, CancellationToken, Task<System.Windows.Media.Imaging.BitmapSource>> mProvideCustomPreviewAction;

        public FeedbackTarget Target
        {
            get
            {
                if (mBehavior != null)
                {
                    return mBehavior.Target;
                }

                return null;
            }
        }

        private readonly IItemsFeedbackManager mItemsFeedbackManager;

        private readonly IItemVersionsFeedbackManager mItemVersionsFeedbackManager;

        /// <summary>
        /// Replaced on each InitializeBehavior call; a target type other than Item or ItemVersion
        /// leaves the previous behavior in place.
        /// </summary>
        private IFeedbackContextsMainViewModelBehavior mBehavior;

        public IFeedbackManager FeedbackManager
        {
            get
            {
                if (mBehavior != null)
                {
                    return mBehavior.FeedbackManager;
                }

                return null;
            }
        }

        private bool mIsPanelCollapsed;

        public bool IsPanelCollapsed
        {
            get
            {
                return mIsPanelCollapsed;
            }
            set
            {
                if (mIsPanelCollapsed == value)
                {
                    return;
                }

                mIsPanelCollapsed = value;
                OnPropertyChanged("IsPanelCollapsed");

                // Runs only on a real change, after the property notification has gone out.
                OnIsPanelCollapsedChanged();
            }
        }

        /// <summary>
        /// The contexts panel starts collapsed until SetState or the expand command changes it.
        /// </summary>
        private bool mIsContextsPanelCollapsed = true;

        public bool IsContextsPanelCollapsed
        {
            get
            {
                return mIsContextsPanelCollapsed;
            }
            set
            {
                if (mIsContextsPanelCollapsed == value)
                {
                    return;
                }

                mIsContextsPanelCollapsed = value;
                OnPropertyChanged("IsContextsPanelCollapsed");
            }
        }

        private FeedbackContextViewModel mCurrentContext;

        public FeedbackContextViewModel CurrentContext
        {
            get
            {
                return mCurrentContext;
            }
            set
            {
                // Reference comparison, so assigning the same view model again raises no
                // notifications.
                if (object.ReferenceEquals(mCurrentContext, value))
                {
                    return;
                }

                if (mCurrentContext != null)
                {
                    // Clearing the old flag first keeps at most one view model marked
                    // IsCurrentContext.
                    mCurrentContext.IsCurrentContext = false;
                }

                OnPropertyChanging("CurrentContext");
                mCurrentContext = value;
                // The new value is dereferenced here, so the setter expects a non-null view model.
                mCurrentContext.IsCurrentContext = true;
                OnPropertyChanged("CurrentContext");
            }
        }

        /// <summary>
        /// Holds the entity-type contexts; its view is unsorted, so the view shows list order.
        /// </summary>
        private readonly ObservableCollectionEx<FeedbackContextViewModel> mAssetContexts;

        private readonly ListCollectionView mAssetContextsCollectionView;

        public ICollectionView AssetContexts
        {
            get
            {
                return mAssetContextsCollectionView;
            }
        }

        /// <summary>
        /// Holds the non-entity contexts; only this list's view is given a custom sort order.
        /// </summary>
        private readonly ObservableCollectionEx<FeedbackContextViewModel> mFeedbackContexts;

        private readonly ListCollectionView mFeedbackContextsCollectionView;

        public ICollectionView FeedbackContexts
        {
            get
            {
                return mFeedbackContextsCollectionView;
            }
        }

        public DropDownMenuViewModel ContextsDropDownMenuViewModel { get; private set; }

        public FeedbackCommentsViewModel FeedbackCommentsViewModel { get; private set; }

        public DelegateCommand CollapseContextsPanelCommand { get; private set; }

        private void CollapseContextsPanelCommandAction()
        {
            IsContextsPanelCollapsed = true;
        }

        public DelegateCommand ExpandContextsPanelCommand { get; private set; }

        private void ExpandContextsPanelCommandAction()
        {
            IsContextsPanelCollapsed = false;
        }

        /// <summary>
        /// Collapsing the panel selects the first asset context, which through the IsSelected
        /// handler makes it current; with no asset contexts First throws.
        /// </summary>
        private void OnIsPanelCollapsedChanged()
        {
            if (IsPanelCollapsed)
            {
                mAssetContexts.First().IsSelected = true;
            }
        }

        public ViewModelCommand AddContextFromCurrentPreviewStateCommand { get; private set; }

        private void AddContextFromCurrentPreviewStateCommandAction()
        {
            // Not awaited; the async method catches and reports its own exceptions.
            AddContextFromCurrentPreviewStateAsync();
        }

        public ViewModelCommand AddContextFromAnotherAssetCommand { get; private set; }

        private void AddContextFromAnotherAssetCommandAction()
        {
            // Not awaited; the bool result is dropped, and the method handles its own errors.
            AddContextFromAnotherAssetAsync();
        }

        /// <summary>
        /// Raised for a browsed file that is not an image, so that a subscriber can add that kind
        /// of asset.
        /// </summary>
        private SingleValueArgsEventHandler<FilePath> mAddContextFromExternalAssetRequested;

        public event SingleValueArgsEventHandler<FilePath> AddContextFromExternalAssetRequested
        {
            // Lock-free subscribe: the combined delegate is only stored if the field still holds
            // the value that was read, otherwise the loop re-reads and retries, so concurrent
            // subscribers are not lost.
            add
            {
                SingleValueArgsEventHandler<FilePath> eventHandler;
                SingleValueArgsEventHandler<FilePath> previousEventHandler;

                do
                {
                    eventHandler = mAddContextFromExternalAssetRequested;
                    SingleValueArgsEventHandler<FilePath> newEventHandler = (SingleValueArgsEventHandler<FilePath>)Delegate.Combine(eventHandler, value);
                    previousEventHandler = System.Threading.Interlocked.CompareExchange(ref mAddContextFromExternalAssetRequested, newEventHandler, eventHandler);
                }
                while (previousEventHandler != eventHandler);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged.
                SingleValueArgsEventHandler<FilePath> eventHandler;
                SingleValueArgsEventHandler<FilePath> previousEventHandler;

                do
                {
                    eventHandler = mAddContextFromExternalAssetRequested;
                    SingleValueArgsEventHandler<FilePath> newEventHandler = (SingleValueArgsEventHandler<FilePath>)Delegate.Remove(eventHandler, value);
                    previousEventHandler = System.Threading.Interlocked.CompareExchange(ref mAddContextFromExternalAssetRequested, newEventHandler, eventHandler);
                }
                while (previousEventHandler != eventHandler);
            }
        }

        private void RaiseAddContextFromExternalAssetRequested(FilePath filePath)
        {
            // Copying to a local first means a concurrent unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var eventHandler = mAddContextFromExternalAssetRequested;

            if (eventHandler != null)
            {
                eventHandler.Invoke(this, new SingleValueEventArgs<FilePath>(filePath));
            }
        }

        /// <summary>
        /// Only stores services and builds the empty lists and commands here; no contexts are
        /// loaded until InitializeAsync or SetState.
        /// </summary>
        public FeedbackContextsMainViewModel(IItemsManager itemsManager, IMessageDialog messageDialog, IItemTypeSystem itemTypeSystem, IPreviewsGenerator previewsGenerator, IDispatcherService dispatcherService, IFileBrowserDialog fileBrowserDialog, IFeedbackLocalStorage feedbackLocalStorage, ITeamworkModuleState teamworkModuleState, IPopupNotificationsQueue popupNotificationsQueue, ICataloguedItemsContainer cataloguedItemsContainer, IItemsFeedbackManager itemsFeedbackManager, IItemVersionsFeedbackManager itemVersionsFeedbackManager, ILightboxPresenterService lightboxPresenterService)
        {
            ItemsManager = itemsManager;
            MessageDialog = messageDialog;
            ItemTypeSystem = itemTypeSystem;
            PreviewsGenerator = previewsGenerator;
            DispatcherService = dispatcherService;
            FileBrowserDialog = fileBrowserDialog;
            FeedbackLocalStorage = feedbackLocalStorage;
            TeamworkModuleState = teamworkModuleState;
            PopupNotificationsQueue = popupNotificationsQueue;
            CataloguedItemsContainer = cataloguedItemsContainer;
            mItemsFeedbackManager = itemsFeedbackManager;
            mItemVersionsFeedbackManager = itemVersionsFeedbackManager;
            LightboxPresenterService = lightboxPresenterService;

            mAssetContexts = new ObservableCollectionEx<FeedbackContextViewModel>();
            mAssetContextsCollectionView = new ListCollectionView(mAssetContexts);

            mFeedbackContexts = new ObservableCollectionEx<FeedbackContextViewModel>();
            mFeedbackContextsCollectionView = new ListCollectionView(mFeedbackContexts);
            // The comparer orders only what the view shows; mFeedbackContexts keeps insertion
            // order, which matters for RemoveContext's fallback selection.
            mFeedbackContextsCollectionView.CustomSort = new FeedbackContextsComparer();

            // Both add commands start hidden; InitializeBehavior shows the another-asset command
            // for Item targets and EnableAddContextFromCurrentPreviewState controls the other one.
            AddContextFromCurrentPreviewStateCommand = new ViewModelCommand("Add from current preview state", AddContextFromCurrentPreviewStateCommandAction, 1) { IsVisible = false };
            AddContextFromAnotherAssetCommand = new ViewModelCommand("Add from another asset", AddContextFromAnotherAssetCommandAction, 2) { IsVisible = false };

            ContextsDropDownMenuViewModel = new DropDownMenuViewModel(AddContextFromCurrentPreviewStateCommand, AddContextFromAnotherAssetCommand);

            ExpandContextsPanelCommand = new DelegateCommand(ExpandContextsPanelCommandAction);
            CollapseContextsPanelCommand = new DelegateCommand(CollapseContextsPanelCommandAction);

            // Subscribed before any item is added, so every view model that enters either list
            // gets its selection handler and thumbnail load.
            mAssetContexts.CollectionChanged += OnContextsCollectionChangedEventHandler;
            mFeedbackContexts.CollectionChanged += OnContextsCollectionChangedEventHandler;

            this.FeedbackCommentsViewModel = new FeedbackCommentsViewModel(this);
        }

        public async Task<IEnumerable<FeedbackCommentViewModel>> InitializeAsync(FeedbackTarget target)
        {
            // The behavior has to exist first because LoadContextsAsync calls
            // mBehavior.GetFeedbackAsync.
            InitializeBehavior(target);

            return await LoadContextsAsync();
        }

        public FeedbackState GetFeedbackState(IEnumerable<CommentState> commentStates)
        {
            // Snapshot of the current UI state; CurrentContext must be set, which the loading
            // paths do by selecting a context.
            return new FeedbackState(mBehavior.Target, CurrentContext.FeedbackContext, GetAssetContexts(), GetFeedbackContexts(), commentStates, IsContextsPanelCollapsed);
        }

        public void SetState(FeedbackState state)
        {
            // Restores from a saved snapshot and does not fetch contexts through the behavior.
            InitializeBehavior(state.Target);

            IsContextsPanelCollapsed = state.IsContextsPanelInCollapsedMode;

            // The collection handler only acts on Add and Remove, so existing view models are
            // detached and disposed here before the lists are cleared.
            DisposeVMs();
            mAssetContexts.Clear();
            mFeedbackContexts.Clear();

            FeedbackContextViewModel contextToSelect = null;

            foreach (var contextState in state.AssetContexts)
            {
                var vm = new FeedbackContextViewModel(this, contextState, mProvideCustomPreviewAction);
                // Adding raises Add, which hooks selection handling and starts the thumbnail load
                // for the restored view model.
                mAssetContexts.Add(vm);

                // Matched by object reference, so the saved current context must be the same
                // instance held in a context state; if both loops match, the feedback-context
                // match wins because it is assigned last.
                if (object.ReferenceEquals(state.CurrentContext, contextState.FeedbackContext))
                {
                    contextToSelect = vm;
                }
            }

            foreach (var contextState in state.FeedbackContexts)
            {
                var vm = new FeedbackContextViewModel(this, contextState, mProvideCustomPreviewAction);
                mFeedbackContexts.Add(vm);

                if (object.ReferenceEquals(state.CurrentContext, contextState.FeedbackContext))
                {
                    contextToSelect = vm;
                }
            }

            // When nothing matches, no context is selected here; otherwise selecting routes
            // through HandleIsSelectedChagned to set CurrentContext.
            if (contextToSelect != null)
            {
                contextToSelect.IsSelected = true;
            }
        }

        public IEnumerable<FeedbackContextState> GetAssetContexts()
        {
            // ToArray takes a snapshot in list order, so later list changes do not alter the
            // returned sequence.
            return
                mAssetContexts
                .Select(vm => new FeedbackContextState(vm.FeedbackContext, vm.Thumbnail, vm.Text))
                .ToArray();
        }

        public IEnumerable<FeedbackContextState> GetFeedbackContexts()
        {
            // Returns insertion order, not the comparer order that the FeedbackContexts view
            // shows.
            return
                mFeedbackContexts
                .Select(vm => new FeedbackContextState(vm.FeedbackContext, vm.Thumbnail, vm.Text))
                .ToArray();
        }

        public async Task<bool> AddCommentToCurrentContextAsync(FeedbackComment comment)
        {
            try
            {
                // Only Success yields true; any other result, exception or permission failure ends
                // in false.
                var result = await mBehavior.AddCommentAsync(CurrentContext.FeedbackContext, comment);
                switch (result)
                {
                    case FeedbackActionResult.Success:
                        return true;
                    case FeedbackActionResult.ActionTargetEntityNotFound:
                        // The context no longer exists in the workspace, so it is dropped locally
                        // only (removeFromWorkspace false) without another workspace call;
                        // RemoveContext is not awaited.
                        await MessageDialog.ShowErrorAsync("The context was deleted by another user");
                        RemoveContext(CurrentContext, false);
                    return false;
                    default:
                        return false;
                }
            }
            catch (InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
            }
            catch(Exception ex)
            {
                // Logging runs on a thread-pool task while the error popup is queued at once on
                // the calling thread.
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while adding comment");
                });
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }

            return false;
        }

        public async Task<bool> AddContextFromAnotherAssetAsync()
        {
            try
            {
                // The dialog filter lists every image extension, but the IsImage check below still
                // decides the path taken.
                var fileFilter = DialogFilesFilter.ForExtensions(ItemTypeSystem.ImageItemType.AllExtensions.ToArray());
                var itemFilePath = await FileBrowserDialog.BrowseForFileAsync(fileFilter);
                // A null or empty path means the dialog was cancelled; nothing changes and the
                // result is false.
                if (itemFilePath.IsNullOrEmpty())
                {
                    return false;
                }

                // Rejects a file that any context in either list already points to, checked
                // against the current Target.
                bool containsContextForFile = ContainsContextForFile(itemFilePath);
                if (containsContextForFile)
                {
                    PopupNotificationsQueue.PushErrorNotification("This asset is already added as a context");
                    return false;
                }
                
                if (ItemTypeSystem.IsImage(itemFilePath.FileExtension))
                {
                    var newContext = ExternalImageFeedbackContext.Create(itemFilePath);
                    // Persisted through the behavior before a view model exists, so if this throws
                    // neither list changes.
                    await mBehavior.AddFeedbackContextAsync(newContext);

                    var vm = CreateFeedbackContextViewModel(newContext);
                    mFeedbackContexts.Add(vm);
                    // Selecting the new context may ask about unsaved comment input before it
                    // becomes current.
                    vm.IsSelected = true;

                    return true;
                }
                else
                {
                    // Non-image files are handed to event subscribers and the result is false
                    // because no context was added here.
                    RaiseAddContextFromExternalAssetRequested(itemFilePath);
                    return false;
                }
            }
            catch (InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while adding external cotext");
                });
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }

            return false;
        }

        public async Task AddContextFromCurrentPreviewStateAsync(bool selectWhenCreated = true)
        {
            try
            {
                // Without a factory, or when it returns null, the call does nothing and shows no
                // message.
                if (mCreateContextFromCurrentPreviewState != null)
                {
                    var newContext = mCreateContextFromCurrentPreviewState();
                    if (newContext != null)
                    {              
                        // The workspace is updated before the view model is added, so a failure
                        // leaves both lists unchanged.
                        await mBehavior.AddFeedbackContextAsync(newContext);

                        var vm = CreateFeedbackContextViewModel(newContext);
                        mFeedbackContexts.Add(vm);
                        // Passing false adds the context without switching away from the current
                        // one.
                        if (selectWhenCreated)
                        {
                            vm.IsSelected = true;
                        }
                    }
                }
            }
            catch (InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while adding context");
                });
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        public void EnableAddContextFromCurrentPreviewState(Func<IFeedbackContext> createContextFromCurrentPreviewState, Func<IFeedbackContext, CancellationToken, Task<System.Windows.Media.Imaging.BitmapSource>> provideCustomPreviewAction)
        {
            mProvideCustomPreviewAction = provideCustomPreviewAction;
            mCreateContextFromCurrentPreviewState = createContextFromCurrentPreviewState;

            // Passing a null factory hides the command again; the preview action is still stored
            // and reaches only view models created afterwards.
            AddContextFromCurrentPreviewStateCommand.IsVisible = mCreateContextFromCurrentPreviewState != null;
        }

        public FeedbackAuthor GetCurrentFeedbackAuthor()
        {
            // Only a hosted teamwork user supplies a real identity.
            var hostedTeamworkUser = TeamworkModuleState.ActiveUser as IHostedTeamworkWorkspaceUser;

            if (hostedTeamworkUser == null)
            {
                // Without one, each call makes a new GUID, so two calls give two different author
                // ids.
                return new FeedbackAuthor(GuidGenerator.NewGuid(), "John Doe");
            }

            return new FeedbackAuthor(hostedTeamworkUser.Guid, hostedTeamworkUser.Name);
        }

        public IFeedbackContext FindFeedbackContext(DraftCommentState draftCommentState)
        {
            // A positive ID is looked up in the asset contexts first, then the feedback contexts;
            // e.g. ID 7 with no match returns null.
            if (draftCommentState.FeedbackContextID > 0)
            {
                var vm = mAssetContexts.FirstOrDefault(i => i.FeedbackContext.ID == draftCommentState.FeedbackContextID)
                      ?? mFeedbackContexts.FirstOrDefault(i => i.FeedbackContext.ID == draftCommentState.FeedbackContextID);

                if (vm != null)
                {
                    return vm.FeedbackContext;
                }
                return null;
            }

            // An ID of zero or less maps to the first asset context, e.g. ID 0 returns it; this
            // throws if the asset list is empty.
            return mAssetContexts.First().FeedbackContext;
        }

        internal void SelectContext(IFeedbackContext context)
        {
            // Only feedback contexts are searched, by ID; an unknown ID selects nothing.
            var vm = mFeedbackContexts.FirstOrDefault(c => c.FeedbackContext.ID == context.ID);
            if (vm != null)
            {
                vm.IsSelected = true;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its errors; every exception is caught and
        /// reported inside.
        /// </summary>
        internal async void RemoveContext(FeedbackContextViewModel feedbackContextViewModel, bool removeFromWorkspace = true)
        {
            try
            {
                // Read before the view model is removed, since removal unhooks and disposes it.
                var isSelected = feedbackContextViewModel.IsSelected;

                if (removeFromWorkspace)
                {
                    // The user is asked to confirm only when comments exist; a context without
                    // comments is removed at once.
                    var hasComments = await this.FeedbackManager.HasCommentsForContextAsync(feedbackContextViewModel.FeedbackContext);
                    if (hasComments)
                    {
                        var result = await this.MessageDialog.ShowQuestionWithWarningAsync("Are you sure you want to remove this context?\n\nAll comments associated with it will be removed!", "Yes, Delete", "Cancel");
                        // Only an explicit No aborts; any other dialog result goes on with the
                        // deletion.
                        if (result == MessageDialogResult.No)
                        {
                            return;
                        }
                    }

                    await mBehavior.RemoveFeedbackContextAsync(feedbackContextViewModel.FeedbackContext);
                }
                
                // The comments view model is told before the Remove call, which disposes the
                // context view model through the collection handler, and its comments are cleared
                // after.
                FeedbackCommentsViewModel.RemovingContextStarted(feedbackContextViewModel);
                // Only feedback contexts are removed; an asset context is not in this list, so
                // Remove changes nothing and raises no event.
                mFeedbackContexts.Remove(feedbackContextViewModel);
                FeedbackCommentsViewModel.ClearCommentsForContext(feedbackContextViewModel);

                // If the removed context was selected, the next selection falls back to the first
                // feedback context in insertion order, else the first asset context.
                if (isSelected)
                {
                    if (mFeedbackContexts.Count > 0)
                    {
                        mFeedbackContexts.First().IsSelected = true;
                    }
                    else if (mAssetContexts.Count > 0)
                    {
                        mAssetContexts.First().IsSelected = true;
                    }
                }
            }
            catch (InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while removing context");
                });
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        private bool ContainsContextForFile(FilePath filePath)
        {
            // Each context resolves its file path relative to the current Target, so Target must
            // already be set.
            return
                mAssetContexts.Any(c => c.FeedbackContext.ContextSource.GetTargetFilePath(Target) == filePath) ||
                mFeedbackContexts.Any(c => c.FeedbackContext.ContextSource.GetTargetFilePath(Target) == filePath);
        }

        private void InitializeBehavior(FeedbackTarget target)
        {
            switch (target.Type)
            {
                case FeedbackTargetType.Item:
                    // Only Item targets show the another-asset command; ItemVersion leaves its
                    // visibility as it was.
                    AddContextFromAnotherAssetCommand.IsVisible = true;
                    mBehavior = new ItemFeedbackContextsMainViewModelBehavior(mItemsFeedbackManager, target);
                    break;
                case FeedbackTargetType.ItemVersion:
                    mBehavior = new ItemVersionFeedbackContextsMainViewModelBehavior(mItemVersionsFeedbackManager, target);
                break;
            }
        }

        private async Task<IEnumerable<FeedbackCommentViewModel>> LoadContextsAsync()
        {
            var allComments = new List<FeedbackCommentViewModel>();

            try
            {
                // All loading errors are caught below, logged and not shown to the user, and the
                // comments gathered so far are still returned.
                var result = await mBehavior.GetFeedbackAsync();

                if (result.Contexts.Any())
                {
                    foreach (var ctx in result.Contexts)
                    {
                        FeedbackContextViewModel vm = null;

                        // Entity contexts go to the asset list and every other type to the
                        // feedback list.
                        if (ctx.Type == FeedbackContextType.Entity)
                        {
                            vm = CreateFeedbackContextViewModel(ctx);
                            mAssetContexts.Add(vm);
                        }
                        else
                        {
                            vm = CreateFeedbackContextViewModel(ctx);
                            mFeedbackContexts.Add(vm);
                        }

                        // Comments are tied to their context by object reference, so a comment
                        // whose context object is not in result.Contexts is never returned.
                        foreach (var comment in result.Comments.Where(c => object.ReferenceEquals(c.FeedbackContext, ctx)))
                        {
                            // Loaded comments already exist in the workspace, hence the Added
                            // status.
                            allComments.Add(new FeedbackCommentViewModel(this, comment, ctx, commentPublishingStatus: CommentPublishingStatus.Added));
                        }
                    }
                }
                else
                {
                    // With no stored contexts a fresh entity context is created locally so there
                    // is always one asset context to select; it is not passed to the behavior
                    // here.
                    var vm = CreateFeedbackContextViewModel(EntityFeedbackContext.Create());
                    mAssetContexts.Add(vm);
                }

                // If contexts exist but none is an Entity, First throws and the catch below logs
                // it.
                mAssetContexts.First().IsSelected = true;
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while loading stuff");
                });
            }

            return allComments;
        }

        private FeedbackContextViewModel CreateFeedbackContextViewModel(IFeedbackContext ctx)
        {
            // Uses whatever preview action is stored right now; see mProvideCustomPreviewAction.
            return new FeedbackContextViewModel(this, ctx, mProvideCustomPreviewAction);
        }

        private void HandleIsSelectedChagned(FeedbackContextViewModel vm)
        {
            mSelectionGuard.GuardAndActivateAsync(async () =>
            {
                // Only a change to selected is handled; deselection, including the nested ones
                // made below, does nothing here.
                if (vm.IsSelected)
                {
                    if (this.CurrentContext != null)
                    {
                        // Leaving the current context discards unsaved new-comment input, so the
                        // user is asked first.
                        if (FeedbackCommentsViewModel.HasInputInNewComment())
                        {
                            var result = await MessageDialog.ShowQuestionWithWarningAsync("You have input in \"New Comment\" you'll lose if you leave this context now.\n\nClick Cancel if you want to fix this, or Leave Context and ignore it.", "Leave Context", "Cancel");
                            if (result == MessageDialogResult.No)
                            {
                                // Expanding keeps the pending input visible, and clearing vm's
                                // selection undoes the click; that nested change re-enters this
                                // handler and is ignored because vm is no longer selected.
                                IsPanelCollapsed = false;
                                vm.IsSelected = false;
                                return;
                            }
                        }

                        var current = this.CurrentContext;
                        // Deselecting the old context keeps a single selected view model; the
                        // nested notification is ignored for the same reason.
                        current.IsSelected = false;
                    }

                    // Set last, after any prompt, so CurrentContext changes only once the switch
                    // is confirmed.
                    CurrentContext = vm;
                }
            });
        }

        private void OnContextsCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add hooks selection handling and starts the thumbnail load; Remove unhooks and
            // disposes, so removal from a list ends the view model's life; other actions such as
            // Reset are ignored.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (FeedbackContextViewModel context in e.NewItems)
                {
                    context.PropertyChanged += OnFeedbackContextViewModelPropertyChanged;
                    context.LoadThumbnail();
                }
            }
            else
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (FeedbackContextViewModel context in e.OldItems)
                {
                    context.PropertyChanged -= OnFeedbackContextViewModelPropertyChanged;
                    context.Dispose();
                }
            }
        }

        private void OnFeedbackContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All other property changes of context view models are ignored.
            if (e.PropertyName == "IsSelected")
            {
                var vm = (FeedbackContextViewModel)sender;
                // Errors thrown from the handler call are logged and not passed on to whoever
                // raised PropertyChanged.
                try
                {
                    HandleIsSelectedChagned(vm);
                }
                catch(Exception ex)
                {
                    Task.Run(() =>
                    {
                        Log.Error(ex, "Error while handling IsSelectedChagned");
                    });
                }
            }
        }

        /// <summary>
        /// Unhooks and disposes without removing anything from the lists; SetState clears them
        /// right after, and OnDispose runs at teardown.
        /// </summary>
        private void DisposeVMs()
        {
            foreach (var vm in mAssetContexts)
            {
                vm.PropertyChanged -= OnFeedbackContextViewModelPropertyChanged;
                vm.Dispose();
            }
            foreach (var vm in mFeedbackContexts)
            {
                vm.PropertyChanged -= OnFeedbackContextViewModelPropertyChanged;
                vm.Dispose();
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // The collection handlers are detached first so later list changes cannot hook or
            // dispose view models.
            mAssetContexts.CollectionChanged -= OnContextsCollectionChangedEventHandler;
            mFeedbackContexts.CollectionChanged -= OnContextsCollectionChangedEventHandler;

            DisposeVMs();

            this.FeedbackCommentsViewModel.Dispose();
        }
    }
}
