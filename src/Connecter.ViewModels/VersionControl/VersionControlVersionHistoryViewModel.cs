using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Threading;
using Connecter.UI.Items;
using Connecter.Components.Feedback;
using Connecter.Components.Lightbox;
using Connecter.Components.VideoPlayer;
using Connecter.Components.ModelsVisualizer;
using System.Windows.Threading;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Linq;
using sybelio.Diagnostics;
using sybelio.Collections;

namespace Connecter.ViewModels.VersionControl
{
    /// <summary>
    /// Represents the view model of a view that shows the versions history of an <see cref="IBaseItem"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]    // We don't want to use the same instance every time MEF wants to export this type, because it may mean that the old instance would be used
    [ExportViewModel("VersionControlVersionHistoryViewModel")]
    internal class VersionControlVersionHistoryViewModel : WindowAwareViewModelBase, ISupportLoadingViewModel, IInitializableViewModel<IBaseItem>
    {
        #region Private Members
        private readonly CancellationTokenSource mTokenSource;
        private readonly AsyncLock mRefreshLock;
        private bool mIsLoading;
        private readonly ObservableCollectionEx<CurrentContentViewModel> mCurrentContent;
        private readonly ListCollectionView mCurrentContentCollectionView;
        private readonly ObservableCollectionEx<VersionViewModel> mVersions;
        private readonly ListCollectionView mVersionsCollectionView;
        private CurrentContentViewModel mCurrentContentViewModel;
        #endregion

        #region Services
        /// <summary>
        /// Gets the <see cref="IMessageDialog"/> instance as a service.
        /// </summary>
        internal IMessageDialog MessageDialog { get; private set; }

        /// <summary>
        /// Gets the <see cref="IItemTypeSystem"/> as a service.
        /// </summary>
        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        /// <summary>
        /// Gets the <see cref="IFeedbackToolsSuite"/> as a service.
        /// </summary>
        internal IFeedbackToolsSuite FeedbackToolsSuite { get; private set; }

        /// <summary>
        /// Gets the <see cref="IWorkflowsContainer"/> as a service.
        /// </summary>
        internal IWorkflowsContainer WorkflowsContainer { get; private set; }

        /// <summary>
        /// Gets the <see cref="ISettingsDialog"/> as a service.
        /// </summary>
        internal ISettingsDialog SettingsDialog { get; private set; }

        /// <summary>
        /// Gets the <see cref="IMultiButtonDialog"/> as a service.
        /// </summary>
        internal IMultiButtonDialog MultiButtonDialog { get; private set; }

        /// <summary>
        /// Gets the <see cref="ITextInputDialog"/> as a service.
        /// </summary>
        internal ITextInputDialog TextInputDialog { get; private set; }

        /// <summary>
        /// Gets the <see cref="IFolderBrowserDialog"/> as a service.
        /// </summary>
        internal IFolderBrowserDialog FolderBrowserDialog { get; private set; }

        /// <summary>
        /// Gets the <see cref="IDispatcherService"/> as a service.
        /// </summary>
        internal IDispatcherService DispatcherService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IPreviewsGenerator"/> as a service.
        /// </summary>
        internal IPreviewsGenerator PreviewsGenerator { get; private set; }

        /// <summary>
        /// Gets the <see cref="IItemPreviewsManager"/> as a service.
        /// </summary>
        internal IItemPreviewsManager ItemPreviewsManager { get; private set; }

        /// <summary>
        /// Gets the <see cref="IVersionControlSystem"/> as a service.
        /// </summary>
        internal IVersionControlSystem VersionControlSystem { get; private set; }

        /// <summary>
        /// Gets the <see cref="IPopupNotificationsQueue"/> as a service.
        /// </summary>
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        /// <summary>
        /// Gets the <see cref="ILightboxPresenterService"/> as a service.
        /// </summary>
        internal ILightboxPresenterService LightboxPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IVideoPlayerPresenterService"/> as a service.
        /// </summary>
        internal IVideoPlayerPresenterService VideoPlayerPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IModelsVisualizerPresenterService"/> as a service.
        /// </summary>
        internal IModelsVisualizerPresenterService ModelsVisualizerPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IVersionVariantsPresenterService"/> as a service.
        /// </summary>
        internal IVersionVariantsPresenterService VersionVariantsPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IAddNewVersionDialogPresenterService"/> as a service.
        /// </summary>
        internal IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IVersionControlSyncQueuePresenterService"/> as a service.
        /// </summary>
        internal IVersionControlSyncQueuePresenterService VersionControlSyncQueuePresenterService { get; private set; }


        /// <summary>
        /// Gets the <see cref="IVersionActivityHistoryPresenterService"/> as a service.
        /// </summary>
        internal IVersionActivityHistoryPresenterService VersionActivityHistoryPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IVersionWorkflowsPresenterService"/> as a service.
        /// </summary>
        internal IVersionWorkflowsPresenterService VersionWorkflowsPresenterService { get; private set; }

        /// <summary>
        /// Gets the <see cref="IVersionControlSettingsProvider"/> as a service.
        /// </summary>
        internal IVersionControlSettingsProvider VersionControlSettingsProvider { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the item for the view.
        /// </summary>
        internal IBaseItem Item { get; private set; }

        /// <summary>
        /// Gets the cancellation token to use.
        /// </summary>
        internal CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the view model is currently busy loading.
        /// </summary>
        public bool IsLoading
        {
            get { return mIsLoading; }
            set
            {
                // Setting the same value does nothing, so the header commands refresh only when
                // loading really starts or stops.
                if (mIsLoading == value)
                    return;

                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnIsLoadingChanged();
            }
        }
        private void OnIsLoadingChanged()
        {
            // The header commands, refresh, sync queue and remove, depend on the loading state.
            // Their properties are recomputed whenever it changes.
            RefreshHeaderCommands();
        }

        /// <summary>
        /// Gets the versions of the item that are currently selected in the view.
        /// </summary>
        public ObservableCollectionEx<VersionViewModel> SelectedVersions { get; private set; }

        /// <summary>
        /// Gets the <see cref="ICollectionView"/> instance for the current content items to show in the view.
        /// </summary>
        public ICollectionView CurrentContent { get { return mCurrentContentCollectionView; } }

        /// <summary>
        /// Gets the <see cref="ICollectionView"/> instance for the versions to show in the view.
        /// </summary>
        public ICollectionView Versions { get { return mVersionsCollectionView; } }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public object Settings { get { return VersionControlSystem; } }

        /// <summary>
        /// Gets the <see cref="ViewModelCommandGroup"/> instances for the header commands to show in the view.
        /// </summary>
        public IEnumerable<ViewModelCommandGroup> HeaderCommandGroups { get; private set; }

        /// <summary>
        /// Gets the commands for the current content items to show in the view.
        /// </summary>
        public IEnumerable<ViewModelCommand> CurrentContentCommands { get; private set; }

        /// <summary>
        /// Gets the commands for versions to show in the view.
        /// </summary>
        public IEnumerable<ViewModelCommand> VersionCommands { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="CurrentContentViewModel"/> instance representing the 
        /// item's current version (the actual file in the file system)
        /// </summary>
        public CurrentContentViewModel CurrentContentViewModel
        {
            get { return mCurrentContentViewModel; }
            private set
            {
                mCurrentContentViewModel = value;
                OnPropertyChanged(nameof(CurrentContentViewModel));
            }
        }

        /// <summary>
        /// Gets or sets the saved settings of the window.
        /// </summary>
        public VersionHistoryWindowSettings WindowSettings { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionControlVersionHistoryViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public VersionControlVersionHistoryViewModel(
            IItemTypeSystem itemTypeSystem,
            IDispatcherService dispatcherService,
            IPreviewsGenerator previewsGenerator,
            IFolderBrowserDialog folderBrowserDialog,
            IVersionControlSystem versionControlSystem,
            ILightboxPresenterService lightboxPresenterService,
            IModelsVisualizerPresenterService modelsVisualizerPresenterService,
            IItemPreviewsManager itemPreviewsManager,
            IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService,
            IVersionControlSyncQueuePresenterService versionControlSyncQueuePresenterService,
            ITextInputDialog textInputDialog,
            IMultiButtonDialog multiButtonDialog,
            ISettingsDialog settingsDialog,
            IMessageDialog messageDialog,
            IFeedbackToolsSuite feedbackToolsSuite,
            IWorkflowsContainer workflowsContainer,
            IVideoPlayerPresenterService videoPlayerPresenterService,
            IVersionVariantsPresenterService versionVariantsPresenterService,
            IVersionActivityHistoryPresenterService versionActivityHistoryPresenterService,
            IVersionWorkflowsPresenterService versionWorkflowsPresenterService,
            IVersionControlSettingsProvider versionControlSettingsProvider,
            IPopupNotificationsQueue popupNotificationsQueue
            )
        {
            // Setup task cancellation
            mTokenSource = new CancellationTokenSource();

            // Semaphore that will be acquired whenever we need to execute an update to the UI
            mRefreshLock = new AsyncLock();

            // Register services
            ItemTypeSystem = itemTypeSystem;
            DispatcherService = dispatcherService;
            PreviewsGenerator = previewsGenerator;
            FolderBrowserDialog = folderBrowserDialog;
            VersionControlSystem = versionControlSystem;
            LightboxPresenterService = lightboxPresenterService;
            ModelsVisualizerPresenterService = modelsVisualizerPresenterService;
            ItemPreviewsManager = itemPreviewsManager;
            AddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
            VersionControlSyncQueuePresenterService = versionControlSyncQueuePresenterService;
            TextInputDialog = textInputDialog;
            MultiButtonDialog = multiButtonDialog;
            SettingsDialog = settingsDialog;
            MessageDialog = messageDialog;
            FeedbackToolsSuite = feedbackToolsSuite;
            WorkflowsContainer = workflowsContainer;
            VideoPlayerPresenterService = videoPlayerPresenterService;
            VersionVariantsPresenterService = versionVariantsPresenterService;
            VersionActivityHistoryPresenterService = versionActivityHistoryPresenterService;
            VersionWorkflowsPresenterService = versionWorkflowsPresenterService;
            VersionControlSettingsProvider = versionControlSettingsProvider;

            Cancellation = mTokenSource.Token;

            SelectedVersions = new ObservableCollectionEx<VersionViewModel>();

            mCurrentContent = new ObservableCollectionEx<CurrentContentViewModel>();
            mCurrentContentCollectionView = new ListCollectionView(mCurrentContent);

            mVersions = new ObservableCollectionEx<VersionViewModel>();
            mVersionsCollectionView = new ListCollectionView(mVersions);
            // Versions are shown in descending order through the comparer, so items can be
            // appended in any order and the view still lists the newest first.
            mVersionsCollectionView.CustomSort = OrderableComparerByDescending.Instance;

            // Setup commands
            this.CurrentContentCommands = new ViewModelCommand[] 
            {
                new ViewWorkflowsCommand(this),
                new UpdateToLatestVersionCommand(this),
                new AddNewVersionCommand(this)
            };
            foreach (var command in this.CurrentContentCommands)
            {
                // Only current content commands report execution back, so the current content
                // commands can be recomputed after one of them runs. Version commands instead
                // refresh on selection and property changes.
                command.CommandExecuted += OnCurrentContextCommandExecutedEventHandler;
            }
            this.VersionCommands = new ViewModelCommand[] 
            {
                new ViewActivityCommand(this),
                new ViewCommentsCommand(this),
                new ReviewVersionCommand(this),
                new VersionFeedbackCommand(this),
                new RevertFileContentToVersionCommand(this),
                new RollbackToVersionCommand(this),
                new AddCommentCommand(this),
                new AddStatusCommand(this),
                new ViewVariantsCommand(this)
            };
            this.HeaderCommandGroups = new ViewModelCommandGroup[] 
            {
                new ViewModelCommandGroup
                (
                    new RefreshCommand(this),
                    new OpenSyncQueueCommand(this, VersionControlSyncQueuePresenterService)
                ),
                new ViewModelCommandGroup
                (
                    new RemoveFromVersionControlCommand(this)
                )
            };

            // Setup event handlers
            this.VersionControlSystem.ActionStarted += OnVersionControlSystemActionStartedEventHandler;
            this.VersionControlSystem.ActionFinished += OnVersionControlSystemActionFinishedEventHandler;

            this.VersionVariantsPresenterService.DialogOpened += OnDialogOpenedEventHandler;
            this.VersionVariantsPresenterService.DialogClosed += OnDialogClosedEventHandler;

            this.AddNewVersionDialogPresenterService.DialogOpened += OnDialogOpenedEventHandler;
            this.AddNewVersionDialogPresenterService.DialogClosed += OnDialogClosedEventHandler;

            this.SelectedVersions.CollectionChanged += OnSelectedVersionsCollectionChangedEventHandler;

            // The same settings object is written back to the provider in OnDispose, so changes
            // made while the window is open are kept.
            this.WindowSettings = VersionControlSettingsProvider.VersionHistoryWindowSettings;

            // This handler is static-bus registered. It must be unregistered in OnDispose, or the
            // bus would keep this instance alive and close a window that has already been
            // disposed.
            MessageBus.RegisterEventHandler<RevisionReviewModeEntered>(OnRevisionReviewModeEnteredDomainEventHandler);
            PopupNotificationsQueue = popupNotificationsQueue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the view from state.
        /// </summary>
        /// <param name="item">The item to show versions for.</param>
        public async void Initialize(IBaseItem item)
        {
            // When version control is off, the window closes before Item is set. Item stays null,
            // which OnDispose allows for.
            if (VersionControlSystem.IsEnabled == false)
            {
                // Version control no longer available. Close view.
                MessageDialog.ShowVersionControlNotAvailableMessageAsync();
                CloseWindow();
                return;
            }

            this.Item = item;
            // This subscription is removed in OnDispose when Item is set.
            this.Item.PropertyChanged += OnItemPropertyChangedEventHandler;

            try
            {
                // Loading covers both steps. The current content must exist first, because
                // ReloadItemVersions and RefreshVersions call CurrentContentViewModel.Refresh
                // without a null check.
                IsLoading = true;

                // Each show method catches and logs its own errors, so a failure in the first one
                // does not stop the versions from loading.
                await this.ShowCurrentContentForItemAsync();
                await this.ShowVersionsForItemAsync();
            }
            finally { IsLoading = false; }
        }

        /// <summary>
        /// Selects the version with specified version number.
        /// </summary>
        /// <param name="versionNumber">The version number to select.</param>
        internal async void SelectVersion(int versionNumber)
        {
            // Ensures no refresh of the versions is running meanwhile
            try
            {
                using (await mRefreshLock.AcquireLockAsync(Cancellation))
                {
                    // If the version number is not shown yet, nothing is selected and the call
                    // does nothing quietly.
                    var versionViewModel = this.mVersions.FirstOrDefault(r => r.Version.VersionNumber == versionNumber);
                    if (versionViewModel != null)
                    {
                        // Both branches deselect the selected versions (each leaves SelectedVersions
                        // as it flips) and then select the wanted version, so the result is always
                        // exactly one selected version. This holds even if that version was the one
                        // already selected.
                        if (this.SelectedVersions.Count == 1 && versionViewModel != this.SelectedVersions.First())
                        {
                            // A single, different version is selected, deselect it, and select version wanted
                            foreach (var selectedVersion in this.SelectedVersions.ToArray()) selectedVersion.IsSelected = false;
                            versionViewModel.IsSelected = true;
                        }
                        else
                        {
                            // Select version
                            foreach (var selectedVersion in this.SelectedVersions.ToArray()) selectedVersion.IsSelected = false;
                            versionViewModel.IsSelected = true;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Ignored
            }
            catch (Exception ex)
            {
                // Logging runs on a worker task so this UI-thread continuation is not held up.
                // The exception is reported and not thrown again out of the async void.
                Task.Run(() => Log.Error(ex, "Error while selecting version"));
            }
        }

        /// <summary>
        /// Resencronize the <see cref="mVersions"/> collection with the ones present in <see cref="Item"/>
        /// </summary>
        internal async void ReloadItemVersions()
        {
            try
            {
                this.IsLoading = true;

                // Ensures no refresh of the versions is running meanwhile, so none adds the versions
                // it was fetching to the reloaded list
                using (await mRefreshLock.AcquireLockAsync(Cancellation))
                {
                    //Clear the previously loaded versions, and their selection, which the rows no longer in
                    //the grid can't clear
                    SelectedVersions.Clear();
                    mVersions.Clear();

                    // Recalculate current item version too (to show undo button in two-step reverts)
                    this.CurrentContentViewModel.Refresh();

                    //Add the more recent version from the server
                    await this.ShowVersionsForItemAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // Ignored
            }
            finally { IsLoading = false; }
        }

        /// <summary>
        /// Asynchronously refreshes the commands that are available for the selected header command groups.
        /// </summary>
        internal void RefreshHeaderCommands()
        {
            foreach (var commandGroup in this.HeaderCommandGroups)
            {
                // Each group recomputes the properties of its own commands, such as availability,
                // from this view model's current state.
                commandGroup.RefreshProperties();
            }
        }

        /// <summary>
        /// Asynchronously refreshes the commands that are available for selected versions.
        /// </summary>
        internal void RefreshVersionCommands()
        {
            foreach (var command in this.VersionCommands)
            {
                // Every version command re-evaluates itself against the current SelectedVersions.
                // This is called on every selection change and every version property change.
                command.RefreshProperties();
            }
        }

        /// <summary>
        /// Asynchronously refreshes the commands that are available for the current content.
        /// </summary>
        internal void RefreshCurrentContentCommands()
        {
            foreach (var command in this.CurrentContentCommands)
            {
                command.RefreshProperties();
            }
        }

        /// <summary>
        /// Asynchronously refreshes the list of versions.
        /// </summary>
        private async void RefreshVersions()
        {
            // Ensures no previous task is running, (either one refreshing the versions or one performing some revert operation)
            try
            {
                using (await mRefreshLock.AcquireLockAsync(Cancellation))
                {
                    // Step1: Obtain the list of versions currently shown
                    HashSet<int> versionNumbersShow = new HashSet<int>(this.mVersions.Select(r => r.Version.VersionNumber));

                    // Step2: Query which versions are available from the server
                    var versions = this.Item.GetVersions();

                    // Step3: If no version are available, clear list
                    if (versions.IsEmpty())
                    {
                        // Dispose of versions being hidden to free up memory
                        foreach (var versionControl in this.mVersions)
                        {
                            versionControl.PropertyChanged -= OnVersionViewModelPropertyChangedEventHandler;
                            versionControl.Dispose();
                        }
                        this.mVersions.Clear();
                    }
                    else
                    {
                        foreach (var versionDetail in versions)
                        {
                            // This skips versions already shown, so a refresh only builds view
                            // models for numbers not yet in the list. Existing view models keep
                            // their selection and subscriptions.
                            if (versionNumbersShow.Contains(versionDetail.VersionNumber)) 
                                continue;  //Old version, next one!

                            //New version
                            var version = await this.VersionControlSystem.GetVersionAsync(Item, versionDetail, Cancellation);
                            // When the version control system returns no version for a detail,
                            // that entry is skipped and not remembered. A later refresh will try
                            // it again.
                            if (version is null) continue;

                            // New versions are appended to the end of the backing collection, and
                            // the view's custom sort places them by number. The backing list
                            // itself is never kept in order.
                            this.mVersions.Add(CreateViewModel(versionDetail, version));
                            //Note: Keep track of the added versions so repeated calls during this iteration don't add them again
                            versionNumbersShow.Add(version.VersionNumber);
                        }
                    }

                    //Step4: Refresh the current content
                    this.CurrentContentViewModel.Refresh();
                }
            }
            catch (OperationCanceledException)
            {
                // Ignored
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed because this async void method has no caller
                // that could observe them.
                Task.Run(() => Log.Error(ex, "Error while refreshing version"));
            }
        }

        /// <summary>
        /// Creates a new <see cref="VersionViewModel"/> instance.
        /// </summary>
        /// <param name="versionDetails">Details of the version under representation.</param>
        /// <param name="version">version to track</param>
        /// <returns>A <see cref="VersionViewModel"/> that represents specified version.</returns>
        private VersionViewModel CreateViewModel(IVersionDetails versionDetails, IItemVersion version)
        {
            VersionViewModel model = new VersionViewModel
            (
                //Services
                this.ItemTypeSystem,
                this.DispatcherService,
                this.PreviewsGenerator,
                this.FolderBrowserDialog,
                this.VersionControlSystem,
                this.LightboxPresenterService,
                this.VideoPlayerPresenterService,
                this.ModelsVisualizerPresenterService,
                //Data
                this.Item,
                versionDetails,
                version,
                this.Cancellation
            );
            model.PropertyChanged += OnVersionViewModelPropertyChangedEventHandler;
            return model;
        }

        /// <summary>
        /// Shows the current content for the item.
        /// </summary>
        private async Task ShowCurrentContentForItemAsync()
        {
            try
            {
                // Get file view models
                CurrentContentViewModel = new CurrentContentViewModel(this);
                CurrentContentViewModel.RefreshFinished += OnCurrentContentViewModelRefreshFinishedEventHandler;
                this.mCurrentContent.Add(CurrentContentViewModel);
                // The view model is added to the view before it is initialised, so the row shows
                // while its data is still loading.
                await CurrentContentViewModel.InitializeAsync();
            }
            catch (OperationCanceledException)
            {
                // Ignored
            }
            catch (Exception ex)
            {
                // Unlike the selection and refresh paths, this logs directly on the calling
                // thread.
                Log.Error(ex, "Error while showing versions for item");
            }
        }

        /// <summary>
        /// Shows versions for the item.
        /// </summary>
        private async Task ShowVersionsForItemAsync()
        {
            try
            {
                // Get versions from version control system
                var versions = await this.VersionControlSystem.GetVersionsForItemAsync(this.Item, Cancellation);

                // Identify last active version, if any
                var lastVersionNumber = Item.GetLastVersionNumber();

                // Display new versions (if any)
                foreach (var version in versions)
                {
                    // Get details version
                    var versionDetails = this.Item.GetVersions().FirstOrDefault(v => v.ID == version.ID);

                    // Create view model
                    VersionViewModel viewModel = CreateViewModel(versionDetails, version);

                    // Add new version
                    this.mVersions.Add(viewModel);

                    // Keep track of revision currently available and mark it as active
                    if (versionDetails.VersionNumber == lastVersionNumber)
                        viewModel.IsSelected = true;
                    
                }

                // Refresh UI
                RefreshVersionCommands();
            }
            catch (OperationCanceledException)
            {
                // Ignored
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while showing versions for item");
            }
        }
        #endregion

        #region Event Handlers

        private void OnDialogOpenedEventHandler(object sender, EventArgs e)
        {
            // While a variants or add-version dialog is open, this window is hidden. It is shown
            // again when that dialog closes.
            HideWindow();
        }

        private void OnDialogClosedEventHandler(object sender, EventArgs e)
        {
            ShowWindow();
        }
        void OnCurrentContentViewModelRefreshFinishedEventHandler(object sender, EventArgs e)
        {
            RefreshCurrentContentCommands();
        }

        /// <summary>
        /// Handles events triggered when a <see cref="ViewModelCommand"/> managing current context commands
        /// has performed successfully.
        /// </summary>
        void OnCurrentContextCommandExecutedEventHandler(object sender, EventArgs e)
        {
            RefreshCurrentContentCommands();
        }

        /// <summary>
        /// Handles events triggered when the property from the current item changes.
        /// </summary>
        private void OnItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // A change to the item's Versions property means versions arrived or went away. The
            // refresh is sent to the dispatcher because PropertyChanged may be raised off the UI
            // thread, while the collections are bound to the view.
            if (e.PropertyName == "Versions")
            {
                // There is now a new incoming version
                DispatcherService.SendWorkAsync
                (
                    () =>
                    {
                        // Refresh the versions
                        RefreshVersions();

                        // Refresh the current content commands
                        RefreshCurrentContentCommands();
                    }
                );
            }
        }

        /// <summary>
        /// Handles events triggered when an action has started on version control system.
        /// </summary>
        private void OnVersionControlSystemActionStartedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e)
        {
            // Keep track of version control action execution status
            var action = e.Value;
            // The version control system reports actions for every item. Only actions on this
            // window's item change the loading state.
            if (action.Item != this.Item)
                return;

            // Update feedback line
            DispatcherService.QueueWorkAsync
            (
                () =>
                {
                    // Only remove, rollback and revert (update the content to a version) turn the
                    // loading indicator on. Any other action on this item sets it to false, which can clear a
                    // loading state that another action started.
                    IsLoading =
                        action.Type == VersionControlActionType.RemoveFromVersionControl ||
                        action.Type == VersionControlActionType.RollbackToVersion ||
                        action.Type == VersionControlActionType.UpdateFileContentToVersion;
                }
            );
        }

        /// <summary>
        /// Handles events triggered when an action has ended on version control system.
        /// </summary>
        private void OnVersionControlSystemActionFinishedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e)
        {
            // Keep track of version control action execution status
            var action = e.Value;
            if (action.Item != this.Item)
                return;

            // Update feedback line
            DispatcherService.QueueWorkAsync
            (
                () =>
                {
                    // Any finished action on this item clears the loading state, even if another
                    // action on it is still running.
                    IsLoading = false;
                }
            );
        }

        /// <summary>
        /// Handles events triggered when a domain <see cref="RevisionReviewModeEntered"/> event is fired.
        /// </summary>
        private void OnRevisionReviewModeEnteredDomainEventHandler(RevisionReviewModeEntered evnt)
        {
            // Close this window as features in this window are incompatible with webviewers
            DispatcherService.BeginInvoke
            (
                () =>
                {
                    RaiseCloseRequest();
                }
            );
        }

        /// <summary>
        /// Handles events triggered when a version being shown in the view has changed.
        /// </summary>
        private void OnVersionViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // IsSelected on a version view model is what keeps SelectedVersions in step. Setting
            // it to true adds the version and setting it to false removes it. Any other property
            // change only refreshes the version commands.
            if (e.PropertyName == nameof(VersionViewModel.IsSelected))
            {
                // Update selected version when it has changed to new version
                VersionViewModel versionControlViewModel = (VersionViewModel)sender;
                if (versionControlViewModel.IsSelected) {
                    // This adds without checking whether the version is already present, so it
                    // relies on IsSelected raising a change only when the value really flips.
                    SelectedVersions.Add(versionControlViewModel);
                }
                else {
                    SelectedVersions.Remove(versionControlViewModel);
                }
            }
            else
            {
                // Update commands for version when version has changed
                RefreshVersionCommands();
            }
        }

        /// <summary>
        /// Handles events triggered when the collection of versions that are selected has changed.
        /// </summary>
        private void OnSelectedVersionsCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Update commands for version when version has changed
            RefreshVersionCommands();
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Disposes of all resources held by the current instance.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            // Events from long-lived services and the message bus are unsubscribed first, so no
            // handler runs against disposed commands or collections later in this method.
            MessageBus.UnregisterEventHandler<RevisionReviewModeEntered>(OnRevisionReviewModeEnteredDomainEventHandler);


            this.VersionControlSystem.ActionStarted -= OnVersionControlSystemActionStartedEventHandler;
            this.VersionControlSystem.ActionFinished -= OnVersionControlSystemActionFinishedEventHandler;

            this.VersionVariantsPresenterService.DialogOpened -= OnDialogOpenedEventHandler;
            this.VersionVariantsPresenterService.DialogClosed -= OnDialogClosedEventHandler;

            this.AddNewVersionDialogPresenterService.DialogOpened -= OnDialogOpenedEventHandler;
            this.AddNewVersionDialogPresenterService.DialogClosed -= OnDialogClosedEventHandler;

            this.SelectedVersions.CollectionChanged -= OnSelectedVersionsCollectionChangedEventHandler;
            if (this.CurrentContentViewModel != null)
            {
                this.CurrentContentViewModel.RefreshFinished -= OnCurrentContentViewModelRefreshFinishedEventHandler;
            }

            // Item is null when Initialize returned before setting it.
            if (this.Item != null)
            {
                this.Item.PropertyChanged -= OnItemPropertyChangedEventHandler;
            }

            // Cancel all attachable tasks
            mTokenSource.Cancel();
            // Cancelling first makes pending lock waits and version fetches stop with
            // OperationCanceledException, which each caller ignores. Disposing follows, so later
            // Cancellation use on those paths must not create new registrations.
            mTokenSource.Dispose();

            // Garbage cleanup
            // Dispose of the command view models
            foreach (var command in this.CurrentContentCommands)
            {
                command.CommandExecuted -= OnCurrentContextCommandExecutedEventHandler;
                command.Dispose();
            }
            foreach (var commandsGroup in this.HeaderCommandGroups)
            {
                commandsGroup.Dispose();
            }
            foreach (var command in this.VersionCommands)
            {
                command.Dispose();
            }
            foreach (var fileControl in this.mCurrentContent)
            {
                fileControl.Dispose();
            }
            // Garbage cleanup
            // Dispose of the version view models
            foreach (var versionControl in this.mVersions)
            {
                // Version view models are unsubscribed before disposal, so any IsSelected change
                // raised while disposing does not touch SelectedVersions.
                versionControl.PropertyChanged -= OnVersionViewModelPropertyChangedEventHandler;
                versionControl.Dispose();
            }
            this.mVersions.Clear();
            
            // The window settings go back to the provider last, after all teardown, so the
            // provider keeps the state the window had when it closed.
            this.VersionControlSettingsProvider.VersionHistoryWindowSettings = WindowSettings;
        }

        #endregion
    }
}
