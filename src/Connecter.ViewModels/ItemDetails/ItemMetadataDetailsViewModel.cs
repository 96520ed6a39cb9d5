/*
 * Drives the metadata part of an item details panel. It mirrors the shown item's hidden, starred,
 * custom-preview-count and description values into bindable properties, lists the collections that
 * contain the item, and hosts a tags child view model and a version-control child view model. The
 * base class calls ShowItemProperties to fill this state and ResetState to clear it, and forwards
 * item property notifications that refresh single values. While the panel is active, message bus
 * handlers add, refresh or remove collection rows as items join or leave collections. A counter
 * bumped on every clear lets an asynchronous collection lookup drop results that arrive after the
 * rows were cleared again.
 */
using IItemTagsManagementComponentPresenterService = Connecter.Components.ItemTagsManagement.IItemTagsManagementComponentPresenterService; // the one 022 presenter exports
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Components;
using Connecter.Components.Feedback;
using Connecter.Components.ItemTagsManagement;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Items;

namespace Connecter.ViewModels.ItemDetails
{
    /// <summary>
    /// Every flag and value here is rebuilt from Item by ShowItemProperties, and ResetState puts
    /// the properties back to empty values.
    /// </summary>
    internal class ItemMetadataDetailsViewModel : ItemDetailsViewModelBase
    {
        #region Fields

        private readonly IItemsManager mItemsManager;
        private readonly IItemCollectionsContainer mItemsCollectionsContainer;
        /// <summary>
        /// Child view models that receive this panel's activation, deactivation and selection
        /// calls; only the tags view model is in it.
        /// </summary>
        private readonly IEnumerable<IItemDetailsViewModel> mViewModels;
        /// <summary>
        /// The same guard object wraps both description paths: values pushed from the item in
        /// SetDescriptionProperty, and the write-back to the items manager in
        /// SetItemDescriptionFromViewModel.
        /// </summary>
        private readonly EventCascadeGuard mUpdateDescriptionGuard = new EventCascadeGuard();

        private bool mShowAssetMetadataPanel;

        private bool mShowMiscDetailsPanel;

        private bool mShowTopPropertiesSeparator;

        private bool mIsItemHidden;

        private bool mIsItemStarred;

        private int mCustomPreviewsCount;

        /// <summary>
        /// This view model owns the rows: each row is disposed before it leaves the list, in
        /// ClearCollections and when the item leaves a collection.
        /// </summary>
        protected readonly ObservableCollectionEx<ItemMetadataDetailsCollectionViewModel> mCollections;
        /// <summary>
        /// The sorted view the UI binds to, ordered by IContainNameComparer over mCollections.
        /// </summary>
        private readonly ListCollectionView mCollectionsCollectionView;

        private string mItemDescription;

        /// <summary>
        /// Generation number for the collection rows, raised on each clear. Example: a lookup
        /// starts at 3, the item changes and ClearCollections makes it 4, so the old lookup's
        /// results are discarded.
        /// </summary>
        private int mCollectionsVersion;

        #endregion

        #region Interface

        internal IMessageDialog MessageDialog { get; private set; }

        internal IDispatcherService DispatcherService { get { return mDispatcherService; } }
        internal IFeedbackToolsSuite FeedbackToolsSuite { get; private set; }
        internal IWorkflowsContainer WorkflowsContainer { get; private set; }
        internal ICurrentStateService CurrentStateService { get; private set; }
        internal IVersionControlSystem VersionControlSystem { get; private set; }
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }
        internal IVersionHistoryPresenterService VersionHistoryPresenterService { get; private set; }
        internal IVersionWorkflowsPresenterService VersionWorkflowsPresenterService { get; private set; }
        internal IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService { get; private set; }

        /// <summary>
        /// The public setter does not hold a value that differs from Item != null: setting it
        /// raises OnPropertyChanged, whose override recomputes it at once. For example, setting
        /// true with no item stores true, then flips back to false, and the equality check ends the
        /// loop.
        /// </summary>
        public bool ShowAssetMetadataPanel
        {
            get { return mShowAssetMetadataPanel; }
            set
            {
                if (mShowAssetMetadataPanel == value)
                    return;

                mShowAssetMetadataPanel = value;
                OnPropertyChanged("ShowAssetMetadataPanel");
            }
        }

        /// <summary>
        /// Like ShowAssetMetadataPanel, this is recomputed as Item != null after any property
        /// change notification, so outside assignments do not last.
        /// </summary>
        public bool ShowMiscDetailsPanel
        {
            get { return mShowMiscDetailsPanel; }
            set
            {
                if (mShowMiscDetailsPanel == value)
                    return;

                mShowMiscDetailsPanel = value;
                OnPropertyChanged("ShowMiscDetailsPanel");
            }
        }

        public bool ShowTopPropertiesSeparator
        {
            get { return mShowTopPropertiesSeparator; }
            set
            {
                if (mShowTopPropertiesSeparator == value)
                    return;

                mShowTopPropertiesSeparator = value;
                OnPropertyChanged("ShowTopPropertiesSeparator");
            }
        }

        /// <summary>
        /// Only RefreshIsHidden and ResetState write this; a real change also recomputes the
        /// separator flag.
        /// </summary>
        public bool IsItemHidden
        {
            get { return mIsItemHidden; }
            private set
            {
                if (mIsItemHidden == value)
                    return;

                mIsItemHidden = value;
                OnPropertyChanged("IsItemHidden");
                OnIsItemHiddenChanged();
            }
        }

        private void OnIsItemHiddenChanged()
        {
            RefreshShowTopPropertiesSeparator();
        }

        public bool IsItemStarred
        {
            get { return mIsItemStarred; }
            private set
            {
                if (mIsItemStarred == value)
                    return;

                mIsItemStarred = value;
                OnPropertyChanged("IsItemStarred");
                OnIsItemStarredChanged();
            }
        }

        private void OnIsItemStarredChanged()
        {
            RefreshShowTopPropertiesSeparator();
        }

        /// <summary>
        /// Drives the separator flag: any count above zero shows it.
        /// </summary>
        public int CustomPreviewsCount
        {
            get { return mCustomPreviewsCount; }
            set
            {
                if (mCustomPreviewsCount == value)
                    return;

                mCustomPreviewsCount = value;
                OnPropertyChanged("CustomPreviewsCount");
                OnCustomPreviewsCountChanged();
            }
        }

        private void OnCustomPreviewsCountChanged()
        {
            RefreshShowTopPropertiesSeparator();
        }

        public ICollectionView Collections { get { return mCollectionsCollectionView; } }

        #region Description

        /// <summary>
        /// string.Equals treats two nulls as equal, so null to null raises nothing. A changed value
        /// is written back to the current item through the items manager, so user edits are saved
        /// on each change.
        /// </summary>
        public string ItemDescription
        {
            get { return mItemDescription; }
            set
            {
                if (string.Equals(mItemDescription, value))
                    return;

                mItemDescription = value;
                OnPropertyChanged("ItemDescription");

                if (Item != null)
                    SetItemDescriptionFromViewModel(Item);
            }
        }

        #endregion

        public ItemTagsDetailsViewModel ItemTagsDetailsViewModel { get; private set; }

        public ItemMetadataDetailsVersionControlViewModel VersionControlViewModel { get; private set; }

        public DelegateCommand ShowCustomPreviewsCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// As async void, this method must catch its own exceptions, so every failure is logged
        /// here. The item's custom previews become a file path array, and the isolate-view mode is
        /// entered through CurrentStateService at Normal priority; no item means nothing happens.
        /// </summary>
        private async void ShowCustomPreviewsCommandAction()
        {
            try
            {
                if (Item == null)
                    return;

                FilePath[] previewPaths = Item.GetCustomImagePreviews().Select(preview => preview.FilePath).ToArray();

                // ConfigureAwait(false) is harmless here because only the catch block runs after
                // the await.
                await CurrentStateService.SendWorkAsync(() => CurrentStateService.EnterIsolateViewItemsMode(previewPaths), DispatcherPriority.Normal).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing previews");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The base class gets an empty string and the dispatcher service. The child view models
        /// are built here, and the collection list, its sorted view and its change handler are set
        /// up before any item is shown.
        /// </summary>
        public ItemMetadataDetailsViewModel(
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            IIconsProvider tagIconsProvider,
            IDispatcherService dispatcherService,
            IFeedbackToolsSuite feedbackToolsSuite,
            IWorkflowsContainer workflowsContainer,
            ICurrentStateService currentStateService,
            IVersionControlSystem versionControlSystem,
            IPopupNotificationsQueue popupNotificationsQueue,
            IItemCollectionsContainer itemsCollectionsContainer,
            IVersionHistoryPresenterService versionHistoryPresenterService,
            IVersionWorkflowsPresenterService versionWorkflowsPresenterService,
            IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService,
            IItemTagsManagementComponentPresenterService itemTagsManagementComponentPresenterService)
            : base(string.Empty, dispatcherService)
        {
            mItemsManager = itemsManager;
            MessageDialog = messageDialog;
            FeedbackToolsSuite = feedbackToolsSuite;
            WorkflowsContainer = workflowsContainer;
            CurrentStateService = currentStateService;
            VersionControlSystem = versionControlSystem;
            PopupNotificationsQueue = popupNotificationsQueue;
            mItemsCollectionsContainer = itemsCollectionsContainer;
            VersionHistoryPresenterService = versionHistoryPresenterService;
            VersionWorkflowsPresenterService = versionWorkflowsPresenterService;
            AddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;

            // instantiate child view models
            ItemTagsDetailsViewModel = new ItemTagsDetailsViewModel(tagIconsProvider, dispatcherService, currentStateService, itemTagsManagementComponentPresenterService);

            // Only the view models in this array get panel activation and selection forwarding;
            // the version-control view model is driven directly instead.
            mViewModels = new IItemDetailsViewModel[] { ItemTagsDetailsViewModel };

            VersionControlViewModel = new ItemMetadataDetailsVersionControlViewModel(this);

            mCollections = new ObservableCollectionEx<ItemMetadataDetailsCollectionViewModel>();
            mCollectionsCollectionView = new ListCollectionView(mCollections);
            mCollectionsCollectionView.CustomSort = IContainNameComparer.Instance;
            // Any add, remove or clear on the rows recomputes ShowMiscDetailsPanel.
            mCollections.CollectionChanged += OnCollectionChangedEventHandler;

            ShowCustomPreviewsCommand = new DelegateCommand(ShowCustomPreviewsCommandAction);
        }

        #endregion

        #region ItemDetailsViewModelBase Members

        /// <summary>
        /// Collection membership events are only handled while the panel is active;
        /// OnPanelDeactivated removes the same two handlers.
        /// </summary>
        protected override void OnPanelActivated()
        {
            base.OnPanelActivated();

            foreach (IItemDetailsViewModel viewModel in mViewModels)
                viewModel.PanelActivated();

            MessageBus.RegisterEventHandler<ItemsAddedToCollection>(OnItemsAddedToCollectionEventHandler);
            MessageBus.RegisterEventHandler<ItemsRemovedFromCollection>(OnItemsRemovedFromCollectionEventHandler);
        }

        protected override void OnPanelDeactivated()
        {
            base.OnPanelDeactivated();

            foreach (IItemDetailsViewModel viewModel in mViewModels)
                viewModel.PanelDeactivated();

            MessageBus.UnregisterEventHandler<ItemsAddedToCollection>(OnItemsAddedToCollectionEventHandler);
            MessageBus.UnregisterEventHandler<ItemsRemovedFromCollection>(OnItemsRemovedFromCollectionEventHandler);
        }

        protected override void OnSelectionChanged(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnSelectionChanged(selectionSnapshot);

            foreach (IItemDetailsViewModel viewModel in mViewModels)
                viewModel.SelectionChanged(selectionSnapshot);
        }

        /// <summary>
        /// Every item is accepted, so this panel shows properties for any selected item.
        /// </summary>
        protected override bool CanShowItemProperties(IBaseItem item)
        {
            return true;
        }

        /// <summary>
        /// Resetting hidden, starred and preview count to false, false and 0 also leaves the
        /// separator flag false. ClearCollections bumps the version, so a lookup still running adds
        /// no rows afterwards.
        /// </summary>
        protected override void ResetState()
        {
            IsItemHidden = false;
            IsItemStarred = false;
            CustomPreviewsCount = 0;
            SetDescriptionProperty(string.Empty);
            ShowAssetMetadataPanel = false;
            ShowMiscDetailsPanel = false;

            VersionControlViewModel.ResetState();

            ClearCollections();
        }

        /// <summary>
        /// The rows are cleared before the lookup starts, so the version captured in
        /// ShowCollectionsAsync is already the new one. Version control and the misc panel are
        /// updated only after the lookup finishes; if it throws, they stay as they were and the
        /// error is logged.
        /// </summary>
        protected override async void ShowItemProperties()
        {
            // guard against item not found
            if (Item == null)
                return;

            try
            {
                ClearCollections();

                RefreshIsHidden();
                RefreshIsStarred();
                RefreshCustomPreviewsInfo();

                ShowDescriptionProperty();

                // The item may change while this awaits; collections found for the old item are
                // then dropped after a newer clear.
                await ShowCollectionsAsync();

                VersionControlViewModel.ChangeItem(Item);

                RefreshShowMiscDetailsPanel();
            }
            catch (OperationCanceledException)
            {
                // ignore any cancel requests
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while finding collections for item");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The version is read before the await and compared after it. Results are added only if no
        /// clear happened in between; the lookup uses the Item current at the call.
        /// </summary>
        private async Task ShowCollectionsAsync()
        {
            int version = mCollectionsVersion;
            var itemCollections = await mItemsCollectionsContainer.FindCollectionsForItemAsync(Item);
            if (version != mCollectionsVersion)
                return;
            foreach (var collection in itemCollections)
                mCollections.Add(new ItemMetadataDetailsCollectionViewModel(this, collection));
        }

        /// <summary>
        /// Item must not be null; callers check it first, as ShowItemProperties does.
        /// </summary>
        private void RefreshIsHidden()
        {
            IsItemHidden = Item.IsHidden;
        }

        private void RefreshIsStarred()
        {
            IsItemStarred = Item.IsStarred;
        }
        private void RefreshCustomPreviewsInfo()
        {
            CustomPreviewsCount = Item.CustomPreviewsCount;
        }

        /// <summary>
        /// Example: not hidden, not starred and 2 custom previews gives true; all three at their
        /// reset values gives false.
        /// </summary>
        private void RefreshShowTopPropertiesSeparator()
        {
            ShowTopPropertiesSeparator = IsItemHidden || IsItemStarred || CustomPreviewsCount > 0;
        }


        /// <summary>
        /// A null or empty item description becomes string.Empty, so this path never puts null into
        /// ItemDescription.
        /// </summary>
        private void ShowDescriptionProperty()
        {
            if (StringUtil.IsNullOrEmpty(Item.Description))
            {
                SetDescriptionProperty(string.Empty);
                return;
            }

            SetDescriptionProperty(Item.Description);
        }

        /// <summary>
        /// Each row is disposed before the list is emptied. The version is raised even when the
        /// list is already empty, so any pending lookup is still invalidated.
        /// </summary>
        private void ClearCollections()
        {
            foreach (var collection in mCollections)
                collection.Dispose();

            mCollections.Clear();
            mCollectionsVersion++;
        }

        /// <summary>
        /// The item is captured so that a failure can be matched against whatever item is shown
        /// when the save completes. An error is reported only if that item is still shown; the text
        /// is then put back to the item's stored description through the ItemDescription setter,
        /// which calls this method again.
        /// </summary>
        private void SetItemDescriptionFromViewModel(IBaseItem item)
        {
            mUpdateDescriptionGuard.GuardAndActivateAsync(async () =>
            {
                try
                {
                    await mItemsManager.SetItemDescriptionAsync(item, ItemDescription);
                }
                catch (Exception e)
                {
                    if (Item == null || !Item.Equals(item))
                        return;

                    PopupNotificationsQueue.PushErrorNotification(e, "Could not set item description.\nSomething went wrong ...");
                    ItemDescription = item.Description;
                }
            });
        }

        private void SetDescriptionProperty(string value)
        {
            // Used for values that come from the item, and for the empty value on reset.
            mUpdateDescriptionGuard.GuardAndActivate(() => ItemDescription = value);
        }

        /// <summary>
        /// The ID check runs twice: once now, so that nothing is queued for unrelated items, and
        /// again at idle time, because the shown item may have changed in between.
        /// </summary>
        private void HandleItemsRemovedFromCollection(IEnumerable<long> itemIDs, IItemsCollection itemsCollection)
        {
            var item = Item;
            if (item == null)
                return;

            if (!itemIDs.Contains(item.ID))
                return;

            DispatcherService.OnApplicationIdle(
                () =>
                {
                    if (Item == null || !itemIDs.Contains(Item.ID))
                        return;

                    // The row of the collection the item left is disposed and removed, matched by
                    // reference as for additions; the other rows refresh their counts.
                    var itemsCollectionVM = mCollections.FirstOrDefault(vm => ReferenceEquals(vm.Collection, itemsCollection));
                    if (itemsCollectionVM != null)
                    {
                        itemsCollectionVM.Dispose();
                        mCollections.Remove(itemsCollectionVM);
                    }

                    // The rows that remain all refresh their item counts after the removal.
                    foreach (var collection in mCollections)
                        collection.RefreshItemsCount();
                });
        }

        private void RefreshShowMiscDetailsPanel()
        {
            ShowMiscDetailsPanel = (Item != null);
        }

        private void RefreshShowAssetMetadataPanel()
        {
            ShowAssetMetadataPanel = (Item != null);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Every property change recomputes both panel flags. Their setters stop once the value is
        /// unchanged, so the recursion ends after at most one extra round.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            RefreshShowAssetMetadataPanel();
            RefreshShowMiscDetailsPanel();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Only four item property names update a single value. Every notification recomputes the
        /// two panel flags and is passed on to the version-control view model.
        /// </summary>
        protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Description")
                ShowDescriptionProperty();

            else if (e.PropertyName == "IsStarred")
                RefreshIsStarred();

            else if (e.PropertyName == "IsHidden")
                RefreshIsHidden();

            else if (e.PropertyName == "CustomPreviewsCount")
                RefreshCustomPreviewsInfo();

            RefreshShowMiscDetailsPanel();
            RefreshShowAssetMetadataPanel();

            VersionControlViewModel.OnItemPropertyChanged(e);
        }

        protected override void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnFileDescriptionPropertyChanged(sender, e);

            VersionControlViewModel.OnFileDescriptionPropertyChanged(e);
        }

        /// <summary>
        /// This runs only for events that include the shown item's ID, and the check is repeated at
        /// idle time in case the item has changed. A row already built on the same collection
        /// object refreshes its count; otherwise a new row is added, and the sorted view places it.
        /// </summary>
        private void OnItemsAddedToCollectionEventHandler(ItemsAddedToCollection evnt)
        {
            var item = Item;
            if (item == null)
                return;

            if (!evnt.ItemIDs.Contains(item.ID))
                return;

            DispatcherService.OnApplicationIdle(() =>
            {
                if (Item == null || !evnt.ItemIDs.Contains(Item.ID))
                    return;

                var itemsCollectionVM = mCollections.FirstOrDefault(vm => ReferenceEquals(vm.Collection, evnt.ItemsCollection));
                if (itemsCollectionVM != null)
                    itemsCollectionVM.RefreshItemsCount();
                else
                    mCollections.Add(new ItemMetadataDetailsCollectionViewModel(this, evnt.ItemsCollection));
            });
        }

        /// <summary>
        /// Removal shares its logic with HandleItemsRemovedFromCollection, which takes the event's
        /// IDs and collection.
        /// </summary>
        private void OnItemsRemovedFromCollectionEventHandler(ItemsRemovedFromCollection evnt)
        {
            HandleItemsRemovedFromCollection(evnt.ItemIDs, evnt.ItemsCollection);
        }

        /// <summary>
        /// Add, Remove and Clear on the rows all land here, so the misc panel flag follows every
        /// change to the list.
        /// </summary>
        private void OnCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshShowMiscDetailsPanel();
        }

        #endregion
    }
}
