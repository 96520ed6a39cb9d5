using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Components.Feedback;
using Connecter.Components.InterUserMessaging;
using Connecter.Components.Lightbox;
using Connecter.Model;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    public abstract class FeedbackEditableItemViewModelBase : BaseViewModel
    {
        /// <summary>
        /// This interval is also used as the upper bound of the minutes shown in the countdown.
        /// </summary>
        static readonly TimeSpan AllowedEditInterval = TimeSpan.FromMinutes(15);
        DispatcherTimer mRefreshEditabilityTimer;
        string mText;
        bool mIsLoading;
        DateTime mTimestamp;
        bool mIsEditable;
        bool mHasUnsavedChanges;
        bool mCanSaveChanges;
        string mTimestampToDisplay;
        protected CommentPublishingStatus mPublishingStatus;
        ConnecterPathViewModel mLastConnecterPath;

        #region Abstract methods and properties

        /// <summary>
        /// The author of this comment/reply.
        /// </summary>
        protected abstract FeedbackAuthor ItemAuthor { get; }

        protected abstract Task SaveChangesToEntityAsync();

        #endregion Abstract methods and properties


        #region Internal interface properties


        /// <summary>
        /// Gets the interface to the items manager service. This implementation is provided to the view model by the assets view.
        /// This interface offers access to a range of /Connecter's content Model services.
        /// </summary>
        internal IItemsManager ItemsManager { get; private set; }

        /// <summary>
        /// Gets the interface to the message dialog service. This implementation is provided to the view model by the host.
        /// </summary>
        internal IMessageDialog MessageDialog { get; private set; }

        /// <summary>
        /// Gets the interface to the item type system service. This implementation is provided to the view model by the assets view.
        /// It offers access to types definition of managed items.
        /// </summary>
        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        /// <summary>
        /// Gets the interface to the previews generation service. This implementation is provided to the view model by the assets view.
        /// It offers ability to generate previews of folder and items.
        /// </summary>
        internal IPreviewsGenerator PreviewsGenerator { get; private set; }

        /// <summary>
        /// Gets the interface to the teamwork module state service. This implementation is provided to the view model by the host.
        /// It gives acces to the state of the teamwork module.
        /// </summary>
        internal ITeamworkModuleState TeamworkModuleState { get; private set; }

        /// <summary>
        /// Gets the interface to the popup notifications queue service. This implementation is provided to the view model by the host.
        /// It gives access to a notification presenter that shows a small notification inside an overlay of the window.
        /// </summary>
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        /// <summary>
        /// Gets the interface to the items container service. This implementation is provided to the view model by the item enlarger.
        /// It provides a container of the items that the enlarger contains.
        /// </summary>
        internal ICataloguedItemsContainer CataloguedItemsContainer { get; private set; }

        /// <summary>
        /// Gets the interface to the lightbox presenter. This implementation is provided to the view model by the host.
        /// It provides a service for presenting a given lightbox session if the host is running.
        /// </summary>
        internal ILightboxPresenterService LightboxPresenterService { get; private set; }

        #endregion Internal interface properties


        #region Public properties

        #region Text

        /// <summary>
        /// Editable text.
        /// </summary>
        public string Text
        {
            get { return mText; }
            set
            {
                if (string.Equals(mText, value))
                {
                    return;
                }
                // The field is assigned before the tracking step so that hooks reached from
                // EnterTrackingChangesModeIfNecessary already see the new text. OnTextChanged runs
                // last so that CanSaveChanges is computed after HasUnsavedChanges may have
                // switched to true.
                mText = value;
                OnTextChanging();
                OnPropertyChanged("Text");
                OnTextChanged();
            }
        }

        void OnTextChanging()
        {
            EnterTrackingChangesModeIfNecessary();
        }

        protected virtual void OnTextChanged()
        {
            RefreshCanSaveChanges();
        }

        #endregion Text

        #region Loading

        /// <summary>
        /// Indicated whether the load operation is in progress.
        /// </summary>
        public bool IsLoading
        {
            get { return mIsLoading; }
            set
            {
                if (mIsLoading == value)
                {
                    return;
                }
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        #endregion Loading

        #region Timestamp

        /// <summary>
        /// The time when the comment/reply was posted or when this VM was initially created.
        /// </summary>
        public DateTime Timestamp
        {
            get { return mTimestamp; }
            protected set
            {
                if (mTimestamp == value)
                {
                    return;
                }
                mTimestamp = value;
                OnPropertyChanged("Timestamp");
                OnTimestampChanged();
            }
        }

        protected virtual void OnTimestampChanged()
        {
            RefreshEditability();
        }

        #endregion Timestamp

        #region Author

        /// <summary>
        /// The display name of the author of the comment/reply.
        /// </summary>
        public string Author
        {
            get
            {
                string author = ItemAuthor.Name;
                // The marker is added when the item's author matches the logged-in author by Guid.
                if (ItemAuthor.Guid == GetLoggedInFeedbackAuthor().Guid)
                {
                    author += " (you)";
                }
                return author;
            }
        }

        #endregion Authior

        #region State & UI

        /// <summary>
        /// Indicates whether this comment/reply can be edited.
        /// </summary>
        /// <remarks>
        /// The comment/reply is inside of the allowed edit interval from creation,
        /// is underway for publishing and is created by the currently logged in user.
        /// </remarks>
        public bool IsEditable
        {
            get { return mIsEditable; }
            protected set
            {
                if (mIsEditable == value)
                {
                    return;
                }
                mIsEditable = value;
                OnPropertyChanged("IsEditable");
                OnIsEditableChanged();
            }
        }

        /// <summary>
        /// This is reached from the editability timer when the 15-minute window closes. Pending
        /// edits are dropped instead of saved, and the user is told so. The message repeats the 15
        /// minutes of AllowedEditInterval, so keep the two in step.
        /// </summary>
        protected virtual void OnIsEditableChanged()
        {
            if (!IsEditable && HasUnsavedChanges)
            {
                PopupNotificationsQueue.PushWarnNotification("Some unsaved changes were discarded!" +
                    "\nYou have 15 min. to edit a comment or reply in Feedback." +
                    "\nTo avoid losing data, save any changes before time runs out.");
                DiscardChanges();
            }
        }

        public bool HasUnsavedChanges
        {
            get { return mHasUnsavedChanges; }
            protected set
            {
                if (mHasUnsavedChanges == value)
                {
                    return;
                }
                mHasUnsavedChanges = value;
                OnPropertyChanged("HasUnsavedChanges");
                OnHasUsavedChangesChagned();
            }
        }

        void OnHasUsavedChangesChagned()
        {
            RefreshCanSaveChanges();
        }

        public bool CanSaveChanges
        {
            get { return mCanSaveChanges; }
            set
            {
                if (mCanSaveChanges == value)
                {
                    return;
                }
                mCanSaveChanges = value;
                OnPropertyChanged("CanSaveChanges");
            }
        }

        #endregion State & UI

        #region Publishing status

        public string TimestampToDisplay
        {
            get { return mTimestampToDisplay; }
            protected set
            {
                if (string.Equals(mTimestampToDisplay, value))
                {
                    return;
                }
                mTimestampToDisplay = value;
                OnPropertyChanged("TimestampToDisplay");
            }
        }

        public CommentPublishingStatus PublishingStatus
        {
            get { return mPublishingStatus; }
            protected set
            {
                if (mPublishingStatus == value)
                {
                    return;
                }
                CommentPublishingStatus oldValue = mPublishingStatus;
                mPublishingStatus = value;
                OnPropertyChanged("PublishingStatus");
                OnPublishingStatusChanged(oldValue, mPublishingStatus);
            }
        }

        /// <summary>
        /// Setting Timestamp to now restarts the edit window from the moment of publishing. That
        /// assignment already calls RefreshEditability through OnTimestampChanged, and the call
        /// below covers the case where the timestamp did not change.
        /// </summary>
        protected virtual void OnPublishingStatusChanged(CommentPublishingStatus oldStatus, CommentPublishingStatus newStatus)
        {
            if (newStatus == CommentPublishingStatus.Added)
            {
                Timestamp = DateTime.UtcNow;
            }
            RefreshEditability();
        }

        #endregion Publishing status

        #region Connecter paths

        public ObservableCollectionEx<ConnecterPathViewModel> ConnecterPaths { get; private set; }

        public ConnecterPathViewModel LastConnecterPath
        {
            get { return mLastConnecterPath; }
            set
            {
                // This setter raises PropertyChanged even when the value is unchanged.
                mLastConnecterPath = value;
                OnPropertyChanged("LastConnecterPath");
            }
        }

        #endregion Connecter paths

        #endregion Public properties


        #region Public commands

        #region SaveChanges

        public DelegateCommand SaveChangesCommand { get; private set; }

        void SaveChangesCommandAction()
        {
            SaveChanges();
        }

        #endregion SaveChanges

        #region CancelChanges

        public DelegateCommand CancelChangesCommand { get; private set; }

        void CancelChangesCommandAction()
        {
            DiscardChanges();
        }

        #endregion CancelChanges

        #region AddConnecterPath

        public DelegateCommand AddConnecterPathCommand { get; private set; }

        /// <summary>
        /// This is async void as a command handler, so failures are caught and reported instead of
        /// propagating. IsLoading is reset in the finally block on every path.
        /// </summary>
        async void AddConnecterPathCommandAction()
        {
            IsLoading = true;
            try
            {
                GetInterUserMessageFromClipboardResult getMessageResult = await InterUserMessageService.GetMessageFromClipboardAsync();
                if (getMessageResult.IsSuccessful)
                {
                    if (getMessageResult.Message.IsConnecterPathMessage())
                    {
                        IConnecterPathMessage connecterPathMessage = getMessageResult.Message.AsConnecterPathMessage();
                        // A path counts as a duplicate when its clipboard message equals the
                        // message of a path already in the list.
                        if (ConnecterPaths.Any(p => p.ConnecterPath.ConnecterPathMessage.Equals(connecterPathMessage)))
                        {
                            PopupNotificationsQueue.PushWarnNotification("THIS CONNECTER PATH IS ALREADY ADDED");
                        }
                        else
                        {
                            ConnecterPathViewModel connecterPathVM = CreateConnecterPathViewModel(FeedbackConnecterPath.Create(connecterPathMessage));
                            AddConnecterPath(connecterPathVM);
                        }
                    }
                    else
                    {
                        PopupNotificationsQueue.PushWarnNotification(
                            "NO CONNECTER PATH IS COPIED TO THE CLIPBOARD!" +
                            "\nUse the \"Copy Connecter Path\" command on a folder" +
                            "\nor selection of assets to add to the clipboard.");
                    }

                }
                else
                {
                    PopupNotificationsQueue.PushWarnNotification(
                        "NO CONNECTER PATH IS COPIED TO THE CLIPBOARD!" +
                        "\nUse the \"Copy Connecter Path\" command on a folder" +
                        "\nor selection of assets to add to the clipboard.");
                }
            }
            catch (Exception e)
            {
                // Logging is moved off the calling thread, and the notification is pushed right
                // away.
                Task.Run(() => Log.Error(e, "Error while adding connecter path"));
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion AddConnecterPath

        #endregion Public commands


        #region Lifetime

        public FeedbackEditableItemViewModelBase(
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IItemTypeSystem itemTypeSystem,
            IPreviewsGenerator previewsGenerator,
            ITeamworkModuleState teamworkModuleState,
            IPopupNotificationsQueue popupNotificationsQueue,
            ICataloguedItemsContainer cataloguedItemsContainer,
            ILightboxPresenterService lightboxPresenterService)
        {
            ItemsManager = itemsManager;
            MessageDialog = messageDialog;
            ItemTypeSystem = itemTypeSystem;
            PreviewsGenerator = previewsGenerator;
            TeamworkModuleState = teamworkModuleState;
            PopupNotificationsQueue = popupNotificationsQueue;
            CataloguedItemsContainer = cataloguedItemsContainer;
            LightboxPresenterService = lightboxPresenterService;
            // The services are assigned before this line because setting Timestamp runs
            // RefreshEditability, and that can notify through PopupNotificationsQueue.
            Timestamp = DateTime.UtcNow;
            ConnecterPaths = new ObservableCollectionEx<ConnecterPathViewModel>();
            ConnecterPaths.CollectionChanged += OnConnecterPathsCollectionChangedEventHandler;
            SaveChangesCommand = new DelegateCommand(SaveChangesCommandAction);
            CancelChangesCommand = new DelegateCommand(CancelChangesCommandAction);
            AddConnecterPathCommand = new DelegateCommand(AddConnecterPathCommandAction);
        }

        #endregion Lifetime

        #region Private and protected methods
        
        /// <summary>
        /// Adds the given connecter path view model to the list of connecter paths shown in the view model.
        /// </summary>
        /// <param name="connecterPathVM">The local connecter path view model to add.</param>
        void AddConnecterPath(ConnecterPathViewModel connecterPathVM)
        {
            // Tracking mode is entered before the add, so handlers of CollectionChanged already
            // see HasUnsavedChanges set for published items.
            EnterTrackingChangesModeIfNecessary();
            ConnecterPaths.Add(connecterPathVM);
        }

        /// <summary>
        /// Removes connecter path with the given corresponding view model from the list of connecter paths shown in the view model.
        /// </summary>
        /// <param name="connecterPathVM">The connecter path view model to remove.</param>
        public void RemoveConnecterPath(ConnecterPathViewModel connecterPathVM)
        {
            EnterTrackingChangesModeIfNecessary();
            ConnecterPaths.Remove(connecterPathVM);
        }

        /// <summary>
        /// Removes connecter path with the given corresponding connecter path instance from the list of connecter paths shown in the view model.
        /// </summary>
        /// <param name="connecterPathMessage">The connecter path to remove.</param>
        /// <returns>True if the connecter path was successfully removed; otherwise, false.</returns>
        public bool RemoveConnecterPath(FeedbackConnecterPath connecterPathMessage)
        {
            ConnecterPathViewModel connecterPathVM = GetViewModelForConnecterPath(connecterPathMessage);
            if (connecterPathVM != null)
            {
                RemoveConnecterPath(connecterPathVM);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the <see cref="FeedbackAuthor"/> of the currently logged in user.
        /// </summary>
        /// <returns>The <see cref="FeedbackAuthor"/>.</returns>
        public FeedbackAuthor GetLoggedInFeedbackAuthor()
        {
            // When the active user is not a hosted workspace user, a fixed fallback author is
            // returned. Authorship comparisons are then made against that author.
            IHostedTeamworkWorkspaceUser hostedUser = TeamworkModuleState.ActiveUser as IHostedTeamworkWorkspaceUser;
            if (hostedUser == null)
            {
                return new FeedbackAuthor(StringUtil.ToGuid("a8666c9a-58ca-44d8-8a9c-7b4e8dc9a396"), "John Doe");
            }
            return new FeedbackAuthor(hostedUser.Guid, hostedUser.Name);
        }

        /// <summary>
        /// Statuses other than None, Draft and Added leave editability and the displayed
        /// timestamp as they are.
        /// </summary>
        protected void RefreshEditability()
        {
            switch (PublishingStatus)
            {
                case CommentPublishingStatus.None:
                case CommentPublishingStatus.Draft:
                    IsEditable = true;
                    TimestampToDisplay = string.Empty;
                    break;

                case CommentPublishingStatus.Added:
                    RefreshAddedItemEditabilityState();
                    break;
            }
        }

        /// <summary>
        /// At most one path, the last one, is in snippet mode, and only while the comment is not
        /// selected. The previous last path is always taken out of snippet mode first.
        /// </summary>
        protected void RefreshConnecterPaths(bool isCommentSelected)
        {
            if (LastConnecterPath != null)
            {
                LastConnecterPath.IsInSnippetMode = false;
            }
            if (ConnecterPaths.Count == 0 || isCommentSelected)
            {
                LastConnecterPath = null;
                return;
            }
            LastConnecterPath = ConnecterPaths.LastOrDefault();
            if (LastConnecterPath != null)
            {
                LastConnecterPath.IsInSnippetMode = true;
            }
        }

        /// <summary>
        /// Only published (Added) items track changes, so edits made while None or Draft
        /// never set HasUnsavedChanges. The flag is set before the hook runs, so overrides see it
        /// as true, and the hook fires once per editing session.
        /// </summary>
        protected void EnterTrackingChangesModeIfNecessary()
        {
            if (PublishingStatus == CommentPublishingStatus.Added && !HasUnsavedChanges)
            {
                HasUnsavedChanges = true;
                OnEnterTrackingChnagesModeEntered();
            }
        }

        /// <summary>
        /// Saves the changes of this comment/reply to the underlying comment/reply model.
        /// </summary>
        protected async void SaveChanges()
        {
            try
            {
                if (HasUnsavedChanges)
                {
                    await SaveChangesToEntityAsync();
                    HasUnsavedChanges = false;
                    OnChangesSaved();
                }
            }
            catch(InsufficientPermissionsWorkspaceAccessException)
            {
                MessageDialog.ShowInsufficientPermissionsAync();
            }
            catch (Exception e)
            {
                Task.Run(() => Log.Error(e, "Error while saving changes"));
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// The subclass restores its state while HasUnsavedChanges is still true. Clearing the flag
        /// afterwards also recomputes CanSaveChanges.
        /// </summary>
        void DiscardChanges()
        {
            OnDiscardChanges();
            HasUnsavedChanges = false;
        }

        void StopRefreshEditabilityTimer()
        {
            if (mRefreshEditabilityTimer != null)
            {
                mRefreshEditabilityTimer.Stop();
                mRefreshEditabilityTimer.Tick -= OnRefreshEditabilityTimerTickEventHandler;
                mRefreshEditabilityTimer = null;
            }
        }

        /// <summary>
        /// The remaining time is rounded up to whole minutes and capped at the allowed interval.
        /// For example, 14:10 left shows "(15 min. to edit)", 0:20 left shows "(1 min. to edit)",
        /// and exactly 15:00 gives 16, which is capped to 15. A span of zero gives an empty string.
        /// Only the Minutes and Seconds components are read, which is enough while spans stay under
        /// an hour.
        /// </summary>
        string FormatRemainingUpdatePeriod(TimeSpan timeSpan)
        {
            if (timeSpan.Minutes > 0 || timeSpan.Seconds > 0)
            {
                return string.Format("({0} min. to edit)", Math.Min(AllowedEditInterval.Minutes, timeSpan.Minutes + 1));
            }
            return string.Empty;
        }

        /// <summary>
        /// The current paths are diffed against the given set, for example to roll back to the
        /// saved paths. Additions go straight into the collection without entering tracking mode.
        /// Removals go through RemoveConnecterPath, which calls
        /// EnterTrackingChangesModeIfNecessary.
        /// </summary>
        protected void RestoreConnecterPaths(IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            CollectionChange<FeedbackConnecterPath> connecterPathsChanges = 
                ConnecterPaths.Select(vm => vm.ConnecterPath).DiffWith(connecterPaths);

            foreach (FeedbackConnecterPath nextItem in connecterPathsChanges.AddedItems)
            {
                ConnecterPaths.Add(CreateConnecterPathViewModel(nextItem));
            }
            foreach (FeedbackConnecterPath nextItem in connecterPathsChanges.RemovedItems)
            {
                RemoveConnecterPath(nextItem);
            }
        }

        /// <summary>
        /// This applies an externally supplied change set without entering tracking mode, so
        /// incoming updates are not counted as local edits. A removed path that has no matching
        /// view model is skipped.
        /// </summary>
        protected void LoadConnecterPathChanges(CollectionChange<FeedbackConnecterPath> connecterPathsChanges)
        {
            foreach (FeedbackConnecterPath nextItem in connecterPathsChanges.AddedItems)
            {
                ConnecterPaths.Add(CreateConnecterPathViewModel(nextItem));
            }
            foreach (FeedbackConnecterPath nextItem in connecterPathsChanges.RemovedItems)
            {
                ConnecterPathViewModel connecterPathToRemove = GetViewModelForConnecterPath(nextItem);
                if (connecterPathToRemove != null)
                {
                    ConnecterPaths.Remove(connecterPathToRemove);
                }
            }
        }

        protected ConnecterPathViewModel CreateConnecterPathViewModel(FeedbackConnecterPath connecterPath)
        {
            return new ConnecterPathViewModel(this, connecterPath);
        }

        protected ConnecterPathViewModel GetViewModelForConnecterPath(FeedbackConnecterPath connecterPathMessage)
        {
            return ConnecterPaths.FirstOrDefault(i => i.ConnecterPath.Equals(connecterPathMessage));
        }

        void RefreshCanSaveChanges()
        {
            // Saving needs both pending changes and non-empty text, so an edit that clears the
            // text cannot be saved.
            CanSaveChanges = HasUnsavedChanges && Text.IsNotNullOrEmpty();
        }

        void RefreshAddedItemEditabilityState()
        {
            if (ItemAuthor.Guid == GetLoggedInFeedbackAuthor().Guid)
            {
                // Remaining time is the allowed interval minus the time since Timestamp. For
                // example, posted 6 minutes ago leaves 9 minutes. A remaining time of exactly zero
                // still counts as editable.
                TimeSpan remainingEditPeriod = AllowedEditInterval - (DateTime.UtcNow - Timestamp);
                if (remainingEditPeriod.TotalMinutes >= 0)
                {
                    IsEditable = true;
                    TimestampToDisplay = FormatRemainingUpdatePeriod(remainingEditPeriod);
                    StartRefreshEditabilityTimerIfNotStarted();
                }
                else
                {
                    IsEditable = false;
                    TimestampToDisplay = DateTimeFormatter.Format(Timestamp.ToLocalTime());
                    StopRefreshEditabilityTimer();
                }
            }
            else
            {
                IsEditable = false;
                TimestampToDisplay = DateTimeFormatter.Format(Timestamp.ToLocalTime());
                StopRefreshEditabilityTimer();
            }
        }

        void StartRefreshEditabilityTimerIfNotStarted()
        {
            if (mRefreshEditabilityTimer == null)
            {
                mRefreshEditabilityTimer = new DispatcherTimer();
                // The display shows whole minutes, so a 30-second tick keeps it current. Expiry is
                // noticed up to 30 seconds after the window actually closes.
                mRefreshEditabilityTimer.Interval = TimeSpan.FromSeconds(30);
                mRefreshEditabilityTimer.Tick += OnRefreshEditabilityTimerTickEventHandler;
                mRefreshEditabilityTimer.Start();
            }
        }

        protected virtual void OnChangesSaved()
        {
        }

        protected virtual void OnDiscardChanges()
        {
        }

        protected virtual void OnEnterTrackingChnagesModeEntered()
        {
        }

        protected virtual void OnConnecterPathsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        void OnRefreshEditabilityTimerTickEventHandler(object sender, EventArgs e)
        {
            RefreshEditability();
        }

        /// <summary>
        /// New path view models start loading their previews, and removed ones are disposed here.
        /// Reset, Replace and Move do neither. The subclass hook runs after this per-item handling.
        /// </summary>
        void OnConnecterPathsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedAction collectionChange = e.Action;
            switch (collectionChange)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach(ConnecterPathViewModel nextConnecterPathVM in e.NewItems)
                    {
                        nextConnecterPathVM.LoadPreviewAsync();
                    }
                break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ConnecterPathViewModel nextConnecterPathVM in e.OldItems)
                    {
                        nextConnecterPathVM.Dispose();
                    }
                    break;
            }
            OnConnecterPathsChanged(e);
        }

        /// <summary>
        /// The handler is detached before the remaining items are disposed, so each item is
        /// disposed once here and not again by a Remove notification. The timer is stopped so its
        /// Tick no longer reaches this instance.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            ConnecterPaths.CollectionChanged -= OnConnecterPathsCollectionChangedEventHandler;
            StopRefreshEditabilityTimer();
            foreach (ConnecterPathViewModel nextConnecterPathVM in ConnecterPaths)
            {
                nextConnecterPathVM.Dispose();
            }
        }

        #endregion Private and protected methods
    }
}
