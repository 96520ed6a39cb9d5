/*
 * View model for one feedback comment: it wraps a FeedbackComment entity and exposes its text,
 * visual markups, connecter paths, replies and status for binding, with commands to select, reply,
 * publish and remove drafts. Edits stay in the view model until UpdateCommentFromViewModel copies
 * them into the entity. That happens when a draft is published through the main view model, or
 * when changes are saved through FeedbackManager. Status changes and new replies go to the server
 * as soon as they are made. Markup additions, removals and undoable markup edits go into an
 * unbounded undo history. GetState with the CommentState constructor, GetUnsavedChanges with
 * LoadChanges, and GetDraftCommentState carry editing state over to another instance. Derived
 * values such as CanAddReplies, HasMarkupsOrText, IsHovered, LastReply and RecentActivityTimestamp
 * are recomputed by Refresh methods, which the change hooks and collection handlers call when
 * their inputs change.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Collections;
    using System.Threading.Tasks;
    using System.Windows.Data;
    using System.Windows;
    using Components.Feedback;
    using sybelio;
    using sybelio.Diagnostics;
    using sybelio.Collections;
    using sybelio.ComponentModel;
    using sybelio.Presentation.WPF.Commands;
    using Services;
    using UndoRedo;
    
    public class FeedbackCommentViewModel : FeedbackEditableItemViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Shared by OnIsMouseOverChanged and OnMarkupPropertyChangedEventHandler. Both wrap their
        /// hover propagation in GuardAndActivate, so the markup hover updates they trigger pass
        /// through this one guard.
        /// </summary>
        private readonly EventCascadeGuard mIsHoveredGuard = new EventCascadeGuard();
        /// <summary>
        /// Supplies the services handed to the base class, the FeedbackManager, the target whose
        /// GUID goes into every server call here, and the add-comment step used when a draft is
        /// published.
        /// </summary>
        private readonly FeedbackContextsMainViewModel mFeedbackContextsMainViewModel;
        private readonly UndoHistory mUndoHistory = new UndoHistory(int.MaxValue); // State should contain all history, regardless of its depth.
        /// <summary>
        /// Replies owned by this view model. The collection handler subscribes to each added reply
        /// and disposes each removed one, and OnDispose disposes the rest. The reply being typed is
        /// kept apart in mNewReply until it is sent.
        /// </summary>
        private readonly ObservableCollectionEx<FeedbackCommentReplyViewModel> mReplies;
        /// <summary>
        /// Sorted view over mReplies by creation time, oldest first, so RefreshReplies takes its
        /// last item as the newest reply. This is what Replies exposes for binding.
        /// </summary>
        private readonly ListCollectionView mRepliesCollectionView;
        private FeedbackCommentReplyViewModel mNewReply;
        private bool mIsSelected;
        private bool mIsMouseOver;
        private bool mHasMarkupsOrText;
        private bool mIsHovered;
        private bool mCanAddReplies;
        private bool mShowAllReplies;
        private bool mShowAllRepliesButton;
        /// <summary>
        /// Newest reply shown as a snippet while the list is collapsed; null when there are no
        /// replies or all of them are shown.
        /// </summary>
        private FeedbackCommentReplyViewModel mLastReply;
        private CommentStatus mStatus = CommentStatus.Open;
        /// <summary>
        /// Initial text only; the constructor's call to RefreshReplies replaces it with a counted
        /// text or null.
        /// </summary>
        private string mShowAllRepliesButtonText = "Show all replies";
        private DateTime mRecentActivityTimestamp;

        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Builds a view model over a fresh entity authored by the logged-in user. It passes Added
        /// explicitly, so the constructor skips its ID-based choice of status.
        /// </summary>
        public static FeedbackCommentViewModel ForNewComment(FeedbackContextsMainViewModel feedbackContextsMainViewModel,
            IFeedbackContext feedbackContext)
        {
            return new FeedbackCommentViewModel(feedbackContextsMainViewModel, null, feedbackContext, true, CommentPublishingStatus.Added);
        }

        public static FeedbackCommentViewModel ForDraftComment(FeedbackContextsMainViewModel feedbackContextsMainViewModel,
            FeedbackComment draftComment, IFeedbackContext feedbackContext)
        {
            // The initializer sets Draft through the property after construction, so the
            // publishing-status change hook runs if the ID-based default had given Added.
            return new FeedbackCommentViewModel(feedbackContextsMainViewModel, draftComment, feedbackContext)
            {
                PublishingStatus = CommentPublishingStatus.Draft
            };
        }

        /// <summary>
        /// Publishing status, when not given, is derived from the comment ID: ID 0 means never
        /// stored, so Draft; any other ID means Added (published). loadDataFromComment false lets the
        /// CommentState constructor fill collections from saved state instead.
        /// </summary>
        public FeedbackCommentViewModel(FeedbackContextsMainViewModel feedbackContextsMainViewModel, FeedbackComment comment,
            IFeedbackContext feedbackContext, bool loadDataFromComment = true, CommentPublishingStatus? commentPublishingStatus = null)
            : base(feedbackContextsMainViewModel.ItemsManager, feedbackContextsMainViewModel.MessageDialog, feedbackContextsMainViewModel.ItemTypeSystem,
                feedbackContextsMainViewModel.PreviewsGenerator, feedbackContextsMainViewModel.TeamworkModuleState,
                feedbackContextsMainViewModel.PopupNotificationsQueue, feedbackContextsMainViewModel.CataloguedItemsContainer,
                feedbackContextsMainViewModel.LightboxPresenterService)
        {
            mFeedbackContextsMainViewModel = feedbackContextsMainViewModel;

            // A null comment stands for a new one: an entity is created for the given context,
            // with the logged-in user as author.
            Comment = comment ?? new FeedbackComment(feedbackContext, GetLoggedInFeedbackAuthor());

            // Markups and mReplies are created and hooked before Text and Timestamp are assigned
            // below. The OnTextChanged and OnTimestampChanged overrides in this class read these
            // collections.
            mReplies = new ObservableCollectionEx<FeedbackCommentReplyViewModel>();
            mReplies.CollectionChanged += OnRepliesCollectionChangedEventHandler;
            mRepliesCollectionView = new ListCollectionView(mReplies)
            {
                CustomSort = IContainCreatedAtAscSorter.Instance
            };

            Markups = new ObservableCollectionEx<VisualMarkup>();
            Markups.CollectionChanged += OnMarkupsCollectionChangedEventHandler;

            Text = Comment.Text;
            Timestamp = Comment.Timestamp;
            FeedbackContext = feedbackContext;
            mStatus = Comment.Status;

            // The backing field is written directly rather than through PublishingStatus, so no
            // status change hook runs while the object is half built. The Refresh calls at the end
            // compute the dependent state once.
            if (commentPublishingStatus != null)
            {
                mPublishingStatus = commentPublishingStatus.Value;
            }
            else
            {
                mPublishingStatus = Comment.ID == 0
                    ? CommentPublishingStatus.Draft
                    : CommentPublishingStatus.Added;
            }

            // NewReply must exist before any loading. The CommentState constructor calls
            // NewReply.SetState right after this constructor returns, and GetState and
            // GetUnsavedChanges read it.
            CreateNewEmptyReply();

            // Skipped when restoring from a CommentState, which fills paths, markups and replies
            // from the saved state; loading them here as well would add them twice.
            if (loadDataFromComment)
            {
                foreach (FeedbackConnecterPath connecterPath in Comment.ConnecterPaths)
                {
                    ConnecterPaths.Add(CreateConnecterPathViewModel(connecterPath));
                }

                foreach (VisualMarkup markup in Comment.Markups)
                {
                    // Adding through the collection runs OnMarkupsCollectionChangedEventHandler,
                    // which subscribes to the markup and copies IsSelected into its highlight.
                    Markups.Add(markup);
                }

                foreach (FeedbackReply reply in Comment.Replies)
                {
                    mReplies.Add(new FeedbackCommentReplyViewModel(this, reply));
                }
            }

            SelectCommentCommand = new DelegateCommand(SelectCommentAction);
            AddNewReplyCommand = new DelegateCommand(AddNewReplyCommandAction);
            PublishDraftCommentCommand = new DelegateCommand(PublishDraftCommentCommandAction);
            RemoveDraftCommentCommand = new DelegateCommand(RemoveDraftCommentCommandAction);
            ShowAllRepliesCommand = new DelegateCommand(ShowAllRepliesCommandAction);
            SelectCommand = new DelegateCommand(SelectCommandAction);
            CancelReplyCommand = new DelegateCommand(CancelReplyCommandAction);
            PublishDrafOrSaveChangesCommand = new DelegateCommand(PublishDrafOrSaveChangesCommandAction);

            EnterEditModeRequest = new ViewModelRequest(this);

            // Derived display state is computed once all data is loaded.
            RefreshReplies();
            RefreshEditability();
            RefreshCanAddReplies();
            RefreshConnecterPaths();
            RefreshHasMarkupsOrText();
            RefreshRecentActivityTimestamp();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Shortcut to the main view model's manager, used for every server call in this class and
        /// for the reply permission check.
        /// </summary>
        internal IFeedbackManager FeedbackManager
        {
            get { return mFeedbackContextsMainViewModel.FeedbackManager; }
        }

        public FeedbackComment Comment { get; private set; }

        protected override FeedbackAuthor ItemAuthor
        {
            get { return Comment.Author; }
        }

        public IFeedbackContext FeedbackContext { get; private set; }

        public ObservableCollectionEx<VisualMarkup> Markups { get; private set; }

        public ICollectionView Replies
        {
            get { return mRepliesCollectionView; }
        }

        /// <summary>
        /// The setter raises PropertyChanged even when given the same instance. It neither
        /// subscribes to nor disposes the reply; CreateNewEmptyReply takes care of disposal.
        /// </summary>
        public FeedbackCommentReplyViewModel NewReply
        {
            get { return mNewReply; }

            set
            {
                mNewReply = value;
                OnPropertyChanged("NewReply");
            }
        }

        /// <summary>
        /// A local status change is sent to the server straight away through OnStatusChanged. An
        /// equal value returns early, so no request is made.
        /// </summary>
        public CommentStatus Status
        {
            get { return mStatus; }

            set
            {
                if (mStatus == value)
                {
                    return;
                }

                mStatus = value;
                OnPropertyChanged("Status");
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Runs as async void, so the setter returns before the request finishes. On a permissions
        /// failure the local status is reset to the entity's status without going through the
        /// setter, which would send another request. Other failures are logged on a pool thread and
        /// shown as a popup, and the new status stays in place locally.
        /// </summary>
        private async void OnStatusChanged()
        {
            try
            {
                await FeedbackManager.ChangeCommentStatusAsync(mFeedbackContextsMainViewModel.Target.GetTargetGuid(), Comment, mStatus);
            }
            catch (InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
                SyncStatusWithComment();
            }
            catch(Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while saving changes to comment"));
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }

            set
            {
                if (mIsSelected == value)
                {
                    return;
                }

                mIsSelected = value;
                OnPropertyChanged("IsSelected");
                OnIsSelectedChanged();
            }
        }

        /// <summary>
        /// Selecting expands all replies and deselecting collapses them. Markup highlights follow
        /// the selection, hover is cleared while selected, and connecter paths are refreshed for
        /// the new state.
        /// </summary>
        private void OnIsSelectedChanged()
        {
            ShowAllReplies = IsSelected;

            foreach (VisualMarkup visualMarkup in Markups)
            {
                visualMarkup.IsHighlighted = IsSelected;
            }

            RefreshIsHoveredState();
            RefreshConnecterPaths();

            // Selecting a draft or published comment asks the view to enter edit mode. Deselecting
            // a draft that has no text, markups or connecter paths asks the owner to remove it.
            if (IsSelected)
            {
                if (PublishingStatus.IsDraftOrAdded())
                {
                    EnterEditModeRequest.Raise();
                }
            }
            else if (ShouldRemoveDraft())
            {
                RaiseRemoveDraftCommentRequested();
            }
        }

        public bool IsMouseOver
        {
            get { return mIsMouseOver; }

            set
            {
                if (mIsMouseOver == value)
                {
                    return;
                }

                mIsMouseOver = value;
                OnPropertyChanged("IsMouseOver");
                OnIsMouseOverChanged();
            }
        }

        /// <summary>
        /// Pushes the comment's hover state to every markup. Each markup's IsHovered change raises
        /// OnMarkupPropertyChangedEventHandler, which uses the same guard, so the whole propagation
        /// runs inside one guarded call.
        /// </summary>
        private void OnIsMouseOverChanged()
        {
            mIsHoveredGuard.GuardAndActivate(() =>
            {
                foreach (VisualMarkup visualMarkup in Markups)
                {
                    visualMarkup.IsHovered = IsMouseOver;
                }
                RefreshIsHoveredState();
            });
        }

        public bool HasMarkupsOrText
        {
            get { return mHasMarkupsOrText; }

            set
            {
                if (mHasMarkupsOrText == value)
                {
                    return;
                }

                mHasMarkupsOrText = value;
                OnPropertyChanged("HasMarkupsOrText");
            }
        }

        public bool IsHovered
        {
            get { return mIsHovered; }

            set
            {
                if (mIsHovered == value)
                {
                    return;
                }

                mIsHovered = value;
                OnPropertyChanged("IsHovered");
                OnIsHoveredChanged();
            }
        }

        private void OnIsHoveredChanged()
        {
        }

        public bool CanAddReplies
        {
            get { return mCanAddReplies; }

            set
            {
                if (mCanAddReplies == value)
                {
                    return;
                }

                mCanAddReplies = value;
                OnPropertyChanged("CanAddReplies");
            }
        }

        /// <summary>
        /// Collapses or expands the replies list. Every change reruns RefreshReplies, which sets
        /// LastReply and the button state.
        /// </summary>
        public bool ShowAllReplies
        {
            get { return mShowAllReplies; }

            set
            {
                if (mShowAllReplies == value)
                {
                    return;
                }

                mShowAllReplies = value;
                OnPropertyChanged("ShowAllReplies");
                OnShowAllRepliesChanged();
            }
        }

        private void OnShowAllRepliesChanged()
        {
            RefreshReplies();
        }

        public bool ShowAllRepliesButton
        {
            get { return mShowAllRepliesButton; }

            set
            {
                if (mShowAllRepliesButton == value)
                {
                    return;
                }

                mShowAllRepliesButton = value;
                OnPropertyChanged("ShowAllRepliesButton");
            }
        }

        public string ShowAllRepliesButtonText
        {
            get { return mShowAllRepliesButtonText; }

            set
            {
                if (string.Equals(mShowAllRepliesButtonText, value))
                {
                    return;
                }

                mShowAllRepliesButtonText = value;
                OnPropertyChanged("ShowAllRepliesButtonText");
            }
        }

        public FeedbackCommentReplyViewModel LastReply
        {
            get { return mLastReply; }

            set
            {
                if (mLastReply == value)
                {
                    return;
                }

                mLastReply = value;
                OnPropertyChanged("LastReply");
            }
        }

        public DelegateCommand SelectCommentCommand { get; private set; }

        /// <summary>
        /// Toggles selection, so a second click deselects the comment and can trigger empty-draft
        /// removal through OnIsSelectedChanged.
        /// </summary>
        private void SelectCommentAction()
        {
            IsSelected = !IsSelected;
        }

        public DelegateCommand AddNewReplyCommand { get; private set; }

        /// <summary>
        /// Without reply permission the typed reply is thrown away: CreateNewEmptyReply disposes it
        /// and puts a fresh empty reply in its place.
        /// </summary>
        private void AddNewReplyCommandAction()
        {
            if (FeedbackManager.HasPermissionsToReply)
            {
                AddNewReplyToComment();
            }
            else
            {
                MessageDialog.ShowInsufficientPermissionsAync();
                CreateNewEmptyReply();
            }
        }

        public DelegateCommand CancelReplyCommand { get; set; }

        /// <summary>
        /// Discards the typed reply and deselects the comment, which also collapses its replies.
        /// </summary>
        private void CancelReplyCommandAction()
        {
            CreateNewEmptyReply();
            IsSelected = false;
        }

        public DateTime RecentActivityTimestamp
        {
            get { return mRecentActivityTimestamp; }

            set
            {
                if (mRecentActivityTimestamp == value)
                {
                    return;
                }

                mRecentActivityTimestamp = value;
                OnPropertyChanged("RecentActivityTimestamp");
            }
        }

        public DelegateCommand PublishDraftCommentCommand { get; private set; }

        private void PublishDraftCommentCommandAction()
        {
            PublishCommentAsync();
        }

        public DelegateCommand RemoveDraftCommentCommand { get; set; }

        /// <summary>
        /// Only pure drafts can be removed here; Added (published) comments are ignored.
        /// </summary>
        private void RemoveDraftCommentCommandAction()
        {
            if (PublishingStatus == CommentPublishingStatus.Draft)
            {
                RaiseRemoveDraftCommentRequested();
            }
        }        

        public DelegateCommand ShowAllRepliesCommand { get; private set; }

        private void ShowAllRepliesCommandAction()
        {
            ShowAllReplies = true;
        }

        public DelegateCommand SelectCommand { get; private set; }

        private void SelectCommandAction()
        {
            IsSelected = true;
        }

        public DelegateCommand PublishDrafOrSaveChangesCommand { get; private set; }

        /// <summary>
        /// Drafts are published as new comments; Added comments are saved through the base save
        /// path.
        /// </summary>
        private void PublishDrafOrSaveChangesCommandAction()
        {
            if (PublishingStatus.IsDraft())
            {
                PublishCommentAsync();
            }
            else if (PublishingStatus.IsAdded())
            {
                SaveChanges();
            }
        }

        public event EventHandler RemoveDraftCommentRequested;

        /// <summary>
        /// The delegate is read into a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null.
        /// </summary>
        private void RaiseRemoveDraftCommentRequested()
        {
            EventHandler handler = RemoveDraftCommentRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public ViewModelRequest EnterEditModeRequest { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Rebuilds a view model from a saved CommentState. The chained constructor runs with
        /// loadDataFromComment false, so the collections start empty apart from the new reply, and
        /// its Refresh calls see that empty state. They are repeated at the end, once the saved
        /// data is in.
        /// </summary>
        public FeedbackCommentViewModel(FeedbackContextsMainViewModel feedbackContextsMainViewModel,
            CommentState commentState)
            : this(feedbackContextsMainViewModel, commentState.Comment, commentState.FeedbackContext, loadDataFromComment: false)
        {
            //First clone all undoable changes referring to this (previously undo-state) comment.
            foreach (IEnumerable<UndoRedoChange> changes in commentState.UndoHistory.Changes)
            {
                // Markup changes are built with the view model they apply to (see AddMarkup), so
                // they are cloned for this instance. All other changes are added unchanged.
                if (changes is AddMarkupChange)
                {
                    mUndoHistory.Add(((AddMarkupChange)changes).CloneFor(this));
                }
                else if (changes is RemoveMarkupChange)
                {
                    mUndoHistory.Add(((RemoveMarkupChange)changes).CloneFor(this));
                }
                else
                {
                    mUndoHistory.Add(changes);
                }
            }

            // The typed reply is restored into the empty reply that the chained constructor
            // created.
            NewReply.SetState(commentState.NewReplyState);

            foreach (ReplyState replyState in commentState.ReplyStates)
            {
                // Each reply is added before its state is applied. The collection handler has
                // therefore already subscribed to it when SetState changes its properties.
                FeedbackCommentReplyViewModel replyVM = new FeedbackCommentReplyViewModel(this, replyState.Reply);
                mReplies.Add(replyVM);
                replyVM.SetState(replyState);
            }

            foreach (FeedbackConnecterPath connecterPath in commentState.ConnecterPaths)
            {
                ConnecterPaths.Add(CreateConnecterPathViewModel(connecterPath));
            }

            foreach (VisualMarkup markup in commentState.Markups)
            {
                Markups.Add(markup);
            }

            HasUnsavedChanges = commentState.HasUnsavedChanges;

            RefreshReplies();
            RefreshEditability();
            RefreshCanAddReplies();
            RefreshConnecterPaths();
            RefreshHasMarkupsOrText();
            RefreshRecentActivityTimestamp();
        }

        public bool ContainsMarkup(VisualMarkup markup)
        {
            return Markups.Contains(markup);
        }

        /// <summary>
        /// Both Undo and Redo return whatever UndoHistory reports.
        /// </summary>
        public bool Undo()
        {
            return mUndoHistory.Undo();
        }

        public bool Redo()
        {
            return mUndoHistory.Redo();
        }

        /// <summary>
        /// Returns false without changes when there is no text. Otherwise the status is set to
        /// Added (published) before the entity is updated and handed to the main view model, whose result
        /// is returned.
        /// </summary>
        public async Task<bool> PublishCommentAsync()
        {
            if (Text.IsNullOrEmpty())
            {
                return false;
            }

            PublishingStatus = CommentPublishingStatus.Added;

            UpdateCommentFromViewModel();

            Comment.UpdateTimestamp(Timestamp);

            return await mFeedbackContextsMainViewModel.AddCommentToCurrentContextAsync(Comment);
        }

        public void TransitionToDraftState()
        {
            PublishingStatus = CommentPublishingStatus.Draft;
        }

        /// <summary>
        /// EnterTrackingChangesModeIfNecessary runs before the collection changes, and the step is
        /// then recorded so Undo can reverse it. Markups added through LoadChanges,
        /// OnDiscardChanges or the constructors do not pass through here and are not recorded.
        /// </summary>
        public void AddMarkup(VisualMarkup markup)
        {
            EnterTrackingChangesModeIfNecessary();
            Markups.Add(markup);
            mUndoHistory.Add(new AddMarkupChange(this, markup));
        }

        /// <summary>
        /// Returns early when the list is empty; otherwise the removal is recorded the same way as
        /// in AddMarkup.
        /// </summary>
        public void RemoveMarkup(VisualMarkup markup)
        {
            if (Markups.Count == 0)
            {
                return;
            }

            EnterTrackingChangesModeIfNecessary();
            Markups.Remove(markup);
            mUndoHistory.Add(new RemoveMarkupChange(this, markup));
        }

        /// <summary>
        /// Snapshot read by the CommentState constructor. Replies, markups and connecter paths go
        /// into new arrays, so later changes to these collections do not alter the snapshot, though
        /// the items inside are shared.
        /// </summary>
        public CommentState GetState()
        {
            ReplyState[] replyStates = mReplies.Select(r => r.GetState()).ToArray();
            VisualMarkup[] markups = Markups.ToArray();
            FeedbackConnecterPath[] connecterPaths = ConnecterPaths.Select(vm => vm.ConnecterPath).ToArray();
            return new CommentState(FeedbackContext, Comment, Text, NewReply.GetState(), replyStates, markups, connecterPaths, mUndoHistory, HasUnsavedChanges);
        }

        /// <summary>
        /// Lighter snapshot for a draft. It keeps only the context ID, text, timestamp, markups and
        /// connecter paths, with no replies, new-reply text or undo history.
        /// LoadChanges(DraftCommentState) reads it back.
        /// </summary>
        public DraftCommentState GetDraftCommentState()
        {
            VisualMarkup[] markups = Markups.ToArray();
            FeedbackConnecterPath[] connecterPaths = ConnecterPaths.Select(vm => vm.ConnecterPath).ToArray();
            return new DraftCommentState(FeedbackContext.ID, Text, Timestamp, markups, connecterPaths);
        }

        /// <summary>
        /// Markups and connecter paths are diffed from the stored entity to the current view model,
        /// so AddedItems are what was added in the editor and RemovedItems what was removed.
        /// LoadChanges applies them in that sense.
        /// </summary>
        public CommentUnsavedChanges GetUnsavedChanges()
        {
            CollectionChange<VisualMarkup> markupsChanges = Comment.Markups.DiffWith(Markups);
            CollectionChange<FeedbackConnecterPath> connecterPathsChanges = Comment.ConnecterPaths.DiffWith(ConnecterPaths.Select(vm => vm.ConnecterPath));
            ReplyUnsavedChanges[] repliesChanges = mReplies.Select(m => m.GetUnsavedChanges()).ToArray();
            return new CommentUnsavedChanges(Comment.Guid, Text, NewReply.GetUnsavedChanges(), markupsChanges, repliesChanges, connecterPathsChanges, HasUnsavedChanges);
        }

        /// <summary>
        /// Text, markups and connecter paths are applied only when the comment is in edit mode and
        /// the saved changes were flagged; the new reply and existing replies are always restored.
        /// Replies are matched by GUID, and changes for replies not present here are ignored.
        /// Example: stored markups {A, B}, saved changes add C and remove A, so the loops give {B,
        /// C}.
        /// </summary>
        public void LoadChanges(CommentUnsavedChanges changes)
        {
            if (IsEditable && changes.HasUnsavedChanges)
            {
                Text = changes.Text;
                LoadConnecterPathChanges(changes.ConnecterPathsChanges);

                foreach (VisualMarkup addedMarkup in changes.MarkupsChanges.AddedItems)
                {
                    Markups.Add(addedMarkup);
                }

                foreach (VisualMarkup removedMarkup in changes.MarkupsChanges.RemovedItems)
                {
                    Markups.Remove(removedMarkup);
                }

                HasUnsavedChanges = true;
            }

            NewReply.LoadChanges(changes.NewReplyChanges);

            foreach (FeedbackCommentReplyViewModel replyVM in mReplies)
            {
                ReplyUnsavedChanges replyChanges = changes.RepliesChanges.FirstOrDefault(r => r.ReplyGuid == replyVM.Reply.Guid);

                if (replyChanges != null)
                {
                    replyVM.LoadChanges(replyChanges);
                }
            }

            RefreshConnecterPaths();
        }

        /// <summary>
        /// Appends the draft's markups and connecter paths to whatever the collections already
        /// hold. It does not clear them first, and nothing goes into the undo history.
        /// </summary>
        public void LoadChanges(DraftCommentState changes)
        {
            Text = changes.Text;

            foreach (VisualMarkup addedMarkup in changes.Markups)
            {
                Markups.Add(addedMarkup);
            }

            foreach (FeedbackConnecterPath connecterPath in changes.ConnecterPaths)
            {
                ConnecterPaths.Add(CreateConnecterPathViewModel(connecterPath));
            }

            RefreshConnecterPaths();
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Copies the view model's edits into the entity first, so the update request carries them.
        /// This is the step used by the base save path that PublishDrafOrSaveChangesCommandAction
        /// calls.
        /// </summary>
        protected override async Task SaveChangesToEntityAsync()
        {
            UpdateCommentFromViewModel();
            await FeedbackManager.UpdateCommentAsync(mFeedbackContextsMainViewModel.Target.GetTargetGuid(), Comment);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Writes the field directly instead of going through Status, so no new server request is
        /// made, while bindings are still notified.
        /// </summary>
        private void SyncStatusWithComment()
        {
            mStatus = Comment.Status;
            OnPropertyChanged("Status");
        }

        /// <summary>
        /// The typed reply is moved into the list and shown at once, before the server call. A new
        /// empty reply takes its place without disposing the moved one, which now belongs to
        /// mReplies. Refreshing the view reapplies the creation-time sort before RefreshReplies
        /// reads the last item.
        /// </summary>
        private async void AddNewReplyToComment()
        {
            FeedbackCommentReplyViewModel newReply = NewReply;
            mReplies.Add(newReply);
            mRepliesCollectionView.Refresh();
            newReply.PrepareForAdd();

            CreateNewEmptyReply(disposePrevNewReply: false);
            RefreshReplies();

            // Failures are reported by dialog, or by log and popup, in the same way as in
            // OnStatusChanged.
            try
            {
                await FeedbackManager.AddReplyToCommentAsync(mFeedbackContextsMainViewModel.Target.GetTargetGuid(), Comment, newReply.Reply);
            }
            catch (InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while adding reply to comment"));
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// True only for a draft that has no text, no markups and no connecter paths.
        /// </summary>
        private bool ShouldRemoveDraft()
        {
            return PublishingStatus.IsDraft() && Text.IsNullOrEmpty() && Markups.IsEmpty() && ConnecterPaths.IsEmpty();
        }

        /// <summary>
        /// Looks at the last reply in insertion order (mReplies), not in the sorted view, and
        /// compares its author's GUID with the logged-in user's.
        /// </summary>
        private bool IsLastReplyFromCurrentAuthorAndEditable()
        {
            FeedbackCommentReplyViewModel reply = mReplies.LastOrDefault();
            if (reply == null)
            {
                return false;
            }

            return reply.Reply.Author.Guid == GetLoggedInFeedbackAuthor().Guid && reply.IsEditable;
        }

        /// <summary>
        /// disposePrevNewReply is false only when the previous reply has been handed to mReplies
        /// and must stay alive.
        /// </summary>
        private void CreateNewEmptyReply(bool disposePrevNewReply = true)
        {
            if (disposePrevNewReply && NewReply != null)
            {
                NewReply.Dispose();
            }

            NewReply = new FeedbackCommentReplyViewModel(this, new FeedbackReply(GetLoggedInFeedbackAuthor()));
        }

        /// <summary>
        /// Empty text never overwrites the entity's text. Markups and connecter paths are always
        /// replaced with the current sets, even when those are empty.
        /// </summary>
        private void UpdateCommentFromViewModel()
        {
            if (Text.IsNotNullOrEmpty())
            {
                Comment.UpdateText(Text);
            }

            Comment.UpdateMarkups(Markups.ToArray());
            Comment.UpdateConnecterPaths(ConnecterPaths.Select(vm => vm.ConnecterPath).ToArray());
        }

        /// <summary>
        /// Returns the newest reply timestamp, or the comment's own timestamp when there are no
        /// replies.
        /// </summary>
        private DateTime GetLatestActivityTimestamp()
        {
            if (mReplies != null && mReplies.Count > 0)
            {
                return mReplies.Max(r => r.Timestamp);
            }

            return Timestamp;
        }

        /// <summary>
        /// Collapsed mode shows the newest reply as a snippet. With three replies and
        /// ShowAllReplies false, LastReply is the last item of the sorted view, the button is shown
        /// because 3 &gt; 1, and its text is "Show all replies (3)". With one reply the snippet
        /// appears but the button is hidden. With no replies, or with all shown, LastReply, the
        /// text and the button are cleared. The previous LastReply always leaves snippet mode
        /// first.
        /// </summary>
        private void RefreshReplies()
        {
            if (LastReply != null)
            {
                LastReply.IsInSnippetMode = false;
            }

            if (mReplies.Count == 0 || ShowAllReplies)
            {
                LastReply = null;
                ShowAllRepliesButtonText = null;
                ShowAllRepliesButton = false;
                return;
            }

            LastReply = (FeedbackCommentReplyViewModel)mRepliesCollectionView.GetItemAt(mRepliesCollectionView.Count - 1);
            LastReply.IsInSnippetMode = true;

            ShowAllRepliesButton = mReplies.Count > 1;

            ShowAllRepliesButtonText = string.Format("Show all replies ({0})", mReplies.Count);
        }

        /// <summary>
        /// A draft never takes replies. A published comment takes them only when the comment itself
        /// is not being edited and the current user's last reply is not still editable.
        /// </summary>
        private void RefreshCanAddReplies()
        {
            if (PublishingStatus == CommentPublishingStatus.Draft)
            {
                CanAddReplies = false;
            }
            else
            {
                CanAddReplies = !IsEditable && !IsLastReplyFromCurrentAuthorAndEditable();
            }
        }

        private void RefreshConnecterPaths()
        {
            RefreshConnecterPaths(IsSelected);
        }

        /// <summary>
        /// A selected comment never shows hover. Otherwise it is hovered when the mouse is over it
        /// or when any of its markups is hovered.
        /// </summary>
        private void RefreshIsHoveredState()
        {
            IsHovered = !IsSelected && (IsMouseOver || Markups.Any(m => m.IsHovered));
        }

        private void RefreshHasMarkupsOrText()
        {
            HasMarkupsOrText = Text.IsNotNullOrEmpty() || Markups.Any() || ConnecterPaths.Any();
        }

        private void RefreshRecentActivityTimestamp()
        {
            RecentActivityTimestamp = GetLatestActivityTimestamp();
        }

        #endregion

        #region Event handling methods

        /// <summary>
        /// Restores text, connecter paths and markups from the stored entity. The markup diff runs
        /// from the current list to the stored one, so its AddedItems are put back and its
        /// RemovedItems dropped. With stored {A, B} and current {B, C}, A is added and C removed.
        /// </summary>
        protected override void OnDiscardChanges()
        {
            base.OnDiscardChanges();
            Text = Comment.Text;
            RestoreConnecterPaths(Comment.ConnecterPaths);

            CollectionChange<VisualMarkup> markupChanges = Markups.DiffWith(Comment.Markups);
            foreach (VisualMarkup addedMarkup in markupChanges.AddedItems)
            {
                Markups.Add(addedMarkup);
            }

            foreach (VisualMarkup removedMarkup in markupChanges.RemovedItems)
            {
                Markups.Remove(removedMarkup);
            }
        }

        protected override void OnTextChanged()
        {
            base.OnTextChanged();
            RefreshHasMarkupsOrText();
        }

        protected override void OnIsEditableChanged()
        {
            base.OnIsEditableChanged();
            RefreshCanAddReplies();
        }

        protected override void OnTimestampChanged()
        {
            base.OnTimestampChanged();
            RefreshRecentActivityTimestamp();
        }

        /// <summary>
        /// Reply availability and connecter path display both depend on publishing status, so both
        /// are refreshed.
        /// </summary>
        protected override void OnPublishingStatusChanged(CommentPublishingStatus oldStatus, CommentPublishingStatus newStatus)
        {
            base.OnPublishingStatusChanged(oldStatus, newStatus);
            RefreshConnecterPaths();
            RefreshCanAddReplies();
        }

        /// <summary>
        /// Connecter paths count toward HasMarkupsOrText, and their display depends on selection,
        /// so both are refreshed.
        /// </summary>
        protected override void OnConnecterPathsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnConnecterPathsChanged(e);
            RefreshHasMarkupsOrText();
            RefreshConnecterPaths();
        }

        /// <summary>
        /// When any markup's hover changes, every markup of this comment gets the same value. The
        /// guard shared with OnIsMouseOverChanged wraps the loop, whose own IsHovered assignments
        /// raise this handler again.
        /// </summary>
        private void OnMarkupPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.HasIsHoveredChanged())
            {
                mIsHoveredGuard.GuardAndActivate(() =>
                {
                    var senderAsMarkup = (VisualMarkup)sender;
                    foreach (VisualMarkup visualMarkup in Markups)
                    {
                        visualMarkup.IsHovered = senderAsMarkup.IsHovered;
                    }
                    RefreshIsHoveredState();
                });
            }
        }

        private void OnReplyPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.HasIsEditableChanged())
            {
                RefreshCanAddReplies();
            }
        }
        
        /// <summary>
        /// Undoable property edits made on a markup are recorded in this comment's history.
        /// </summary>
        private void OnMarkupUndoablePropertiesChangedEventHandler(object sender, SingleValueEventArgs<IEnumerable<PropertyUndoRedoChange>> e)
        {
            mUndoHistory.Add(e.Value);
        }

        /// <summary>
        /// Only Add and Remove change subscriptions, and added markups also take IsSelected as
        /// their highlight. HasMarkupsOrText is refreshed for every action.
        /// </summary>
        private void OnMarkupsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (VisualMarkup newItem in e.NewItems)
                {
                    newItem.PropertyChanged += OnMarkupPropertyChangedEventHandler;
                    newItem.UndoablePropertiesChanged += OnMarkupUndoablePropertiesChangedEventHandler;
                    newItem.IsHighlighted = IsSelected;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (VisualMarkup oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= OnMarkupPropertyChangedEventHandler;
                    oldItem.UndoablePropertiesChanged -= OnMarkupUndoablePropertiesChangedEventHandler;
                }
            }

            RefreshHasMarkupsOrText();
        }

        /// <summary>
        /// Removed replies are unsubscribed and disposed here, so removing a reply from mReplies
        /// ends its life. Any change can alter the last reply or the newest timestamp, so both
        /// dependent values are refreshed.
        /// </summary>
        private void OnRepliesCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (FeedbackCommentReplyViewModel newItem in e.NewItems)
                {
                    newItem.PropertyChanged += OnReplyPropertyChangedEventHandler;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (FeedbackCommentReplyViewModel oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= OnReplyPropertyChangedEventHandler;
                    oldItem.Dispose();
                }
            }

            RefreshCanAddReplies();
            RefreshRecentActivityTimestamp();
        }

        /// <summary>
        /// Detaches both collection handlers and every per-item subscription, then disposes the
        /// typed reply and all replies; markups are only unsubscribed, not disposed.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            Markups.CollectionChanged -= OnMarkupsCollectionChangedEventHandler;
            mReplies.CollectionChanged -= OnRepliesCollectionChangedEventHandler;

            foreach (VisualMarkup markup in Markups)
            {
                markup.PropertyChanged -= OnMarkupPropertyChangedEventHandler;
                markup.UndoablePropertiesChanged -= OnMarkupUndoablePropertiesChangedEventHandler;
            }

            if (NewReply != null)
            {
                NewReply.PropertyChanged -= OnReplyPropertyChangedEventHandler;
                NewReply.Dispose();
            }

            foreach (FeedbackCommentReplyViewModel reply in mReplies)
            {
                reply.PropertyChanged -= OnReplyPropertyChangedEventHandler;
                reply.Dispose();
            }
        }

        #endregion
    }
}
