using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Connecter.Services;
using Connecter.UI;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Provides basic inner behavior for queue view models, keeping
    /// track of available actions, create a visual view model for each one of them,
    /// maintain a list of selected actions and offers hooks to add and remove optional
    /// commands.
    /// </summary>
    internal abstract class ActionsQueueViewModel<TAction, TViewModel> : ActionsQueueViewModel
        where TAction : IActionWithExecutionStatusBase
        where TViewModel : ActionInQueueViewModel<TAction>
    {
        #region Overridden members
        /// <summary>
        /// Called by each action view model when its selection flips; keeps the selected list in
        /// step so the selection text, select-all state and command enablement derived from it stay
        /// correct.
        /// </summary>
        internal override void HandleIsSelectedChanged(ActionInQueueViewModel vm)
        {
            if (vm.IsSelected)
                mSelectedActions.Add((TViewModel) vm);
            else
                mSelectedActions.Remove((TViewModel) vm);
        }

        /// <summary>
        /// Removes finished actions in background,
        /// from <see cref="ActionsManager"/>, which presumably
        /// will remove them from the client's queue, which results
        /// in the monitor window to update its contents.
        /// </summary>
        internal override async void RemoveFinishedActions()
        {
            // This is async void, so any exception not caught here would escape to the
            // synchronization context; the catch keeps a failed clear from crashing the
            // application.
            try
            {
                // ConfigureAwait(false) lets the continuation run off the UI thread; only logging
                // follows, so nothing here touches bound state afterwards.
                var action = ActionsManager.RemoveFinishedActionsAsync().ConfigureAwait(false);
                await action;
            }
            catch (Exception ex)
            {
                //log
                Log.Error(ex, "Error while clearing queue");
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Never cancelled in the shown code; it only supplies the token exposed through
        /// Cancellation.
        /// </summary>
        readonly CancellationTokenSource mTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Shared by the select-all setter and the selected-collection handler so that setting
        /// every IsSelected does not trigger one Refresh per item, and the Refresh that recomputes
        /// AreAllActionsSelected does not loop back into the setter's work.
        /// </summary>
        readonly EventCascadeGuard mSelectAllGuard = new EventCascadeGuard();
        #endregion

        #region Instance fields
        bool mIsLoading;

        readonly ObservableCollectionEx<TViewModel> mActions;
        readonly ListCollectionView mActionsCollectionView;
        protected readonly ObservableCollectionEx<ViewModelCommandGroup> mCommandGroups;
        readonly ListCollectionView mCommandGroupsCollectionView;
        readonly ObservableCollectionEx<TViewModel> mSelectedActions;
        readonly ListCollectionView mSelectedActionsCollectionView;

        bool mAreAllActionsSelected;
        string mSelectionText;
        #endregion

        #region Properties
        /// <summary>
        /// Exposes the actions manager that provides the
        /// actions item source for this view model.
        /// </summary>
        internal IActionsWithExuctionStatusManager<TAction> ActionsManager { get; private set; }

        /// <summary>
        /// Used to cancel operations on the queue, such as init, clear, select all, etc.
        /// </summary>
        internal CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// Gets a value indicating if this queue is loading any given information,
        /// until the end of loading of the given actions it is bound to.
        /// </summary>
        public bool IsLoading
        {
            get { return mIsLoading; }
            set
            {
                if(mIsLoading == value) { return; }
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Exposes the raw list, unsorted, for commands that need to enumerate actions without
        /// going through the collection view.
        /// </summary>
        internal IReadOnlyList<ActionInQueueViewModel<TAction>> ActionsInternal
        {
            get { return mActions; }
        }

        /// <summary>
        /// Exposes <see cref="ActionInQueueViewModel{TAction}"/> instances relative to this instance.
        /// </summary>
        public ICollectionView Actions
        {
            get { return mActionsCollectionView; }
        }

        /// <summary>
        /// Exposes the command groups available for this instance.
        /// </summary>
        public ICollectionView CommandGroups
        {
            get { return mCommandGroupsCollectionView; }
        }

        /// <summary>
        /// Unsorted list of selected action view models, in the order they were selected; commands
        /// read it to decide enablement and targets.
        /// </summary>
        internal IReadOnlyList<TViewModel> SelectedActionsInternal
        {
            get { return mSelectedActions; }
        }
        /// <summary>
        /// Exposes a queue of the currently selected actions.
        /// </summary>
        public ICollectionView SelectedActions
        {
            get { return mSelectedActionsCollectionView; }
        }

        /// <summary>
        /// Exposes this queue's friendly state (idle).
        /// </summary>
        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating if all the <see cref="ActionInQueueViewModel"/> returned
        /// in <see cref="Actions"/> are selected.
        /// </summary>
        public bool AreAllActionsSelected
        {
            get { return mAreAllActionsSelected; }
            set
            {
                // The early return keeps a repeated value from selecting or deselecting every
                // action again.
                if (mAreAllActionsSelected == value) { return; }
                mAreAllActionsSelected = value;
                OnPropertyChanged("AreAllActionsSelected");
                OnAreAllActionsSelectedChanged();
            }
        }

        void OnAreAllActionsSelectedChanged()
        {
            // While the guard is active, each IsSelected change still updates mSelectedActions,
            // but the collection-changed handler skips its Refresh; a single Refresh runs at the
            // end.
            mSelectAllGuard.GuardAndActivate(
                () =>
                {
                    foreach (var a in mActions)
                        a.IsSelected = AreAllActionsSelected;

                    Refresh();
                });
        }

        /// <summary>
        /// Gets or sets the current selection text, that changes based on
        /// the <see cref="SelectedActions"/> collection view.
        /// </summary>
        public string SelectionText
        {
            get { return mSelectionText; }
            set
            {
                if(string.Equals(mSelectionText, value)){return;}
                mSelectionText = value;
                OnPropertyChanged("SelectionText");
            }
        }
        #endregion

        #region Creation and initialization
        public ActionsQueueViewModel(IDispatcherService dispatcherService, 
            IActionsWithExuctionStatusManager<TAction> actionsManager, 
            UI.IActivityHistoryPresenterService activityHistoryPresenterService, 
            IComparer actionsComparer = null)
            : base(dispatcherService, activityHistoryPresenterService)
        {
            ActionsManager = actionsManager;
            Cancellation = mTokenSource.Token;

            mActions = new ObservableCollectionEx<TViewModel>();
            mActionsCollectionView = new ListCollectionView(mActions);
            // Without a comparer, actions sort by creation time ascending.
            mActionsCollectionView.CustomSort = actionsComparer == null ? IContainCreatedAtAscSorter.Instance : actionsComparer;

            mSelectedActions = new ObservableCollectionEx<TViewModel>();
            mSelectedActionsCollectionView = new ListCollectionView(mSelectedActions);

            mCommandGroups = new ObservableCollectionEx<ViewModelCommandGroup>();
            mCommandGroupsCollectionView = new ListCollectionView(mCommandGroups);
            // Command groups are displayed by their ordering priority, not by the order they were
            // added.
            mCommandGroupsCollectionView.CustomSort = OrderableComparer.Instance;

        FriendlyStateViewModel = new FriendlyStateViewModel();
            
            // Any change in the selection recomputes the selection text, the select-all state and
            // the command enablement.
            mSelectedActions.CollectionChanged += OnSelectedActionsCollectionChangedEventHandler;

            // The manager may raise these events from any thread; the handlers marshal their work
            // onto the dispatcher before touching the collections.
            actionsManager.ActionsAvailable += OnActionsManagerActionsAvailableEventHandler;
            actionsManager.ActionsRemoved += OnActionsManagerActionsRemovedEventHandler;
        }

        /// <summary>
        /// Loads the existing models in the manager, creates the view models
        /// and adds them to the collection.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            IsLoading = true;

            try
            {
                // Exceptions from an async void method cannot be observed by the caller, so every
                // failure must be handled inside this method.
                var actions = await ActionsManager.GetAllActionsAsync(Cancellation);
                // Initialize is async void; IsLoading is reset in finally whether loading
                // succeeds, fails or is cancelled.
                Cancellation.ThrowIfCancellationRequested();

                foreach (var action in actions)
                    mActions.Add(CreateActionViewModel(action));

                // Subscribed only after the initial load, so loading N actions triggers one
                // Refresh instead of N; the explicit Refresh below covers that batch.
                mActions.CollectionChanged += OnActionsCollectionChangedEventHandler;
                Refresh();
            }
            catch (OperationCanceledException e)
            {
            }
            catch (Exception ex)
            {
                // Logging runs on the thread pool so a slow log write does not hold the UI thread.
                Task.Run(()=>{  
                    Log.Error(ex, "Error while loading tasks");
                });
            }
            finally
            {
                IsLoading = false;
            }
        }

        protected abstract TViewModel CreateActionViewModel(TAction action);
        #endregion

        #region Events/delegates

        void OnCommandExecutedEventHandler(object sender, EventArgs e)
        {
            Refresh();
        }

        void OnActionsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();   
        }

        void OnSelectedActionsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            mSelectAllGuard.GuardAndActivate(() =>
            {
                Refresh();
            });
        }

        void OnActionsManagerActionsAvailableEventHandler(object sender, SingleValueEventArgs<IEnumerable<TAction>> e)
        {
            DispatcherService.QueueWorkAsync(() =>
            {
                foreach (var action in e.Value)
                    mActions.Add(CreateActionViewModel(action));
            });
        }

        void OnActionsManagerActionsRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<Guid>> e)
        {
            DispatcherService.QueueWorkAsync(() =>
            {
                // Matching is by Guid, so removed ids with no view model are ignored; ToArray is
                // needed because the loop modifies mActions.
                var elements = mActions.Where(a => e.Value.Contains(a.Action.Guid)).ToArray();

                foreach (var removedViewModel in elements)
                {
                    // Each view model is disposed before it is removed, so it releases its
                    // resources before leaving the list.
                    removedViewModel.Dispose();
                    mSelectedActions.Remove(removedViewModel);
                    mActions.Remove(removedViewModel);
                }
            });
        }
        #endregion

        #region Instance members
        #region Queue
        protected void AddCommandGroups(params ViewModelCommandGroup[] groups)
        {
            foreach (var cg in groups)
            {
                mCommandGroups.Add(cg);
                
                // Executing any command refreshes the whole queue, because a command can change
                // actions or the selection.
                foreach(var c in cg.Commands)
                    c.CommandExecuted += OnCommandExecutedEventHandler;
            }
            RefreshCommands();
        }
        #endregion
        #region Refreshing
        void Refresh()
        {
            RefreshFriendlyState();
            RefreshHasActions();
            RefreshSelectionText();
            RefreshAreAllActionsSelected();

            RefreshCommands();
        }

        void RefreshCommands()
        {
            foreach (var cg in mCommandGroups)
            {
                cg.RefreshProperties();
            }
        }
        void RefreshAreAllActionsSelected()
        {
            // An empty queue with nothing selected counts as all selected (0 == 0). The field is
            // set directly: the setter would select or deselect every action to match.
            mAreAllActionsSelected = mSelectedActions.Count == mActions.Count;
            OnPropertyChanged("AreAllActionsSelected");
        }

        void RefreshFriendlyState()
        {
            if (mActions.Count == 0)
            {
                FriendlyStateViewModel.Show("VersionControlSyncQueueIconGeometry", "No active processes to show");
                return;
            }

            FriendlyStateViewModel.Hide();
        }

        void RefreshHasActions()
        {
            HasActions = mActions.Any();
        }

        void RefreshSelectionText()
        {
            if (mSelectedActions.Count == 1)
            {
                SelectionText = "1 process selected";
                return;
            }

            // Also covers zero, e.g. "0 processes selected".
            SelectionText = string.Format("{0} processes selected", mSelectedActions.Count);
        }
        #endregion
        #endregion
    }
}
