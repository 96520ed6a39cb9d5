/*
 * Drives a previews panel made of two tab strips: a single strip for previews of one item and a
 * multi strip for views over the whole selection. The constructor builds a fixed set of tab view
 * models, wraps each strip in a ListCollectionView whose current item is the active tab, and
 * listens for UIState visibility and application lifecycle messages. While the panel is visible,
 * each selection change ends the running session under mEventCascadeGuard and then starts a new
 * one. The new session enables or disables tabs by collapse state, starts sessions on enabled tabs
 * and activates the most relevant available tab in each strip. Tabs steer the panel back through
 * show, hide, activate and deactivate requests, and three FriendlyStateViewModel instances show
 * the placeholder messages.
 */
using Connecter.Components.Lightbox;
using Connecter.Components.ModelsVisualizer;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI;
using Connecter.ViewModels.PreviewsPanel;
using Connecter.ViewModels.PreviewsPanel.CuapAssetsTab;
using Connecter.ViewModels.PreviewsPanel.FullSizeTab;
using Connecter.ViewModels.PreviewsPanel.InteractivePreviewParametersTab;
using Connecter.ViewModels.PreviewsPanel.InteractiveTab;
using Connecter.ViewModels.PreviewsPanel.StacksViewTab;
using Connecter.ViewModels.PreviewsPanel.ZipAssetsTab;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Collections;
using sybelio.IO;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Collections.Immutable;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Creation is NonShared, so each import gets its own instance with its own tabs and sessions.
    /// IsVertical then picks which of the two UIState visibility flags that instance follows.
    /// </summary>
    [ExportViewModel("PreviewsPanelMainViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class PreviewsPanelMainViewModel : BaseViewModel, IPreviewsPanelMainViewModel
    {
        // Services and Managers
        #region Services and Managers
        private readonly IMessageMediator mMessageMediator;
        /// <summary>
        /// Supplies the ItemsSelection, from which snapshots are taken and whose
        /// ItemsSelectionChanged event is followed only while the panel is visible.
        /// </summary>
        private readonly ICurrentStateService mStateService;
        #endregion // Services and Managers

        // Fields
        #region Fields
        private ImmutableArray<PreviewsPanelTabViewModel> mTabs;
        /// <summary>
        /// Holds the tab that was current just before the last change in the single strip, as
        /// recorded by the CurrentChanging handler. OnDeactivateMeRequestRaisedEventHandler moves
        /// back to it.
        /// </summary>
        private PreviewsPanelTabViewModel mLastActiveSinglePreviewsPanelTab;
        /// <summary>
        /// Multi-strip counterpart of mLastActiveSinglePreviewsPanelTab. OnPanelDeactivated clears
        /// both fields.
        /// </summary>
        private PreviewsPanelTabViewModel mLastActiveMultiPreviewsPanelTab;
        private bool mIsVertical;
        private bool mIsVisible;
        /// <summary>
        /// When a strip is collapsed, StartNewSession and EnableOrDisableMultiPreivewsPanel may
        /// disable its tabs so that they run no session.
        /// </summary>
        private bool mIsSinglePreviewsPanelCollapsed;
        private bool mIsMultiPreviewsPanelCollapsed;
        private bool mHasAvailableTabsForSinglePreviewsPanel;
        private bool mHasAvailableTabsForMultiPreviewsPanel;
        /// <summary>
        /// Which of the two lists holds a tab decides which strip the request handlers re-evaluate
        /// for it. The list order is also the tie-break order when tabs share the same Relevance.
        /// </summary>
        protected readonly ObservableCollectionEx<PreviewsPanelTabViewModel> mSinglePreviewsPanelTabs;
        /// <summary>
        /// The current item of this view is the single strip's active tab; moving it fires the
        /// CurrentChanging and CurrentChanged handlers.
        /// </summary>
        private ListCollectionView mSinglePreviewsPanelTabsCollectionView;
        protected readonly ObservableCollectionEx<PreviewsPanelTabViewModel> mMultiplePreviewsPanelTabs;
        private ListCollectionView mMultiplePreviewsPanelTabsCollectionView;
        #endregion // Fields

        // Properties
        #region Properties
        /*
         * Public
         */
        #region Public
        public bool IsVertical
        {
            get
            {
                return this.mIsVertical;
            }
            // Only stores and notifies. IsVisible is not re-evaluated here, so a new orientation
            // takes effect on the next UIState visibility change.
            set
            {
                if (this.mIsVertical == value)
                    return;
                this.mIsVertical = value;
                this.OnPropertyChanged("IsVertical");
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.mIsVisible;
            }
            // The equality check matters because OnPanelActivated adds an ItemsSelectionChanged
            // handler; repeated true assignments would otherwise subscribe it more than once.
            set
            {
                if (this.mIsVisible == value)
                    return;

                this.mIsVisible = value;
                this.OnPropertyChanged("IsVisible");

                // A false-to-true change subscribes and processes the current selection, and a
                // true-to-false change unsubscribes and disables every tab.
                if (this.mIsVisible)
                    this.OnPanelActivated();
                else
                    this.OnPanelDeactivated();
            }
        }

        public bool IsSinglePreviewsPanelCollapsed
        {
            get
            {
                return this.mIsSinglePreviewsPanelCollapsed;
            }
            // Besides notifying, the change goes to OnIsSinglePreviewsPanelCollapsedChanged, which
            // acts only on expanding while the panel is active.
            set
            {
                if (this.mIsSinglePreviewsPanelCollapsed == value)
                    return;

                this.mIsSinglePreviewsPanelCollapsed = value;
                this.OnPropertyChanged("IsSinglePreviewsPanelCollapsed");

                this.OnIsSinglePreviewsPanelCollapsedChanged(value);
            }
        }

        public bool IsMultiPreviewsPanelCollapsed
        {
            get
            {
                return this.mIsMultiPreviewsPanelCollapsed;
            }
            // Same pattern as the single strip: expanding an active panel starts sessions on multi
            // tabs that have none.
            set
            {
                if (this.mIsMultiPreviewsPanelCollapsed == value)
                    return;

                this.mIsMultiPreviewsPanelCollapsed = value;
                this.OnPropertyChanged("IsMultiPreviewsPanelCollapsed");

                this.OnIsMultiPreviewsPanelCollapsedChanged(value);
            }
        }

        public bool HasAvailableTabsForSinglePreviewsPanel
        {
            get
            {
                return this.mHasAvailableTabsForSinglePreviewsPanel;
            }
            // The per-strip placeholder is toggled only when the flag actually changes;
            // ShowPreviewNotAvailableForThisSelectionIfNecessary then settles all three
            // placeholders together.
            set
            {
                if (this.mHasAvailableTabsForSinglePreviewsPanel == value)
                    return;

                this.mHasAvailableTabsForSinglePreviewsPanel = value;
                this.OnPropertyChanged("HasAvailableTabsForSinglePreviewsPanel");

                if (this.mHasAvailableTabsForSinglePreviewsPanel)
                    this.SinglePreviewsPanelFriendlyStateViewModel.Hide();
                else
                    this.ShowSinglePreviewsPanelFriendlyState();
            }
        }

        public bool HasAvailableTabsForMultiPreviewsPanel
        {
            get
            {
                return this.mHasAvailableTabsForMultiPreviewsPanel;
            }
            // True hides the multi-strip placeholder and false shows its "Nothing to see here"
            // message, but only on an actual change of the flag.
            set
            {
                if (this.mHasAvailableTabsForMultiPreviewsPanel == value)
                    return;

                this.mHasAvailableTabsForMultiPreviewsPanel = value;
                this.OnPropertyChanged("HasAvailableTabsForMultiPreviewsPanel");

                if (this.mHasAvailableTabsForMultiPreviewsPanel)
                    this.MultiPreviewsPanelFriendlyStateViewModel.Hide();
                else
                    this.ShowMultiPreviewsPanelFriendlyStateViewModel();
            }
        }

        /// <summary>
        /// Exposes the view rather than the list, so bindings see the current item, that is, the
        /// active tab.
        /// </summary>
        public ICollectionView SinglePreviewsPanelTabs
        {
            get
            {
                return this.mSinglePreviewsPanelTabsCollectionView;
            }
        }

        public ICollectionView MultiplePreviewsPanelTabs
        {
            get
            {
                return this.mMultiplePreviewsPanelTabsCollectionView;
            }
        }

        /// <summary>
        /// The same instance is passed to the asset gallery and external files tabs.
        /// RefreshSettingsVisibility sets its IsVisible.
        /// </summary>
        public PreviewsPanelSettingsViewModel Settings { get; private set; }
        #endregion // Public
        #region Friendly State panels
        /// <summary>
        /// Panel-wide message shown for an empty selection or when neither strip has anything to
        /// show. The two properties below are the per-strip placeholders.
        /// </summary>
        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        public FriendlyStateViewModel SinglePreviewsPanelFriendlyStateViewModel { get; private set; }

        public FriendlyStateViewModel MultiPreviewsPanelFriendlyStateViewModel { get; private set; }
        #endregion // Friendly State panels
        #endregion // Properties

        // Events
        #region Events
        /*
         * Internal
         */
        #region Internal
        internal event SingleValueArgsEventHandler<PreviewsPanelTabViewModel> SinglePreviewsPanelActiveTabChanged;
        /// <summary>
        /// Both events are raised from the CurrentChanged handlers with the new current tab, which
        /// is null when the strip's current item was cleared.
        /// </summary>
        internal event SingleValueArgsEventHandler<PreviewsPanelTabViewModel> MultiPreviewsPanelActiveTabChanged;
        #endregion // Internal
        #endregion // Events

        // Constructor
        #region Constructor
        [ImportingConstructor]
        public PreviewsPanelMainViewModel(
            IItemTypeSystem itemTypeSystem,
            IRevitService revitService,
            IFileSystem fileSystem,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            IMatFilesManager matFilesManager,
            ICurrentStateService stateService,
            ITextInputDialog textInputDialog,
            ISettingsManager settingsManager,
            IMultiButtonDialog multiButtonDialog,
            IMaxAssetsManager maxAssetsManager,
            IDispatcherService dispatcherService,
            IItemPreviewsManager itemPreviewsManager,
            Connecter.Components.ModelsVisualizer.IMaterialVisualizerFactory materialVizualizerFactory,
            IFileBrowserDialog fileBrowserDialog,
            IModelVisualizerFactory modelVisualizerFactory,
            IDragDropDataObjectManager dragDropObjectManager,
            IPopupNotificationsQueue popupNotificationsQueue,
            ILightboxPresenterService lightboxPresenterService,
            IPreviewsProvider previewsProvider,
            ISubstanceMaterialsApplicationService substanceMaterialsService,
            IRevitFamiliesManager revitFamiliesManager,
            IApplicationResourcesProvider applicationResourcesProvider,
            IMatFilesDragDropObjectManager matFilesDragDropObjectManager,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            IModelsVisualizerPresenterService modelsVisualizerPresenterService,
            IActivityHistoryPresenterService activityHistoryPresenterService,
            IFileMetadataProvider fileMetadataProvider,
            IItemPreviewsCache itemPreviewsCache,
            IFileContentService fileContentService,
            IItemsContextMenuCommandsManager itemsContextMenuCommandsManager,
            IUAssetsPackagesService uAssetsPackagesService,
            IWorkflowsContainer workflowsContainer,
            IVersionControlSystem versionControlSystem,
            IArchivesApplicationService archivesApplicationService,
            Connecter.Components.TileViewer.ITileViewerPresenterService tileViewerPresenterService,
            Connecter.Components.MultiImageViewer.IMultiImageViewerPresenterService multiImageViewerPresenterService)
        {
            // Only the mediator and the state service are kept; every other dependency goes
            // straight into the tab view models built below.
            this.mMessageMediator = messageMediator;
            this.mStateService = stateService;

            this.Settings = new PreviewsPanelSettingsViewModel();
            this.FriendlyStateViewModel = new FriendlyStateViewModel();
            this.SinglePreviewsPanelFriendlyStateViewModel = new FriendlyStateViewModel();
            this.MultiPreviewsPanelFriendlyStateViewModel = new FriendlyStateViewModel();

            // Create tabs
            this.mSinglePreviewsPanelTabs = new ObservableCollectionEx<PreviewsPanelTabViewModel>();
            // Held in a local because the same instance is added to the single strip and also
            // handed to InteractivePreviewParametersTabViewModel further down.
            var interactivePreviewTabViewModel = new InteractivePreviewTabViewModel(
                dispatcherService,
                stateService,
                modelVisualizerFactory,
                activityHistoryPresenterService,
                modelsVisualizerPresenterService);
            // Insertion order sets the display order and breaks Relevance ties. OrderByDescending
            // is stable, so with relevances 3, 5, 5 the first tab with 5 wins.
            this.mSinglePreviewsPanelTabs.Add(
                new FullSizePreviewTabViewModel(
                    dispatcherService,
                    stateService,
                    previewsProvider,
                    itemPreviewsManager,
                    this));
            this.mSinglePreviewsPanelTabs.Add(interactivePreviewTabViewModel);
            // The multi strip receives, in order, the stacks, asset gallery, materials, families,
            // external files, metadata, interactive parameters, zip assets and packages tabs.
            this.mMultiplePreviewsPanelTabs = new ObservableCollectionEx<PreviewsPanelTabViewModel>();
            this.mMultiplePreviewsPanelTabs.Add(new StacksViewTabViewModel(
                itemsManager, dispatcherService, itemTypeSystem, stateService, itemPreviewsCache, itemPreviewsManager, dragDropObjectManager, itemsContextMenuCommandsManager, workflowsContainer, versionControlSystem));
            this.mMultiplePreviewsPanelTabs.Add(new AssetGalleryTabViewModel(itemTypeSystem, messageMediator, lightboxPresenterService, dispatcherService, stateService, itemPreviewsManager, this.Settings));
            this.mMultiplePreviewsPanelTabs.Add(new MaterialsTabViewModel(messageDialog, textInputDialog, dispatcherService, stateService, matFilesManager, dragDropObjectManager, popupNotificationsQueue, matFilesDragDropObjectManager));
            // This tab goes into the single strip even though it is added between multi-strip
            // tabs, so the single strip ends up with three tabs: full-size, interactive, then this
            // one.
            this.mSinglePreviewsPanelTabs.Add(new RevitFamilyParametersTabViewModel(stateService));
            this.mMultiplePreviewsPanelTabs.Add(new RevitFamiliesTabViewModel(revitService, stateService, dispatcherService, multiButtonDialog, revitFamiliesManager, popupNotificationsQueue, loadingDialogPresenterService));
            this.mMultiplePreviewsPanelTabs.Add(new ExternalFilesTabViewModel(messageMediator, stateService, maxAssetsManager, previewsProvider, dispatcherService, lightboxPresenterService, this.Settings));
            this.mMultiplePreviewsPanelTabs.Add(new PreviewsPanelAssetsMetadataTabViewModel(dispatcherService, stateService, fileMetadataProvider));
            // Receives this panel and the interactive preview tab instance created above, linking
            // a multi-strip tab to a single-strip tab.
            this.mMultiplePreviewsPanelTabs.Add(new InteractivePreviewParametersTabViewModel(stateService, substanceMaterialsService, this, interactivePreviewTabViewModel));
            this.mMultiplePreviewsPanelTabs.Add(new ZipAssetsTabViewModel(
                fileContentService,
                dispatcherService,
                itemTypeSystem,
                previewsProvider,
                stateService,
                lightboxPresenterService,
                dragDropObjectManager,
                archivesApplicationService,
                tileViewerPresenterService,
                multiImageViewerPresenterService));
            this.mMultiplePreviewsPanelTabs.Add(new UAssetsPackageTabViewModel(
                dispatcherService,
                itemTypeSystem,
                stateService,
                uAssetsPackagesService));

            // An immutable snapshot of both strips with the single tabs first. It does not follow
            // later list changes, which is why RemoveTab updates it alongside both lists.
            this.mTabs = this.mSinglePreviewsPanelTabs.Concat(this.mMultiplePreviewsPanelTabs).ToImmutableArray();

            // Every tab's four request events are wired here; RemoveTab detaches the same four
            // handlers before disposing a tab.
            foreach (var tab in this.mTabs)
            {
                tab.ShowMeRequest.Raised += OnShowMeRequestRaisedEventHandler;
                tab.HideMeRequest.Raised += OnHideMeRequestRaisedEventHandler;
                tab.ActivateMeRequest.Raised += OnActivateMeRequestRaisedEventHandler;
                tab.DeactivateMeRequest.Raised += OnDeactivateMeRequestRaisedEventHandler;
            }

            // The views wrap the filled lists; the handlers that mark active tabs and raise the
            // changed events are attached to them below.
            this.mSinglePreviewsPanelTabsCollectionView = new ListCollectionView(this.mSinglePreviewsPanelTabs);
            this.mMultiplePreviewsPanelTabsCollectionView = new ListCollectionView(this.mMultiplePreviewsPanelTabs);

            // Panel visibility is driven from the UIState singleton rather than set directly,
            // through OnUIStatePropertyChangedEventHandler.
            UIState.Instance.PropertyChanged += this.OnUIStatePropertyChangedEventHandler;
            // The Changing handlers record the outgoing tab before the move, and the Changed
            // handlers mark the incoming one and raise the events, so both must be attached.
            this.mMultiplePreviewsPanelTabsCollectionView.CurrentChanging += OnMultiplePreviewsPanelTabsCollectionViewCurrentItemChangingEventHandler;
            this.mMultiplePreviewsPanelTabsCollectionView.CurrentChanged += OnMultiplePreviewsPanelTabsCollectionViewCurrentItemChangedEventHandler;
            this.mSinglePreviewsPanelTabsCollectionView.CurrentChanging += OnSinglePreviewsTabsCollectionViewCurrentItemChangingEventHandler;
            this.mSinglePreviewsPanelTabsCollectionView.CurrentChanged += OnSinglePreviewsTabsCollectionViewCurrentItemChangedEventHandler;

            // The initialization handler unregisters itself on its first run, so tab
            // initialization happens once per instance.
            this.mMessageMediator.RegisterHandler("ApplicationFullyInitializedMessage", this.OnAppFullyInitializedMessageHandler);
            this.mMessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", this.OnAppShuttinDownMessageHandler);
        }
        #endregion // Constructor

        // Methods
        #region Methods

        #region Private
        /*
         * Private
         */
        #region Private
        private bool IsActive()
        {
            // True only when the orientation of this instance matches a visible panel. Example:
            // IsVertical true with the vertical flag false gives false whatever the horizontal
            // flag says.
            var uistate = UIState.Instance;
            return (this.IsVertical && uistate.IsVerticalPreviewsPanelVisible) || (!this.IsVertical && uistate.IsHrizontalPreviewsPanelVisible);
        }

        /// <summary>
        /// Single strip first, so that when the multi strip finishes, both availability flags are
        /// current for the final placeholder update.
        /// </summary>
        private void ActivateMostRelevantTabs()
        {
            this.ActivateMostRevelantTabInSinglePreviewsPanel();
            this.ActivateMostRelevantTabForMultiPreviewsPanel();
        }

        /// <summary>
        /// Picks the available tab with the highest Relevance. If none is available the result is
        /// null, and MoveCurrentTo(null) leaves the strip with no active tab.
        /// </summary>
        private void ActivateMostRevelantTabInSinglePreviewsPanel()
        {
            var tab = this.mSinglePreviewsPanelTabs.Where(c => c.IsAvailable).OrderByDescending(c => c.Relevance).FirstOrDefault();
            this.mSinglePreviewsPanelTabsCollectionView.MoveCurrentTo(tab);
            // The strip still counts as having content when no tab is available but some tab
            // targets the current context. This setter can toggle a placeholder before the
            // reconciliation below runs.
            this.HasAvailableTabsForSinglePreviewsPanel = tab != null || this.mSinglePreviewsPanelTabs.Any(t => t.IsTargetingCurrentContext);

            this.ShowPreviewNotAvailableForThisSelectionIfNecessary();
        }

        /// <summary>
        /// Same selection rule as the single strip, followed by a refresh of settings visibility,
        /// which depends on the flag set here.
        /// </summary>
        private void ActivateMostRelevantTabForMultiPreviewsPanel()
        {
            var tab = this.mMultiplePreviewsPanelTabs.Where(c => c.IsAvailable).OrderByDescending(c => c.Relevance).FirstOrDefault();
            this.mMultiplePreviewsPanelTabsCollectionView.MoveCurrentTo(tab);
            this.HasAvailableTabsForMultiPreviewsPanel = tab != null || this.mMultiplePreviewsPanelTabs.Any(t => t.IsTargetingCurrentContext);

            this.RefreshSettingsVisibility();
            this.ShowPreviewNotAvailableForThisSelectionIfNecessary();
        }

        /// <summary>
        /// Handlers are detached first so the disposed tab can no longer steer the panel. It is
        /// removed from both lists because the caller does not say which strip holds it.
        /// </summary>
        private void RemoveTab(PreviewsPanelTabViewModel tab)
        {
            tab.ShowMeRequest.Raised -= OnShowMeRequestRaisedEventHandler;
            tab.HideMeRequest.Raised -= OnHideMeRequestRaisedEventHandler;
            tab.ActivateMeRequest.Raised -= OnActivateMeRequestRaisedEventHandler;
            tab.DeactivateMeRequest.Raised -= OnDeactivateMeRequestRaisedEventHandler;

            tab.Dispose();
            // ImmutableArray.Remove returns a new array. A foreach over the previous value, as in
            // OnAppFullyInitializedMessageHandler, keeps enumerating the array it started with.
            this.mTabs = this.mTabs.Remove(tab);
            this.mSinglePreviewsPanelTabs.Remove(tab);
            this.mMultiplePreviewsPanelTabs.Remove(tab);
        }

        /// <summary>
        /// Sets the panel-wide message first, then ends the previous session under the guard, then
        /// either starts a session or marks both strips empty.
        /// </summary>
        private void ProcessSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            var hasSelectedElements = selectionSnapshot.HasSelectedElements;

            if (hasSelectedElements)
            {
                // With items selected the panel-wide message is hidden here; the session that
                // follows may show it again through
                // ShowPreviewNotAvailableForThisSelectionIfNecessary.
                this.FriendlyStateViewModel.Hide();
            }
            else
            {
                this.ShowNoItemsSelectedFriendlyState();
            }

            // Prepare for session start, preventing that hide me requests from tabs affect session execution
            this.mEventCascadeGuard.ActivateFor(this.EndSession);

            // The previous session has ended in every case, so an empty selection leaves every tab
            // without a session.
            if (hasSelectedElements)
            {
                // Start session normally
                this.StartNewSession(selectionSnapshot);
            }
            else
            {
                // Ensure all tabs are disabled
                this.HasAvailableTabsForMultiPreviewsPanel = false;
                // No reconciliation runs on this path, so the "Select one or more assets to
                // preview" message stays while the per-strip placeholders are shown only if their
                // flags change.
                this.HasAvailableTabsForSinglePreviewsPanel = false;
            }
        }

        /// <summary>
        /// Every tab, enabled or not, first decides whether it targets the selection; the enable
        /// and disable decisions below depend on that.
        /// </summary>
        private void StartNewSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            // Let tabs identify if they are targeting this context
            foreach (var tab in this.mTabs)
            {
                tab.CheckIsTargetingCurrentContext(selectionSnapshot);
            }

            var hasTabsInSignlePreviewsPanel = this.mSinglePreviewsPanelTabs.Any(t => t.IsTargetingCurrentContext);
            // A collapsed single strip has all its tabs disabled and counts as empty, which lets a
            // collapsed multi strip stay enabled. With both collapsed, the single tabs are off and
            // the multi tabs are on.
            if (this.IsSinglePreviewsPanelCollapsed)
            {
                foreach (var tab in this.mSinglePreviewsPanelTabs.Where(t => t.IsEnabled))
                {
                    tab.Disable();
                }
                hasTabsInSignlePreviewsPanel = false;
            }
            else
            {
                foreach (var tab in this.mSinglePreviewsPanelTabs.Where(t => t.IsEnabled == false))
                {
                    tab.Enable();
                }
            }
            // Must run after the single strip is settled, because whether the single strip has
            // content decides the multi strip's state.
            this.EnableOrDisableMultiPreivewsPanel(hasTabsInSignlePreviewsPanel);

            // Begin session
            foreach (var tab in this.mTabs.Where(t => t.IsEnabled))
            {
                tab.StartSession(selectionSnapshot);
            }

            // Act on available tabs
            this.ActivateMostRelevantTabs();
        }

        /// <summary>
        /// An expanded multi strip always has its tabs enabled. When it is collapsed, its tabs are
        /// disabled only if the single strip has content. Example: single strip showing the
        /// full-size tab with the multi strip collapsed leaves every multi tab disabled.
        /// </summary>
        private void EnableOrDisableMultiPreivewsPanel(bool hasTabsInSignlePreviewsPanel)
        {
            if (this.IsMultiPreviewsPanelCollapsed)
            {
                if (hasTabsInSignlePreviewsPanel)
                {
                    foreach (var tab in this.mMultiplePreviewsPanelTabs.Where(t => t.IsEnabled))
                    {
                        tab.Disable();
                    }
                }
                else
                {
                    foreach (var tab in this.mMultiplePreviewsPanelTabs.Where(t => t.IsEnabled == false))
                    {
                        tab.Enable();
                    }
                }
            }
            else
            {
                foreach (var tab in this.mMultiplePreviewsPanelTabs.Where(t => t.IsEnabled == false))
                {
                    tab.Enable();
                }
            }
        }

        /// <summary>
        /// Clearing the current items first lets the Changing and Changed handlers mark the old
        /// tabs inactive and raise both events with null before the sessions end.
        /// </summary>
        private void EndSession()
        {
            this.mSinglePreviewsPanelTabsCollectionView.MoveCurrentTo(null);
            this.mMultiplePreviewsPanelTabsCollectionView.MoveCurrentTo(null);

            // Ends the session on every tab, disabled ones included.
            foreach (var tab in this.mTabs)
            {
                tab.EndSession();
            }
        }

        private void ShowNoItemsSelectedFriendlyState()
        {
            this.FriendlyStateViewModel.Show("PreviewsPanelGalleryIcon", "Select one or more assets to preview");
        }

        private void ShowSinglePreviewsPanelFriendlyState()
        {
            this.SinglePreviewsPanelFriendlyStateViewModel.Show("PreviewsPanelGalleryIcon", "Nothing to see here");
        }

        private void ShowMultiPreviewsPanelFriendlyStateViewModel()
        {
            this.MultiPreviewsPanelFriendlyStateViewModel.Show("PreviewsPanelGalleryIcon", "Nothing to see here");
        }

        /// <summary>
        /// Both strips empty: hide the strip placeholders and show the panel-wide one. Exactly one
        /// strip empty: show only that strip's placeholder. Both have content: hide all three. The
        /// first test must come first, because the else-if branches assume at least one strip has
        /// content.
        /// </summary>
        private void ShowPreviewNotAvailableForThisSelectionIfNecessary()
        {
            if (this.HasAvailableTabsForSinglePreviewsPanel == false && this.HasAvailableTabsForMultiPreviewsPanel == false)
            {
                this.SinglePreviewsPanelFriendlyStateViewModel.Hide();
                this.MultiPreviewsPanelFriendlyStateViewModel.Hide();
                this.FriendlyStateViewModel.Show("PreviewsPanelGalleryIcon", "Nothing to see here");
            }
            else
            {
                if (this.HasAvailableTabsForMultiPreviewsPanel == false)
                {
                    this.FriendlyStateViewModel.Hide();
                    this.ShowMultiPreviewsPanelFriendlyStateViewModel();
                }
                else if (this.HasAvailableTabsForSinglePreviewsPanel == false)
                {
                    this.FriendlyStateViewModel.Hide();
                    this.ShowSinglePreviewsPanelFriendlyState();
                }
                else
                {
                    this.FriendlyStateViewModel.Hide();
                    this.SinglePreviewsPanelFriendlyStateViewModel.Hide();
                    this.MultiPreviewsPanelFriendlyStateViewModel.Hide();
                }
            }
        }

        /// <summary>
        /// Settings show only when the multi strip has content and at least one tab in it both
        /// targets the current context and uses settings.
        /// </summary>
        private void RefreshSettingsVisibility()
        {
            if (this.HasAvailableTabsForMultiPreviewsPanel)
            {
                this.Settings.IsVisible = this.mMultiplePreviewsPanelTabs.Any(t => t.IsTargetingCurrentContext && t.UsesSettings);
            }
            else
            {
                this.Settings.IsVisible = false;
            }
        }
        #endregion // Private

        #region Events
        /*
         * Events
         */
        #region Events
        private void RaiseMultiPreviewsPanelActiveTabChanged(PreviewsPanelTabViewModel activeTab)
        {
            // Reading the delegate into a local before the null test means an unsubscribe between
            // the test and the call cannot leave a null delegate to invoke.
            var raiser = this.MultiPreviewsPanelActiveTabChanged;
            if (raiser != null)
                raiser(this, new SingleValueEventArgs<PreviewsPanelTabViewModel>(activeTab));
        }

        private void RaiseSinglePreviewsPanelActiveTabChanged(PreviewsPanelTabViewModel activeTab)
        {
            var raiser = this.SinglePreviewsPanelActiveTabChanged;
            if (raiser != null)
                raiser(this, new SingleValueEventArgs<PreviewsPanelTabViewModel>(activeTab));
        }
        #endregion // Events
        #endregion // Events
        #endregion // Private

        #region Event Handlers
        /*
         * Event Handlers
         */
        #region Event Handlers
        private void OnPanelActivated()
        {
            // Subscribes and then processes the current snapshot, so a selection made while the
            // panel was hidden is picked up at once.
            this.mStateService.ItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;
            this.ProcessSelection(this.mStateService.ItemsSelection.GetSnapshot());
        }

        private void OnPanelDeactivated()
        {
            // Sessions are not ended here. The tabs are only disabled, and the next
            // ProcessSelection ends any session left running.
            this.mStateService.ItemsSelection.ItemsSelectionChanged -= OnItemsSelectionChangedEventHandler;

            foreach (var tab in this.mTabs.Where(t => t.IsEnabled))
            {
                tab.Disable();
            }

            this.mSinglePreviewsPanelTabsCollectionView.MoveCurrentTo(null);
            this.mMultiplePreviewsPanelTabsCollectionView.MoveCurrentTo(null);
            this.FriendlyStateViewModel.Hide();
            // Cleared after the MoveCurrentTo(null) calls, because those calls fire the Changing
            // handlers, which would otherwise store the outgoing tabs again.
            this.mLastActiveSinglePreviewsPanelTab = null;
            this.mLastActiveMultiPreviewsPanelTab = null;
        }

        private void OnIsSinglePreviewsPanelCollapsedChanged(bool isCollapsed)
        {
            // Collapse changes are ignored while the panel is hidden, and collapsing does nothing
            // here; tabs are disabled only at the next StartNewSession.
            if (this.IsActive() == false)
                return;

            if (isCollapsed == false)
            {
                // One snapshot is shared by every tab that starts a session below, so all of them
                // see the same selection.
                var selectionSnapshot = this.mStateService.ItemsSelection.GetSnapshot();
                foreach (var previewsTab in this.mSinglePreviewsPanelTabs.Where(p => p.IsEnabled == false))
                {
                    previewsTab.Enable();
                }
                {
                    var atLeastOneNewSession = false;
                    // Re-picking the active tab only when at least one session was started avoids
                    // changing the current tab when nothing new can show.
                    foreach (var previewsTab in this.mSinglePreviewsPanelTabs.Where(p => !p.HasActiveSession))
                    {
                        atLeastOneNewSession = true;
                        previewsTab.StartSession(selectionSnapshot);
                    }
                    if (atLeastOneNewSession)
                    {
                        this.ActivateMostRevelantTabInSinglePreviewsPanel();
                    }
                }
            }
        }

        private void OnIsMultiPreviewsPanelCollapsedChanged(bool isCollapsed)
        {
            if (this.IsActive() == false)
                return;

            if (isCollapsed == false)
            {
                // Same as the single strip: enable every disabled multi tab, start sessions on
                // those without one, then re-pick only if any started.
                var selectionSnapshot = this.mStateService.ItemsSelection.GetSnapshot();
                foreach (var previewsTab in this.mMultiplePreviewsPanelTabs.Where(p => p.IsEnabled == false))
                {
                    previewsTab.Enable();
                }
                {
                    var atLeastOneNewSession = false;
                    foreach (var previewsTab in this.mMultiplePreviewsPanelTabs.Where(p => !p.HasActiveSession))
                    {
                        atLeastOneNewSession = true;
                        previewsTab.StartSession(selectionSnapshot);
                    }
                    if (atLeastOneNewSession)
                    {
                        this.ActivateMostRelevantTabForMultiPreviewsPanel();
                    }
                }
            }
        }

        /// <summary>
        ///   Called when the main application is ready
        ///   </summary>
        private void OnAppFullyInitializedMessageHandler()
        {
            // Unregisters before initializing, so the tab work below runs at most once even if the
            // message is sent again.
            this.mMessageMediator.UnregisterHandler("ApplicationFullyInitializedMessage", this.OnAppFullyInitializedMessageHandler);

            // Initialize all tabs that were not ready when the session was started

            foreach (var tab in this.mTabs)
            {
                // A Discard result removes the tab from all three collections and disposes it; any
                // other result keeps it.
                var initResult = tab.Initialize();
                if (initResult == PreviewsPanelInitResult.Discard)
                {
                    // Discard work initiated
                    this.RemoveTab(tab);
                }
            }
        }

        private void OnAppShuttinDownMessageHandler()
        {
            // Runs EndSession directly, outside the guard, so hide-me requests raised while tabs
            // end their sessions are still handled.
            this.EndSession();
        }
        #endregion // Event Handlers

        /*
         * PropertyChanged
         */
        #region PropertyChanged
        private void OnUIStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only the two visibility flags matter; IsVisible recomputes from both and the
            // orientation, and its setter ignores assignments that change nothing.
            if (e.PropertyName == nameof(UIState.IsVerticalPreviewsPanelVisible) || e.PropertyName == nameof(UIState.IsHrizontalPreviewsPanelVisible))
            {
                this.IsVisible = this.IsActive();
            }
        }

        private void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e)
        {
            // Reached only while the panel is visible, because the subscription exists only
            // between activation and deactivation.
            this.ProcessSelection(e.SelectionSnapshot);
        }
        #endregion // PropertyChanged

        /*
         * CollectionView Current Item Changed
         */
        #region CollectionView Current Item Changed
        private void OnSinglePreviewsTabsCollectionViewCurrentItemChangingEventHandler(object sender, CurrentChangingEventArgs e)
        {
            // Runs before every move, including moves to null, so the outgoing tab is remembered
            // and loses IsActiveTab before the new one gains it.
            var tabs = (ListCollectionView)sender;
            if (tabs.CurrentItem != null)
            {
                this.mLastActiveSinglePreviewsPanelTab = (PreviewsPanelTabViewModel)tabs.CurrentItem;
                this.mLastActiveSinglePreviewsPanelTab.IsActiveTab = false;
            }
            else
            {
                this.mLastActiveSinglePreviewsPanelTab = null;
            }
        }

        private void OnSinglePreviewsTabsCollectionViewCurrentItemChangedEventHandler(object sender, EventArgs e)
        {
            // The new current tab is marked active and the event is raised with it, or with null
            // when the strip was cleared.
            var tabs = (ListCollectionView)sender;
            var tab = tabs.CurrentItem as PreviewsPanelTabViewModel;
            if (tabs.CurrentItem != null)
            {
                tab.IsActiveTab = true;
            }

            this.RaiseSinglePreviewsPanelActiveTabChanged(tab);
        }

        private void OnMultiplePreviewsPanelTabsCollectionViewCurrentItemChangingEventHandler(object sender, CurrentChangingEventArgs e)
        {
            // Multi-strip counterpart of the single strip's Changing handler; it records the
            // outgoing tab in mLastActiveMultiPreviewsPanelTab.
            var tabs = (ListCollectionView)sender;
            if (tabs.CurrentItem != null)
            {
                this.mLastActiveMultiPreviewsPanelTab = (PreviewsPanelTabViewModel)tabs.CurrentItem;
                this.mLastActiveMultiPreviewsPanelTab.IsActiveTab = false;
            }
            else
            {
                this.mLastActiveMultiPreviewsPanelTab = null;
            }
        }

        private void OnMultiplePreviewsPanelTabsCollectionViewCurrentItemChangedEventHandler(object sender, EventArgs e)
        {
            // Marks the new current multi tab active and then raises
            // MultiPreviewsPanelActiveTabChanged, with null when nothing is current.
            var tabs = (ListCollectionView)sender;
            var tab = tabs.CurrentItem as PreviewsPanelTabViewModel;
            if (tab != null)
            {
                tab.IsActiveTab = true;
            }

            this.RaiseMultiPreviewsPanelActiveTabChanged(tab);
        }
        #endregion // CollectionView Current Item Changed

        /*
         * PreviewsPanelTabViewModel
         */
        #region PreviewsPanelTabViewModel
        private void OnShowMeRequestRaisedEventHandler(object sender, EventArgs e)
        {
            // A show request re-runs the relevance pick for the requesting tab's strip; any tab
            // not in the single list is handled as a multi tab.
            var tab = (PreviewsPanelTabViewModel)sender;
            if (this.mSinglePreviewsPanelTabs.Contains(tab))
            {
                this.ActivateMostRevelantTabInSinglePreviewsPanel();
            }
            else
            {
                this.ActivateMostRelevantTabForMultiPreviewsPanel();
            }
        }

        private void OnHideMeRequestRaisedEventHandler(object sender, EventArgs e)
        {
            // Requests raised while the guard is active, as while ProcessSelection ends a session,
            // are dropped so that they cannot start re-activation in the middle of the change.
            if (this.mEventCascadeGuard.IsActive)
                return;

            var tab = (PreviewsPanelTabViewModel)sender;
            if (this.mSinglePreviewsPanelTabs.Contains(tab))
            {
                // When a single tab hides itself, the single strip may become empty, so the multi
                // strip's enablement is recomputed, multi tabs without a session get one, and the
                // multi strip is re-picked.
                this.ActivateMostRevelantTabInSinglePreviewsPanel();

                // Prepare tabs in new tabs collection
                this.EnableOrDisableMultiPreivewsPanel(this.HasAvailableTabsForSinglePreviewsPanel);
                // Covers every multi tab without an active session, enabled or not, and takes a
                // fresh snapshot for each call.
                foreach (var previewsTab in this.mMultiplePreviewsPanelTabs.Where(p => p.HasActiveSession == false))
                {
                    previewsTab.StartSession(this.mStateService.ItemsSelection.GetSnapshot());
                }

                this.ActivateMostRelevantTabForMultiPreviewsPanel();
            }
            else
            {
                this.ActivateMostRelevantTabForMultiPreviewsPanel();
            }
        }

        private void OnActivateMeRequestRaisedEventHandler(object sender, EventArgs e)
        {
            // An activate request moves the current item of the tab's own strip only when the tab
            // is not already current. A tab in neither list is ignored.
            var tab = (PreviewsPanelTabViewModel)sender;
            if (this.mSinglePreviewsPanelTabs.Contains(tab))
            {
                if (Object.ReferenceEquals(this.mSinglePreviewsPanelTabsCollectionView.CurrentItem, tab) == false)
                {
                    this.mSinglePreviewsPanelTabsCollectionView.MoveCurrentTo(tab);
                }
            }
            else if (this.mMultiplePreviewsPanelTabs.Contains(tab))
            {
                if (Object.ReferenceEquals(this.mMultiplePreviewsPanelTabsCollectionView.CurrentItem, tab) == false)
                {
                    this.mMultiplePreviewsPanelTabsCollectionView.MoveCurrentTo(tab);
                }
            }
        }

        private void OnDeactivateMeRequestRaisedEventHandler(object sender, EventArgs e)
        {
            // A deactivate request returns the strip to its previously current tab, but only while
            // the requesting tab is still current and a previous tab was recorded. Example:
            // full-size current, then the interactive tab activates itself and later deactivates,
            // and the strip goes back to full-size.
            var tab = (PreviewsPanelTabViewModel)sender;
            if (this.mSinglePreviewsPanelTabs.Contains(tab))
            {
                if (this.mLastActiveSinglePreviewsPanelTab != null)
                {
                    if (Object.ReferenceEquals(this.mSinglePreviewsPanelTabsCollectionView.CurrentItem, tab))
                    {
                        this.mSinglePreviewsPanelTabsCollectionView.MoveCurrentTo(this.mLastActiveSinglePreviewsPanelTab);
                    }
                }
            }
            else if (this.mMultiplePreviewsPanelTabs.Contains(tab))
            {
                if (this.mLastActiveMultiPreviewsPanelTab != null)
                {
                    if (Object.ReferenceEquals(this.mMultiplePreviewsPanelTabsCollectionView.CurrentItem, tab))
                    {
                        this.mMultiplePreviewsPanelTabsCollectionView.MoveCurrentTo(this.mLastActiveMultiPreviewsPanelTab);
                    }
                }
            }
        }
        #endregion // PreviewsPanelTabViewModel

        #endregion // Event Handlers
        #endregion // Methods

        /// <summary>
        /// Shared by ProcessSelection, which runs EndSession through it, and by
        /// OnHideMeRequestRaisedEventHandler, which returns early while IsActive is set.
        /// </summary>
        readonly EventCascadeGuard mEventCascadeGuard = new EventCascadeGuard();
    }
}
