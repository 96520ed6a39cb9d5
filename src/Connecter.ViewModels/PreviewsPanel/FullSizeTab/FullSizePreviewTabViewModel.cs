/*
 * Drives the previews panel tab that shows one image at full size. Other tabs report their image
 * selections through PreviewsPanelTabImageSelectionChanged messages, and this tab keeps the latest
 * selection for each tab in a map. To show an image it disposes the current preview, falls back to
 * the null instance, then creates and starts a new FullSizePreviewViewModel. While enabled, it
 * also follows active-tab changes and forwards file-system created, renamed and rewritten paths to
 * the current preview. Load failures appear through FriendlyStateViewModel, which hides again once
 * a preview reports Loaded.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


using Connecter.Components.Lightbox;
using Connecter.Common;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;

using sybelio;
using sybelio.Diagnostics;


namespace Connecter.ViewModels.PreviewsPanel.FullSizeTab
{
    [Export(typeof(IPreviewsPanelTabViewModel))]
    [Export(typeof(IPreviewsPanelFullSizePreviewViewModel))]
    class FullSizePreviewTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelFullSizePreviewViewModel
    {
        private readonly IPreviewsProvider mPreviewsProvider;
        private readonly IDispatcherService mDispatcherService;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly PreviewsPanelMainViewModel mPreviewsPanelMainViewModel;
        /// <summary>
        /// Maps each tab to the last image it reported. An entry is removed when that tab reports a
        /// null selection, and the whole map is cleared at session end; once it is empty, the tab
        /// hides.
        /// </summary>
        private readonly Dictionary<IPreviewsPanelTabViewModel, IPreviewInfo> mTabSelectedImageMap;

        /// <summary>
        /// This field is never null after construction: it starts as
        /// NullFullSizePreviewViewModel.Instance and CancelCurrentOperations resets it to that, so
        /// handlers call its members without null checks.
        /// </summary>
        private IFullSizePreviewViewModel mFullSizePreviewViewModel;

        protected override string IconID
        {
            get { return "PreviewsPanelSinglePreviewIcon"; }
        }

        public override string ToolTip
        {
            get { return "Asset Preview"; }
        }

        public IFullSizePreviewViewModel FullSizePreviewViewModel
        {
            get
            {
                return this.mFullSizePreviewViewModel;
            }
            private set
            {
                // Returning early on the same instance skips unhooking, rehooking and a change
                // notification.
                if (ReferenceEquals(this.mFullSizePreviewViewModel, value))
                {
                    return;
                }

                // The old preview is unhooked before it is replaced, so its late events no longer
                // reach this tab; the new one is hooked after the notification.
                this.UnhookFromEvents(this.mFullSizePreviewViewModel);
                this.mFullSizePreviewViewModel = value;
                OnPropertyChanged("FullSizePreviewViewModel");
                this.HookToEvents(this.mFullSizePreviewViewModel);
            }
        }

        private void HookToEvents(IFullSizePreviewViewModel vm)
        {
            vm.LoadingPreviewFailed += OnLoadingPreviewFailedEventHandler;
            // The PropertyChanged subscription is made only when the preview implements
            // INotifyPropertyChanged; without it, the error message clears only through
            // CancelCurrentOperations.
            if (vm is System.ComponentModel.INotifyPropertyChanged notifying)
                notifying.PropertyChanged += OnFullSizePreviewPropertyChangedEventHandler;
        }

        private void UnhookFromEvents(IFullSizePreviewViewModel vm)
        {
            vm.LoadingPreviewFailed -= OnLoadingPreviewFailedEventHandler;
            if (vm is System.ComponentModel.INotifyPropertyChanged notifying)
                notifying.PropertyChanged -= OnFullSizePreviewPropertyChangedEventHandler;
        }

        public bool CanOpenContextMenu
        {
            // yes, a null asset is a valid use case.
            // if we load an external file, it will not have an asset
            get { return this.FullSizePreviewViewModel.Asset != null; }
        }

        public FriendlyStateViewModel FriendlyStateViewModel
        {
            get;
            private set;
        }

        public FullSizePreviewTabViewModel(IDispatcherService dispatcherService,
                                            ICurrentStateService stateService,
                                            IPreviewsProvider previewsProvider,
                                            IItemPreviewsManager itemPreviewsManager,
                                            PreviewsPanelMainViewModel previewsPanelMainViewModel)
            : base(stateService)
        {
            this.mDispatcherService = dispatcherService;
            this.mPreviewsProvider = previewsProvider;
            this.mItemPreviewsManager = itemPreviewsManager;
            this.mPreviewsPanelMainViewModel = previewsPanelMainViewModel;

            // This assignment skips the property setter, so no handlers are hooked onto the
            // initial null instance.
            this.mFullSizePreviewViewModel = NullFullSizePreviewViewModel.Instance;

            FriendlyStateViewModel = new FriendlyStateViewModel();
            this.mTabSelectedImageMap = new Dictionary<IPreviewsPanelTabViewModel, IPreviewInfo>();
        }

        public ItemsContextMenuCommandContext GetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext executionContext)
        {
            // This returns null when there is no asset, for example when an external file is
            // shown.
            if (!CanOpenContextMenu)
            {
                return null;
            }

            // The single asset serves both as the menu target and as the one-item list.
            var item = new ItemSupplyResult(this.FullSizePreviewViewModel.Asset);
            return new ItemsContextMenuCommandContext(new ItemsContextMenuTarget(item), executionContext, new[] { item });
        }

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // Selection alone never makes this tab available; only ShowMe in OnStartSession or in
            // ShowImage does.
            return TabViewModelStatus.NotAvailabe;

        }
        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);
            // The tab is shown if any enumerated item (the call is given 50) has at least one
            // image preview; Any stops at the first match.
            if (HasPotentialAssetsToShow(selectionSnapshot.EnumerateSelectedItems(50)))
            {
                ShowMe();
            }
        }

        // While the other domain events are triggered when the tab is available, thus, disabled or enabled,
        // the user can switch tabs when the FullSizeeTab is disable - since some other tab is opened 
        // supporting the relevant image. 
        // Thus, we have to register to the DomainEvent even when the tab is disabled, so the tab can be disabled or enabled
        // according to the situation.
        protected override void OnEnabled()
        {
            this.mPreviewsPanelMainViewModel.MultiPreviewsPanelActiveTabChanged += OnMultiPreviewsPanelActiveTabChangedDomainEventHandler;

            MessageBus.RegisterEventHandler<PreviewsPanelTabImageSelectionChanged>(OnPreviewsPanelTabImageSelectionChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            this.mPreviewsPanelMainViewModel.MultiPreviewsPanelActiveTabChanged -= OnMultiPreviewsPanelActiveTabChangedDomainEventHandler;

            MessageBus.UnregisterEventHandler<PreviewsPanelTabImageSelectionChanged>(OnPreviewsPanelTabImageSelectionChangedDomainEventHandler);

            MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);

            // Disabling also disposes the current preview and hides any error message.
            CancelCurrentOperations();
        }


        protected override void OnEndSession()
        {
            base.OnEndSession();
            // Clearing the map means the next session starts without selections left over from
            // earlier tabs.
            this.mTabSelectedImageMap.Clear();
            CancelCurrentOperations();
        }

        private void CancelCurrentOperations()
        {
            // The preview is disposed before it is replaced, and the setter then unhooks it.
            this.FullSizePreviewViewModel.Dispose();
            this.FullSizePreviewViewModel = NullFullSizePreviewViewModel.Instance;
            FriendlyStateViewModel.Hide();
        }

        private void ShowImage(IPreviewInfo previewInfo, bool activate)
        {
            // Cancelling first disposes the previous preview before the new one is created. ShowMe
            // makes the tab available if it isn't, and ActivateMe brings it forward only when the
            // caller asks.
            CancelCurrentOperations();
            if (!IsAvailable)
            {
                ShowMe();
            }
            if (activate)
            {
                ActivateMe();
            }

            this.FullSizePreviewViewModel = new FullSizePreviewViewModel(this.mDispatcherService, this.mPreviewsProvider, this.mItemPreviewsManager, previewInfo);
            // Start runs after the setter has hooked the events, so a failure reported by Start
            // reaches OnLoadingPreviewFailedEventHandler.
            this.FullSizePreviewViewModel.Start();
        }


        private bool HasPotentialAssetsToShow(IEnumerable<IBaseItem> selectedItems)
        {
            return selectedItems.Any(i => i.ImagePreviewsCount > 0);
        }
        #region event handlers


        private void OnLoadingPreviewFailedEventHandler(object sender, SingleValueEventArgs<string> e)
        {
            FriendlyStateViewModel.Show("ImageItemTypeIcon", e.Value);
        }

        private void OnFullSizePreviewPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A refresh that loads after a failed one takes the error message off the new image.
            if (e.PropertyName == nameof(IFullSizePreviewViewModel.PreviewState) && FullSizePreviewViewModel.PreviewState == FullSizePreviewState.Loaded)
                FriendlyStateViewModel.Hide();
        }

        private void OnPreviewsPanelTabImageSelectionChangedDomainEventHandler(PreviewsPanelTabImageSelectionChanged evnt)
        {
            // A null selection removes only that tab's entry. The preview is dropped and the tab
            // hidden only when no tab has a selection left; with two tabs holding selections,
            // clearing one keeps the current image on screen.
            if (evnt.SelectedPreview == null)
            {
                this.mTabSelectedImageMap.Remove(evnt.TabViewModel);
                if (this.mTabSelectedImageMap.Count == 0)
                {
                    CancelCurrentOperations();
                    HideMe();
                }
            }
            else
            {
                // A tab's first selection does not switch to this tab; later changes from the same
                // tab do, through activateTab.
                bool activateTab = false;
                if (this.mTabSelectedImageMap.ContainsKey(evnt.TabViewModel))
                {
                    this.mTabSelectedImageMap[evnt.TabViewModel] = evnt.SelectedPreview;
                    activateTab = true;
                }
                else
                {
                    this.mTabSelectedImageMap.Add(evnt.TabViewModel, evnt.SelectedPreview);
                }

                // The image is shown when the reporting tab is active, or when nothing has been
                // loaded yet.
                if (evnt.TabViewModel.IsActiveTab || FullSizePreviewViewModel.PreviewState == FullSizePreviewState.NotLoaded)
                {
                    ShowImage(evnt.SelectedPreview, activateTab);
                }
            }
        }

        private void OnMultiPreviewsPanelActiveTabChangedDomainEventHandler(object sender, SingleValueEventArgs<PreviewsPanelTabViewModel> e)
        {
            IPreviewInfo previewInfo = null;
            // Switching to a tab with a remembered selection shows and activates that image; tabs
            // without an entry leave the current preview as it is.
            if (e.Value != null && this.mTabSelectedImageMap.TryGetValue(e.Value, out previewInfo))
            {
                if (previewInfo != null)
                {
                    ShowImage(previewInfo, true);
                }
            }
        }

        private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
        {
            // All three file-system handlers pass the path to whatever preview is current, which
            // is the null instance when nothing is shown.
            this.FullSizePreviewViewModel.HandleFileChangedInFS(evnt.FilePath);
        }

        private void OnItemRenamedInFSDomainEventHandler(FileRenamedInFS evnt)
        {
            // got new content
            this.FullSizePreviewViewModel.HandleFileChangedInFS(evnt.NewFilePath);
        }

        private void OnItemLastWriteTimeChangedDomainEventHandler(FileLastWriteTimeChangedInFS evnt)
        {
            // last write time is the best clue we have for changed content
            this.FullSizePreviewViewModel.HandleFileChangedInFS(evnt.FilePath);
        }


        #endregion
    }
}
