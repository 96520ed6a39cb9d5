using Connecter.Components.FilenameAnalizer;
using Connecter.Composition;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Items;
using Connecter.ViewModels.Gallery;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Connecter.ViewModels
{
    /// <summary>
    /// The gallery of the current items: builds an items view pipeline for each items container
    /// the state service supplies, keeps the selection, and passes item events to the services.
    /// Written from its callers (the gallery tiles, the pipeline stages, the friendly-states,
    /// tooltips and shortcut view models, and the gallery view).
    /// </summary>
    [ExportViewModel("GalleryViewModel")]
    [Export(typeof(ICanRunPdfGeneratorTool))]
    [Export(typeof(IItemsView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal partial class GalleryViewModel : BaseViewModel, IGalleryViewModel, ICanRunPdfGeneratorTool, IItemsView
    {
        private const double DefaultThumbWidth = 160;

        /// <summary>
        /// Lazy: the manager imports every items command, and IsolateView among them imports this
        /// view model as the items view, so a direct import would be a constructor cycle.
        /// </summary>
        private readonly Lazy<IItemsContextMenuCommandsManager> mItemsContextMenuCommandsManager;
        /// <summary>
        /// Lazy too: Paste files imports this view model as the items view.
        /// </summary>
        private readonly IEnumerable<Lazy<IItemsViewContextMenuCommand>> mItemsViewContextMenuCommands;
        private readonly ViewModelRequest mSelectAllItemsRequest;
        private readonly ViewModelRequest<IGalleryItemViewModel> mFocusItemRequest;
        private readonly ViewModelRequest<CanShowTooltipRequest> mCanShowTooltip;
        private readonly ViewModelRequest<EnsureItemIsVisibleRequest> mEnsureItemIsVisibleRequest;
        private double mThumbWidth = DefaultThumbWidth;
        private bool mIsLoading;
        private string mTypedText = string.Empty;
        private DateTime mLastTextInputTime;

        [ImportingConstructor]
        public GalleryViewModel(IDispatcherService dispatcher,
                                ISettingsManager settingsManager,
                                ICurrentStateService currentStateService,
                                IMessageMediator messageMediator,
                                IMessageDialog messageDialog,
                                IKeyboardService keyboardService,
                                IItemsFiltersManager itemsFiltersManager,
                                IRepositoriesApplicationService repositoriesApplicationService,
                                IImagePreviewsApplicationService imagePreviewsApplicationService,
                                IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService,
                                IItemTypeSystem typeSystem,
                                IItemsManager itemsManager,
                                IItemPreviewsCache itemPreviewsCache,
                                IItemPreviewsManager itemPreviewsManager,
                                IVersionControlSystem versionControlSystem,
                                IWorkflowsContainer workflowsContainer,
                                IMatFilesManager matFilesManager,
                                IPopupNotificationsQueue popupNotificationsQueue,
                                IDragDropDataObjectManager dragDropDataObjectManager,
                                IMatFilesDragDropObjectManager matFilesDragObjectManager,
                                IFilenameAnalizer filenameAnalizer,
                                Lazy<IItemsContextMenuCommandsManager> itemsContextMenuCommandsManager,
                                [ImportMany] IEnumerable<Lazy<IItemsViewContextMenuCommand>> itemsViewContextMenuCommands,
                                ItemsSelection itemsSelection,
                                ItemsComparer itemsComparer)
        {
            Dispatcher = dispatcher;
            SettingsManager = settingsManager;
            CurrentStateService = currentStateService;
            MessageMediator = messageMediator;
            MessageDialog = messageDialog;
            KeyboardService = keyboardService;
            ItemsFiltersManager = itemsFiltersManager;
            RepositoriesApplicationService = repositoriesApplicationService;
            ImagePreviewsApplicationService = imagePreviewsApplicationService;
            AddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
            TypeSystem = typeSystem;
            ItemsManager = itemsManager;
            ItemPreviewsCache = itemPreviewsCache;
            ItemPreviewsManager = itemPreviewsManager;
            VersionControlSystem = versionControlSystem;
            WorkflowsContainer = workflowsContainer;
            MatFilesManager = matFilesManager;
            PopupNotificationsQueue = popupNotificationsQueue;
            DragDropDataObjectManager = dragDropDataObjectManager;
            MatFilesDragObjectManager = matFilesDragObjectManager;
            FilenameAnalizer = filenameAnalizer;
            mItemsContextMenuCommandsManager = itemsContextMenuCommandsManager;
            mItemsViewContextMenuCommands = itemsViewContextMenuCommands;
            ItemsComparer = itemsComparer;

            ItemsSelection = itemsSelection;
            SelectionViewModel = new GallerySelectionViewModel(ItemsSelection);
            ItemsSelection.ItemsSelectionChanging += OnItemsSelectionChangingEventHandler;
            ItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;

            mSelectAllItemsRequest = new ViewModelRequest(this);
            mFocusItemRequest = new ViewModelRequest<IGalleryItemViewModel>(this);
            mCanShowTooltip = new ViewModelRequest<CanShowTooltipRequest>(this);
            mEnsureItemIsVisibleRequest = new ViewModelRequest<EnsureItemIsVisibleRequest>(this);

            MessageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
            MessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

            // Before the first pipeline, whose ItemsViewPipelineChanged it follows
            FriendlyStatesViewModel = new GalleryViewFriendlyStatesViewModel(this);
            // Shows the getting-started hints on the tiles; the mediator keeps its handlers
            new GalleryTooltipsViewModel(this);

            CurrentStateService.CurrentItemsContainerChanged += OnCurrentItemsContainerChangedEventHandler;
            if (CurrentStateService.CurrentItemsContainer != null)
            {
                CreatePipeline(CurrentStateService.CurrentItemsContainer);
            }
        }

        #region Services

        public IDispatcherService Dispatcher { get; private set; }
        public ISettingsManager SettingsManager { get; private set; }
        public ICurrentStateService CurrentStateService { get; private set; }
        public IMessageMediator MessageMediator { get; private set; }
        public IMessageDialog MessageDialog { get; private set; }
        public IKeyboardService KeyboardService { get; private set; }
        public IItemsFiltersManager ItemsFiltersManager { get; private set; }
        public IRepositoriesApplicationService RepositoriesApplicationService { get; private set; }
        public IImagePreviewsApplicationService ImagePreviewsApplicationService { get; private set; }
        public IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService { get; private set; }
        public IItemTypeSystem TypeSystem { get; private set; }
        public IItemsManager ItemsManager { get; private set; }
        public IItemPreviewsCache ItemPreviewsCache { get; private set; }
        public IItemPreviewsManager ItemPreviewsManager { get; private set; }
        public IVersionControlSystem VersionControlSystem { get; private set; }
        public IWorkflowsContainer WorkflowsContainer { get; private set; }
        public IMatFilesManager MatFilesManager { get; private set; }
        public IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }
        public IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }
        public IMatFilesDragDropObjectManager MatFilesDragObjectManager { get; private set; }
        public IFilenameAnalizer FilenameAnalizer { get; private set; }

        /// <summary>
        /// Orders the tiles (the pipeline's last stage keeps them in its order); the header's
        /// sorters and grouping by type set it.
        /// </summary>
        public ItemsComparer ItemsComparer { get; private set; }

        #endregion

        #region State

        public ItemsSelection ItemsSelection { get; private set; }
        public GallerySelectionViewModel SelectionViewModel { get; private set; }
        public ObservableCollectionEx<IGalleryItemViewModel> SelectedItems => SelectionViewModel.SelectedItems;

        public ItemsViewPipeline CurrentPipeline { get; private set; }

        /// <summary>
        /// The hints the gallery shows over its tiles: a missing folder, a store product with no
        /// matched files, every file hidden by the filters.
        /// </summary>
        public GalleryViewFriendlyStatesViewModel FriendlyStatesViewModel { get; private set; }

        /// <summary>
        /// The tiles the gallery view shows: the last stage of the current pipeline.
        /// </summary>
        public IEnumerable<GalleryItemViewModelBase> Items => CurrentPipeline?.ItemsToViewModelsStage.Items;

        /// <summary>
        /// The PDF catalogue exports the gallery's items (or only the selected ones), so it can run
        /// while the gallery shows any.
        /// </summary>
        public bool CanRun => Items != null && Items.Any();

        /// <summary>
        /// Asked by a tile before it lets a version or a variant be dropped on it; the user can
        /// turn the question off.
        /// </summary>
        public bool AskUserToChooseBetweenVersionOrVariantOnDrop { get; set; } = true;

        public bool IsLoading
        {
            get { return mIsLoading; }
            private set
            {
                if (mIsLoading == value)
                    return;
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                IsLoadingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when the current pipeline has finished its operations.
        /// </summary>
        public event EventHandler SupplyEnded;

        public double ThumbWidth
        {
            get { return mThumbWidth; }
            set
            {
                var width = Math.Max(MinThumbWidth, Math.Min(MaxThumbWidth, value));
                if (mThumbWidth == width)
                    return;
                mThumbWidth = width;
                OnPropertyChanged(nameof(ThumbWidth));
                OnPropertyChanged(nameof(ThumbSize));
            }
        }

        public double MinThumbWidth => 64;
        public double MaxThumbWidth => 512;

        /// <summary>
        /// The size class of the tiles, by thumbnail width: up to a third of the range is tiny,
        /// up to two thirds small, the rest large.
        /// </summary>
        public GalleryThumbSize ThumbSize
        {
            get
            {
                var third = (MaxThumbWidth - MinThumbWidth) / 3;
                if (ThumbWidth < MinThumbWidth + third)
                    return GalleryThumbSize.Tiny;
                if (ThumbWidth < MinThumbWidth + 2 * third)
                    return GalleryThumbSize.Small;
                return GalleryThumbSize.Large;
            }
        }

        public DirectoryPath SelectedRepositoryPath => CurrentStateService.SelectedRepository?.DirectoryPath;

        public IViewModelRequest SelectAllItemsRequest => mSelectAllItemsRequest;
        public IViewModelRequest<IGalleryItemViewModel> FocusItemRequest => mFocusItemRequest;
        public IViewModelRequest<CanShowTooltipRequest> CanShowTooltip => mCanShowTooltip;
        public IViewModelRequest<EnsureItemIsVisibleRequest> EnsureItemIsVisibleRequest => mEnsureItemIsVisibleRequest;

        #endregion

        #region Pipeline

        private void OnCurrentItemsContainerChangedEventHandler(object sender, OldNewValueEventArgs<IItemsContainer> e)
        {
            CreatePipeline(e.NewValue);
        }

        /// <summary>
        /// A new items container gets a new pipeline; the selection of the previous one is passed
        /// on so the same items stay selected.
        /// </summary>
        private void CreatePipeline(IItemsContainer itemsContainer)
        {
            var selectionToRestore = SelectionViewModel.GetSelectionState();
            var wasFilteringItems = IsFilteringItems;
            if (CurrentPipeline != null)
            {
                CurrentPipeline.OperationsFinished -= OnPipelineOperationsFinishedEventHandler;
                UnsubscribeFromPipelineStages(CurrentPipeline);
                CurrentPipeline.Dispose();
            }
            SelectionViewModel.ResetSelection();

            CurrentPipeline = itemsContainer == null
                ? null
                : new ItemsViewPipeline(this, ItemsFiltersManager, itemsContainer, CurrentStateService.ItemsSupplyType, selectionToRestore);

            if (CurrentPipeline != null)
            {
                CurrentPipeline.OperationsFinished += OnPipelineOperationsFinishedEventHandler;
                SubscribeToPipelineStages(CurrentPipeline);
                // Search results offer (and start with) the relevance sorter, as the web products'
                // comparer follows their search mode; on the dispatcher, as the sorters' view is
                // bound.
                var isInSearchMode = CurrentStateService.ItemsSupplyType.IsSearchMode();
                Dispatcher.BeginInvoke(() => ItemsComparer.IsInSearchMode = isInSearchMode);
            }

            IsLoading = CurrentPipeline != null && CurrentPipeline.HasRunningOperations;
            OnPropertyChanged(nameof(CurrentPipeline));
            OnPropertyChanged(nameof(Items));
            MessageMediator.SendMessage("ItemsViewPipelineChanged", CurrentPipeline);
            OnPipelineCreated(wasFilteringItems);
        }

        private void OnPipelineOperationsFinishedEventHandler(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (!ReferenceEquals(CurrentPipeline, sender))
                    return;
                IsLoading = false;
                SupplyEnded?.Invoke(this, EventArgs.Empty);
            });
        }

        #endregion

        #region Requests toward the view

        public void EnsureViewModelIsVisible(IGalleryItemViewModel viewModel)
        {
            mEnsureItemIsVisibleRequest.Raise(new EnsureItemIsVisibleRequest(viewModel, GalleryItemRowPosition.None));
        }

        public void RequestCanShowTooltip(CanShowTooltipRequest request)
        {
            mCanShowTooltip.Raise(request);
        }

        #endregion

        #region Item events

        public ItemsContextMenuCommandContext GetContextMenuCommandContext(GalleryItemViewModelBase viewModel, ItemsContextMenuCommandExecutionContext executionContext)
        {
            var target = viewModel.GetSupplyResults().FirstOrDefault();
            if (target == null)
                return null;
            // A selected stack takes part with its items; the gallery is the client that the
            // Lightbox browses.
            var context = new ItemsContextMenuCommandContext(new ItemsContextMenuTarget(target), executionContext, ItemsSelection.SelectedElements.SelectMany(e => e.Items).ToArray());
            context.SetClient(this);
            return context;
        }

        public bool ExecuteContextMenuCommandOnItemsSelection(string commandID, GalleryItemViewModelBase viewModel, ItemsContextMenuCommandExecutionContext executionContext)
        {
            var context = GetContextMenuCommandContext(viewModel, executionContext);
            return context != null && mItemsContextMenuCommandsManager.Value.ExecuteCommandByID(commandID, context);
        }

        public void HandleMouseLeftButtonDoubleClickOnItem(GalleryItemViewModelBase viewModel)
        {
            var context = GetContextMenuCommandContext(viewModel, ItemsContextMenuCommandExecutionContext.MouseDoubleClick);
            if (context != null)
            {
                mItemsContextMenuCommandsManager.Value.ExecuteCommandFromMouseDoubleClick(context);
            }
        }

        public bool HandleKeyDownOnItem(GalleryItemViewModelBase viewModel, KeyEventArgs e)
        {
            return HandleKeyDown(viewModel, new KeyCombination(e.Key, e.KeyboardDevice.Modifiers));
        }

        /// <summary>
        /// Ctrl+A selects all tiles and Ctrl+V pastes the copied or cut files into the folder, as
        /// the gallery's Paste menu item, with or without a selected tile; any other key
        /// combination runs the items command whose shortcut it is on the given tile and the
        /// selection, as the lightbox and the tile viewer do for their item.
        /// </summary>
        internal bool HandleKeyDown(GalleryItemViewModelBase viewModel, KeyCombination keyCombination)
        {
            if (keyCombination.Equals(KeyCombination.ControlAnd(Key.A)))
            {
                mSelectAllItemsRequest.Raise();
                return true;
            }
            if (keyCombination.Equals(CommandShortcuts.Paste))
            {
                var paste = mItemsViewContextMenuCommands.Select(c => c.Value).FirstOrDefault(c => c.ID == ItemsContextMenuCommandIDs.PasteFiles);
                if (paste != null && paste.GetStatus().Availability == CommandAvailability.Enabled)
                    paste.Execute();
                return true;
            }
            if (viewModel == null)
                return false;
            var context = GetContextMenuCommandContext(viewModel, ItemsContextMenuCommandExecutionContext.KeyPress);
            return context != null && mItemsContextMenuCommandsManager.Value.ExecuteCommandFromShortcut(keyCombination, context);
        }

        /// <summary>
        /// The commands with global shortcuts (Ctrl+T) also run on the last selected item while the
        /// gallery has no focus. Registered once the application has started, as the commands
        /// manager can't be created while this view model is. The tiles take the width saved at
        /// shutdown, through the setter's clamp.
        /// </summary>
        private void OnApplicationFullyInitializedMessageHandler()
        {
            MessageMediator.UnregisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
            ThumbWidth = SettingsManager.LastGalleryThumbnailWidth;
            foreach (var command in mItemsContextMenuCommandsManager.Value.AllCommands)
            {
                var handler = new ItemsContextMenuCommandGlobalShortcutHandler(this, command);
                if (handler.KeyCombinations.Any())
                    KeyboardService.RegisterHandler(handler);
            }
        }

        private void OnApplicationIsShuttingDownMessageHandler()
        {
            try
            {
                SettingsManager.LastGalleryThumbnailWidth = ThumbWidth;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving settings");
            }
        }

        /// <summary>
        /// Shows the items of a stack on their own.
        /// </summary>
        public void EnterStackView(GalleryItemsStackViewModel stackViewModel)
        {
            CurrentStateService.EnterStackViewItemsMode(stackViewModel.GetSupplyResults().Select(r => r.Result.FilePath).ToArray());
        }

        #endregion

        #region IGalleryViewModel selection and keyboard

        public IGalleryViewModelDefferedSelection StartDifferedSelection()
        {
            return SelectionViewModel.StartDifferedSelection();
        }

        public bool MoveSelectionForwardTo(IGalleryItemViewModel item)
        {
            return MoveSelectionTo(item, forward: true);
        }

        public bool MoveSelectionBackwardTo(IGalleryItemViewModel item)
        {
            return MoveSelectionTo(item, forward: false);
        }

        /// <summary>
        /// Moves the selection from the last selected tile to the given one (the gallery view's
        /// arrow keys), in the direction given; false when the item is not in that direction. The
        /// tile is scrolled into view, onto the bottom row going forward and the top row going
        /// back, before it takes the focus.
        /// </summary>
        private bool MoveSelectionTo(IGalleryItemViewModel item, bool forward)
        {
            var items = Items?.Cast<IGalleryItemViewModel>().ToList();
            if (items == null)
                return false;
            var to = items.IndexOf(item);
            if (to < 0)
                return false;
            var last = SelectedItems.LastOrDefault(i => i.IsLastSelected) ?? SelectedItems.LastOrDefault();
            var from = last == null ? to : items.IndexOf(last);
            if (from < 0 || (forward ? to < from : to > from))
                return false;

            SelectionViewModel.SetSelection(item);
            mEnsureItemIsVisibleRequest.Raise(new EnsureItemIsVisibleRequest(item, forward ? GalleryItemRowPosition.Last : GalleryItemRowPosition.Top));
            mFocusItemRequest.Raise(item);
            return true;
        }

        /// <summary>
        /// Keys the gallery itself gets (no tile has the focus) act on the last selected tile.
        /// </summary>
        public bool OnKeyDown(KeyEventArgs e)
        {
            var lastSelected = SelectedItems.LastOrDefault(i => i.IsLastSelected) ?? SelectedItems.LastOrDefault();
            return HandleKeyDown(lastSelected as GalleryItemViewModelBase, new KeyCombination(e.Key, e.KeyboardDevice.Modifiers));
        }

        /// <summary>
        /// Type-ahead: text typed within a second is joined, and the first tile whose title starts
        /// with it is selected.
        /// </summary>
        public KeyboardSelectionResult OnTextInput(TextCompositionEventArgs e)
        {
            var now = DateTime.Now;
            mTypedText = (now - mLastTextInputTime).TotalSeconds < 1 ? mTypedText + e.Text : e.Text;
            mLastTextInputTime = now;

            var match = Items?.FirstOrDefault(i => i.Title != null && i.Title.StartsWith(mTypedText, StringComparison.CurrentCultureIgnoreCase));
            if (match == null)
                return KeyboardSelectionResult.None;

            SelectionViewModel.SetSelection(match);
            mFocusItemRequest.Raise(match);
            EnsureViewModelIsVisible(match);
            return KeyboardSelectionResult.FileFoundAndSelected;
        }

        #endregion
    }
}
