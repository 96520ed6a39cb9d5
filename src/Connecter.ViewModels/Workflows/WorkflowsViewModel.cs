/*
 * Presents the workspace's workflows and their statuses as a tree of view models, and keeps that
 * tree in step with the shared status selection. Setup is gated: the application-initialized
 * message subscribes to loading events, and FinilizeInitialization runs only once version control
 * is enabled and both workflows and catalogued items are loaded. After that, container and
 * message-bus events are deferred to the dispatcher to add or remove workflows or recount items.
 * mAsyncLock serializes initialization and item refreshes. The selected status is written to
 * settings at shutdown and restored on the next initialization.
 */
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Collections;
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Threading;
using Connecter.UI;
using Connecter.UI.Items;
using Connecter.Messaging;

namespace Connecter.ViewModels.Workflows
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [ExportViewModel( "WorkflowsViewModel" )]
    internal class WorkflowsViewModel
        : BaseViewModel
        , ISupportSelectionInRange
    {
        /// <summary>
        /// All services below come from the importing constructor and are fixed afterwards.
        /// </summary>
        internal IItemsManager ItemsManager { get; private set; }
        internal IMessageMediator MessageMediator { get; private set; }
        internal ISettingsManager SettingsManager { get; private set; }
        internal IWorkflowsManager WorkflowsManager { get; private set; }
        internal IWorkflowsContainer WorkflowsContainer { get; private set; }
        internal IDispatcherService DispatcherService { get; private set; }
        internal ICurrentStateService CurrentStateService { get; private set; }
        internal IVersionControlSystem VersionControlSystem { get; private set; }
        internal ICataloguedItemsContainer CataloguedItemsContainer { get; private set; }
        /// <summary>
        /// Reads through to CurrentStateService on each access, so it is valid only after the
        /// constructor has assigned that service.
        /// </summary>
        internal ISelection<Status> StatusesSelection { get { return CurrentStateService.StatusesSelection; } }
        internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }
        internal IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService { get; private set; }
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        public ObservableCollectionEx<WorkflowViewModel> Workflows { get; private set; }
        private const String WorkflowsNotAvailable = "No Workflows to show";
        private const String NoWorkflowsForThisWorkspace = "Workflows are not available for this workspace";

        private bool mIsLoading;
        public bool IsLoading
        {
            get { return mIsLoading; }
            private set
            {
                // Raises a change notification only when the value actually differs.
                if ( mIsLoading == value )
                {
                    return;
                }
                mIsLoading = value;
                OnPropertyChanged( "IsLoading" );
            }
        }

        private bool mIsWorkflowsDisabled;
        public bool IsWorkflowsDisabled
        {
            get { return mIsWorkflowsDisabled; }
            set
            {
                // Same early return as IsLoading, so OnIsWorkflowsDisabledChanged runs only on a
                // real change.
                if ( mIsWorkflowsDisabled == value )
                {
                    return;
                }
                mIsWorkflowsDisabled = value;
                OnPropertyChanged( "IsWorkflowsDisabled" );
                OnIsWorkflowsDisabledChanged();
            }
        }

        private void OnIsWorkflowsDisabledChanged()
        {
            // Only a change to true acts; setting false leaves the current Workflows as they are.
            if ( mIsWorkflowsDisabled )
            {
                GenerateDummyWorkflows();
            }
        }

        /// <summary>
        /// Builds two fixed workflows, one with four statuses and one with two, and fills in
        /// hard-coded counts. The indexing at the end assumes Workflows was empty before this call,
        /// so indices 0 and 1 are the two workflows added here.
        /// </summary>
        private void GenerateDummyWorkflows()
        {
            var workflows = new[]
            {
                new Workflow(  "3d models",
                               1,
                               new[] { new Status( "3d models", "Working on", (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString( "#F178B6" ) ),
                                       new Status( "3d models", "Checkup for approval", (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString( "#FF7C44" ) ),
                                       new Status( "3d models", "Remarks", (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString( "#F23156" ) ),
                                       new Status( "3d models", "Finalized", (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString( "#49C3B6" ) )}
                           ),
                new Workflow( "Textures",
                              2,
                              new[] { new Status( "Textures", "Working on", (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString( "#F178B6" ) ),
                                      new Status( "Textures", "Done", (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString( "#49C3B6" ) ) }
                            )
            };

            var workflowViewmodels = workflows.Select( w => new WorkflowViewModel( this, w ) );
            foreach ( var workflow in workflowViewmodels )
            {
                // Expanded so that their status rows are visible at once.
                workflow.IsCollapsed = false;
                Workflows.Add( workflow );
            }

            // ItemsCount is a display string, so the count is written already wrapped in
            // parentheses.
            Workflows[0].Statuses[0].ItemsCount = "(26)";
            Workflows[0].Statuses[1].ItemsCount = "(12)";
            Workflows[0].Statuses[2].ItemsCount = "(10)";
            Workflows[0].Statuses[3].ItemsCount = "(0)";

            Workflows[1].Statuses[0].ItemsCount = "(3)";
            Workflows[1].Statuses[1].ItemsCount = "(4)";
        }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        public AtomicSelection AtomicSelectionHelper { get; private set; }

        public DelegateCommand RefreshWorkflowsCommand { get; private set; }
        /// <summary>
        /// Is async void and bound to a command, so every exception has to be caught here. The
        /// finally block clears IsLoading whether the refresh succeeds or fails.
        /// </summary>
        public async void RefreshWorkflowsCommandAction()
        {
            IsLoading = true;

            try
            {
                await WorkflowsManager.RefreshWorkflowsAsync();
            }
            catch ( Exception ex )
            {
                Log.Error( ex, "Error while refreshing workflows" );
            }
            finally
            {
                IsLoading = false;
            }
        }

        public DelegateCommand LearnMoreCommand { get; private set; }
        private void LearnMoreCommandAction()
        {
            WindowsUtils.TryOpenUrl( "https://www.vendor.example/server/" );
        }

        /// <summary>
        /// Shared by RefreshItems and FinilizeInitialization so that their bodies never run at the
        /// same time.
        /// </summary>
        private readonly AsyncLock mAsyncLock = new AsyncLock();
        /// <summary>
        /// Lets the two selection handlers skip each other's re-entrant notifications, so that
        /// pushing the local selection out and pulling the shared one back don't feed each other.
        /// </summary>
        private readonly EventCascadeGuard mSelectionGuard = new EventCascadeGuard();
        /// <summary>
        /// Status view models currently selected in this panel, in the order they were selected;
        /// kept up to date by IsSelectedChanged.
        /// </summary>
        private readonly List<WorkflowStatusViewModel> mSelection = new List<WorkflowStatusViewModel>();
        private bool mIsInitialized;

        [ImportingConstructor]
        public WorkflowsViewModel( IItemsManager itemsManager, IMessageMediator messageMediator, ISettingsManager settingsManager, IWorkflowsManager workflowsManager, IWorkflowsContainer workflowsContainer,
            IDispatcherService dispatcherService, ICurrentStateService currentStateService, ICataloguedItemsContainer cataloguedItemsContainer, IDragDropDataObjectManager dragDropDataObjectManager,
            IVersionControlSystem versionControlSystem, IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService, IPopupNotificationsQueue popupNotificationsQueue )
        {
            ItemsManager = itemsManager;
            MessageMediator = messageMediator;
            SettingsManager = settingsManager;
            WorkflowsManager = workflowsManager;
            WorkflowsContainer = workflowsContainer;
            DispatcherService = dispatcherService;
            CurrentStateService = currentStateService;
            CataloguedItemsContainer = cataloguedItemsContainer;
            VersionControlSystem = versionControlSystem;
            DragDropDataObjectManager = dragDropDataObjectManager;
            AddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
            PopupNotificationsQueue = popupNotificationsQueue;

            LearnMoreCommand = new DelegateCommand( LearnMoreCommandAction );
            RefreshWorkflowsCommand = new DelegateCommand( RefreshWorkflowsCommandAction );

            Workflows = new ObservableCollectionEx<WorkflowViewModel>();

            AtomicSelectionHelper = new AtomicSelection();
            AtomicSelectionHelper.Ended += OnAtomicSelectionEndedEventHandler;
            // CurrentStateService must be assigned before this line, because StatusesSelection
            // reads through it.
            StatusesSelection.Changed += OnStatusesSelectionChangedEventHandler;

            FriendlyStateViewModel = new FriendlyStateViewModel();

            // No workflow data is touched here; setup starts when the application reports it is
            // fully initialized.
            MessageMediator.RegisterHandler( "ApplicationFullyInitializedMessage", OnAppFullyInitializedMessageHandler );
            MessageMediator.RegisterHandler( "ApplicationIsShuttingDownMessage", OnAppShuttingDownMessageHandler );
        }

        /// <summary>
        /// Called by a status view model when its IsSelected flips. Selecting appends to mSelection
        /// and deselecting removes the first matching entry.
        /// </summary>
        internal void IsSelectedChanged( WorkflowStatusViewModel workflowStatusViewModel )
        {
            if ( workflowStatusViewModel.IsSelected )
            {
                mSelection.Add( workflowStatusViewModel );
            }
            else
            {
                mSelection.Remove( workflowStatusViewModel );
            }
        }

        /// <summary>
        /// Wraps each workflow in a view model, appends it, then hides or shows the empty-state
        /// message and recounts items for all workflows, not only the new ones.
        /// </summary>
        private void AddWorkflows( IEnumerable<Workflow> workflows )
        {
            foreach ( var vm in workflows.Select( w => new WorkflowViewModel( this, w ) ) )
            {
                Workflows.Add( vm );
            }

            RefreshFriendlyState();
            RefreshItems();
        }

        /// <summary>
        /// Matches view models to workflows with ==. Workflows that have no view model are skipped.
        /// Items are not recounted, because the remaining workflows are unchanged.
        /// </summary>
        private void RemoveWorkflows( IEnumerable<Workflow> workflows )
        {
            foreach ( var workflow in workflows )
            {
                var workflowViewmodel = Workflows.FirstOrDefault( s => s.Workflow == workflow );
                if ( workflowViewmodel != null )
                {
                    Workflows.Remove( workflowViewmodel );
                }
            }

            RefreshFriendlyState();
        }

        /// <summary>
        /// Is async void, so callers don't wait. It waits for mAsyncLock, then asks each workflow
        /// view model to refresh its items.
        /// </summary>
        private async void RefreshItems()
        {
            using ( await mAsyncLock.AcquireLockAsync() )
            {
                foreach ( var workflowViewModel in Workflows )
                {
                    workflowViewModel.RefreshItems();
                }
            }
        }

        private void RefreshFriendlyState()
        {
            // Any workflow at all hides the empty-state message. With none, it shows the
            // per-workspace message.
            if ( Workflows.Any() )
            {
                FriendlyStateViewModel.Hide();
                return;
            }

            FriendlyStateViewModel.Show( "WorkflowsIconGeometry", NoWorkflowsForThisWorkspace );
        }

        private void DeselectAll()
        {
            foreach ( var workflow in Workflows )
            {
                workflow.DeselectAll();
            }
        }

        /// <summary>
        /// Reached from the VCS-enabled, workspace-data-finished and workflows-loaded handlers, in
        /// whatever order they fire. Each call returns early until all three conditions hold, and
        /// mIsInitialized makes the body run at most once. For example, if workflows load first and
        /// version control is still off, that call returns and a later IsEnabledChanged call
        /// completes setup.
        /// </summary>
        private async void FinilizeInitialization()
        {
            using ( await mAsyncLock.AcquireLockAsync() )
            {
                if ( mIsInitialized
                    || !VersionControlSystem.IsEnabled
                    || !WorkflowsContainer.AreWorkflowsLoaded
                    || !CataloguedItemsContainer.AreItemsLoaded)
                {
                    return;
                }
                // Set before the try block, so a failure below is logged but is not retried on the
                // next trigger.
                mIsInitialized = true;

                try
                {
                    FriendlyStateViewModel.Hide();

                    // Live change subscriptions are made only now, so earlier changes are covered
                    // by the initial AddWorkflows load instead.
                    WorkflowsContainer.WorkflowsAdded += OnWorkflowsAddedEventHandler;
                    WorkflowsContainer.WorkflowsRemoved += OnWorkflowsRemovedEventHandler;

                    MessageBus.RegisterEventHandler<ItemVerionsAdded>( OnItemVerionsAddedEventHandler );
                    MessageBus.RegisterEventHandler<ItemVersionsRemoved>( OnItemVersionsRemovedEventHandler );
                    MessageBus.RegisterEventHandler<ItemVersionStatusRemoved>( OnItemVersionStatusRemovedEventHandler );
                    MessageBus.RegisterEventHandler<ItemVersionStatusesChanged>( OnItemVersionStatusesChangedEventHandler );

                    if ( WorkflowsContainer.IsNotEmpty() )
                    {
                        AddWorkflows( WorkflowsContainer );
                    }
                    else
                    {
                        FriendlyStateViewModel.Show( "WorkflowsIconGeometry", NoWorkflowsForThisWorkspace );
                    }

                    IsLoading = false;

                    RefreshItems();

                    // Restores the status that was selected at the last shutdown. Workflow and
                    // status are looked up by name, ignoring case, and a name that no longer
                    // exists leaves the selection unchanged.
                    var wofklowsSettings = SettingsManager.TryGetSettingValueJSON_WithFactoryMethod( 67, () => new WofklowsSettings() );
                    var selectedStatusInfo = wofklowsSettings.SelectedStatusInfo;
                    if ( selectedStatusInfo != null )
                    {
                        var workflow = Workflows.FirstOrDefault( w => StringMatcher.ExactMatchNoCase( w.Name, selectedStatusInfo.WorkflowName ) );
                        if ( workflow != null )
                        {
                            var status = workflow.Statuses.FirstOrDefault( s => StringMatcher.ExactMatchNoCase( s.Name, selectedStatusInfo.StatusName ) );
                            if ( status != null )
                            {
                                workflow.IsCollapsed = false;
                                // Goes through the shared selection, whose Changed event marks the
                                // matching status view model selected here.
                                CurrentStateService.StatusesSelection.SetSelection( status.Status );
                                MessageMediator.SendMessage( "ActivateWorkflowsPanel" );
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    Log.Error( ex, "Error while initializng workflows" );
                }
            }
        }

        /// <summary>
        /// When workflows aren't supported, only IsWorkflowsDisabled is set, which fills the panel
        /// with the fixed workflows and wires none of the events.
        /// </summary>
        private void OnAppFullyInitializedMessageHandler()
        {
            if ( WorkflowsManager.SupportsWorkflows )
            {
                WorkflowsContainer.WorkflowsLoaded += OnWorkflowsContainerWorkflowsLoadedEventHandler;
                // Registered as one-time, so only the first workspace-data-finished event triggers
                // initialization.
                MessageBus.RegisterEventHandler<LoadWorkspaceDataFinished>( OnLoadWorkspaceDataFinishedEventHandler, EventRegistrationOptions.OneTime );

                // If version control is off, initialization waits for IsEnabledChanged and
                // meanwhile the not-available message is shown. Otherwise the loading indicator
                // stays on until FinilizeInitialization clears it.
                if ( !VersionControlSystem.IsEnabled )
                {
                    VersionControlSystem.IsEnabledChanged += OnVersionControlSystemIsEnabledChangedEventHandler;
                    FriendlyStateViewModel.Show( "WorkflowsIconGeometry", WorkflowsNotAvailable );
                }
                else
                {
                    IsLoading = true;
                }
            }
            else
            {
                IsWorkflowsDisabled = true;
            }
        }

        /// <summary>
        /// Saves only the first selected status, in workflow then status order, even when several
        /// are selected. With nothing selected, a settings object without SelectedStatusInfo is
        /// still written, replacing any earlier saved selection.
        /// </summary>
        private void OnAppShuttingDownMessageHandler()
        {
            try
            {
                var item = Workflows.SelectMany( w => w.Statuses ).FirstOrDefault( s => s.IsSelected );
                var settings = new WofklowsSettings();
                if ( item != null )
                {
                    settings.SelectedStatusInfo = new SelectedStatusInfo()
                                                  {
                                                      StatusName = item.Name,
                                                      WorkflowName = item.Status.WorkflowName
                                                  };
                }
                SettingsManager.SetSettingValueJSON( 67, settings );
            }
            catch ( Exception ex )
            {
                Log.Error( ex, "Error while saving settings" );
            }
        }

        /// <summary>
        /// Unsubscribes itself, so only the first enable is handled. Initialization is queued on
        /// the dispatcher rather than run inline.
        /// </summary>
        private void OnVersionControlSystemIsEnabledChangedEventHandler( object sender, EventArgs e )
        {
            VersionControlSystem.IsEnabledChanged -= OnVersionControlSystemIsEnabledChangedEventHandler;
            DispatcherService.BeginInvoke( () => FinilizeInitialization() );
        }

        private void OnLoadWorkspaceDataFinishedEventHandler( LoadWorkspaceDataFinished evnt )
        {
            DispatcherService.BeginInvoke( () => FinilizeInitialization() );
        }

        /// <summary>
        /// Any item version change recounts all workflows. The work is queued for application idle,
        /// not done per event.
        /// </summary>
        private void OnItemVerionsAddedEventHandler( ItemVerionsAdded evnt )
        {
            DispatcherService.OnApplicationIdle( () => RefreshItems() );
        }

        private void OnItemVersionsRemovedEventHandler( ItemVersionsRemoved evnt )
        {
            DispatcherService.OnApplicationIdle( () => RefreshItems() );
        }

        private void OnItemVersionStatusRemovedEventHandler( ItemVersionStatusRemoved evnt )
        {
            DispatcherService.OnApplicationIdle( () => RefreshItems() );
        }

        private void OnItemVersionStatusesChangedEventHandler( ItemVersionStatusesChanged evnt )
        {
            DispatcherService.OnApplicationIdle( () => RefreshItems() );
        }

        /// <summary>
        /// When a batch of selection changes in the tree ends, publishes mSelection to the shared
        /// selection as one set. The guard stops the resulting Changed event from running
        /// DeselectAll and reapplying that same set.
        /// </summary>
        private void OnAtomicSelectionEndedEventHandler( object sender, SingleValueEventArgs<Object> e )
        {
            mSelectionGuard.GuardAndActivate( () =>
            {
                var statuses = mSelection.Select( i => i.Status ).ToArray();
                StatusesSelection.SetSelection( statuses );
            }, null );
        }

        private void OnStatusesSelectionChangedEventHandler( object sender, OldNewValueEventArgs<IEnumerable<Status>> e )
        {
            // Mirrors the shared selection into the tree: everything is cleared first, then each
            // status in the new set is selected.
            mSelectionGuard.GuardAndActivate( () =>
            {
                DeselectAll();
                if ( e.NewValue.Any() )
                {
                    foreach ( var item in e.NewValue )
                    {
                        // A status with no matching view model in the shown workflows is
                        // skipped.
                        var status = Workflows.SelectMany( w => w.Statuses ).FirstOrDefault( s => s.Status == item );
                        if ( status != null )
                        {
                            status.IsSelected = true;
                            // Expanded so that the status's row is built and a click in the tree
                            // (TreeViewSelectionBehavior.DeselectAll) can deselect it.
                            status.Parent.IsCollapsed = false;
                        }
                    }

                    // The panel is brought forward only when something was selected. An empty
                    // selection just clears the tree.
                    MessageMediator.SendMessage( "ActivateWorkflowsPanel" );
                }
            }, null );
        }

        private void OnWorkflowsAddedEventHandler( object sender, SingleValueEventArgs<IEnumerable<Workflow>> e )
        {
            // e.Value is captured and handled at application idle, on the dispatcher rather than
            // on the raising thread.
            DispatcherService.OnApplicationIdle( () => AddWorkflows( e.Value ) );
        }

        private void OnWorkflowsRemovedEventHandler( object sender, SingleValueEventArgs<IEnumerable<Workflow>> e )
        {
            DispatcherService.OnApplicationIdle( () => RemoveWorkflows( e.Value ) );
        }

        private void OnWorkflowsContainerWorkflowsLoadedEventHandler( object sender, SingleValueEventArgs<IEnumerable<Workflow>> e )
        {
            // One-shot: later loads reach the panel through WorkflowsAdded and WorkflowsRemoved
            // once initialization has subscribed.
            WorkflowsContainer.WorkflowsLoaded -= OnWorkflowsContainerWorkflowsLoadedEventHandler;
            DispatcherService.BeginInvoke( () => FinilizeInitialization() );
        }

        /// <summary>
        /// Returns mSelection itself, so callers see later changes to the selection.
        /// </summary>
        IEnumerable<object> ISupportSelectionInRange.SelectedItems { get { return mSelection; } }

        /// <summary>
        /// Returns false when either end isn't a status view model. Otherwise the range selection
        /// across all workflows is delegated to the Workflows collection.
        /// </summary>
        bool ISupportSelectionInRange.SelectInRange( object from, object to )
        {
            var fromItem = from as WorkflowStatusViewModel;
            var toItem = to as WorkflowStatusViewModel;
            return fromItem != null && toItem != null && Workflows.SelectInRange( fromItem, toItem );
        }
    }
}
