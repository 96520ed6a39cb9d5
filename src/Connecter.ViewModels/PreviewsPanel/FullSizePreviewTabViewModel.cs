/*
 * Shows one preview image at full size in the previews panel, driven by message-bus events rather
 * than by item selection. The preview selected in each other panel tab is remembered in a map
 * keyed by that tab. Selecting a preview or switching the active tab calls ShowImage, which clears
 * the current state, makes this tab visible and awaits LoadImageAsync. LoadImageAsync fetches the
 * bitmap either through the item previews manager or straight from a file path, then fills the
 * bound properties or shows a failure message. File-system events for the file on display trigger
 * a delayed reload on the dispatcher, which replaces the image without switching the tab into its
 * loading state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.ComponentModel;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class FullSizePreviewTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelFullSizePreviewViewModel
    {
        #region Consts

        /// <summary>
        /// Seconds HandleFileChangedInFS waits after a matching file-system event before it checks
        /// the path again and reloads.
        /// </summary>
        private const double IntervalToDelayRefreshInSeconds = 2;

        #endregion

        #region Fields

        private readonly IPreviewsProvider mPreviewsProvider;
        private readonly IDispatcherService mDispatcherService;
        private readonly IItemPreviewsManager mItemPreviewsManager;

        /// <summary>
        /// Last preview selected in each panel tab. An entry is removed when its tab clears its
        /// selection, and the whole map is cleared at session end. When the map becomes empty, this
        /// tab hides itself.
        /// </summary>
        private readonly Dictionary<IPreviewsPanelTabViewModel, IPreviewInfo> mTabSelectedImageMap;
        /// <summary>
        /// One source is shared by every load started until CancelCurrentOperations cancels it,
        /// disposes it and sets it to null; GetOrGenerateCancellation then creates a new one.
        /// Refresh loads reuse the current source, so they are cancelled along with the main load.
        /// </summary>
        private CancellationTokenSource mTokenSource; 

        /// <summary>
        /// Set only after a successful load. ShouldRefreshPreview uses it to match file-system
        /// events, and the delayed refresh uses it as the preview to reload.
        /// </summary>
        private IPreviewInfo mCurrentPreviewInfo;
        /// <summary>
        /// While this is NotLoaded, a preview selected in a tab that is not active is still shown;
        /// see the selection handler.
        /// </summary>
        private FullSizePreviewState mPreviewState;

        private string mAssetName;
        private string mPreviewName;
        private BitmapSource mFullSizeImage;

        #endregion

        #region PreviewsPanelTabViewModel overrides

        protected override string IconID
        {
            get { return "PreviewsPanelSinglePreviewIcon"; }
        }

        #endregion

        #region IPreviewsPanelFullSizePreviewViewModel Implementation

        public string AssetName
        {
            get { return mAssetName; }
            set
            {
                if (string.Equals(mAssetName, value))
                    return;

                mAssetName = value;
                OnPropertyChanged(nameof(AssetName));
            }
        }

        public string PreviewName
        {
            get { return mPreviewName; }
            set
            {
                if (string.Equals(mPreviewName, value))
                    return;

                mPreviewName = value;
                OnPropertyChanged(nameof(PreviewName));
            }
        }

        /// <summary>
        /// Unlike the string properties, this setter has no equality check and raises
        /// PropertyChanged on every assignment, including null.
        /// </summary>
        public BitmapSource FullSizeImage
        {
            get { return mFullSizeImage; }
            set
            {
                mFullSizeImage = value;
                OnPropertyChanged(nameof(FullSizeImage));
            }
        }

        public PreviewsPanelFriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        #endregion

        #region Ctor

        public FullSizePreviewTabViewModel(
            IDispatcherService dispatcherService,
            ICurrentStateService stateService,
            IPreviewsProvider previewsProvider,
            IItemPreviewsManager itemPreviewsManager)
            : base(stateService)
        {
            mDispatcherService = dispatcherService;
            mPreviewsProvider = previewsProvider;
            mItemPreviewsManager = itemPreviewsManager;

            mPreviewState = FullSizePreviewState.NotLoaded;
            FriendlyStateViewModel = new PreviewsPanelFriendlyStateViewModel();
            mTabSelectedImageMap = new Dictionary<IPreviewsPanelTabViewModel, IPreviewInfo>();
        }

        #endregion

        #region PreviewsPanelTabViewModel overrides

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // This tab is not chosen by item selection but is shown when a preview image is selected
            return TabViewModelStatus.NotAvailabe;
        }

        /// <summary>
        /// Subscribes five handlers: two for panel tab and selection events and three for
        /// file-system changes. OnDisabled unsubscribes exactly these five.
        /// </summary>
        protected override void OnEnabled()
        {
            MessageBus.RegisterEventHandler<MultiPreviewsPanelActiveTabChanged>(
                OnMultiPreviewsPanelActiveTabChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<PreviewsPanelTabImageSelectionChanged>(
                OnPreviewsPanelTabImageSelectionChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            MessageBus.UnregisterEventHandler<MultiPreviewsPanelActiveTabChanged>(
                OnMultiPreviewsPanelActiveTabChangedDomainEventHandler);
            MessageBus.UnregisterEventHandler<PreviewsPanelTabImageSelectionChanged>(
                OnPreviewsPanelTabImageSelectionChangedDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);

            // Runs after unsubscribing, so no further event can start a load. Cancelling keeps an
            // in-flight load from writing its result, and the displayed values are cleared.
            CancelCurrentOperations();
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            // Forgets every tab's remembered preview, so after this only new selection events can
            // bring the tab back.
            mTabSelectedImageMap.Clear();
            CancelCurrentOperations();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancels the shared token and resets every displayed value, with the state set back to
        /// NotLoaded. Loads write results only when their token is not cancelled, so a superseded
        /// load cannot overwrite these cleared values or a newer load's values.
        /// </summary>
        private void CancelCurrentOperations()
        {
            if (mTokenSource != null)
            {
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mTokenSource = null;
            }

            AssetName = null;
            PreviewName = null;
            FullSizeImage = null;
            mCurrentPreviewInfo = null;
            IsLoading = false;
            mPreviewState = FullSizePreviewState.NotLoaded;
            FriendlyStateViewModel.Hide();
        }

        /// <summary>
        /// Creates the source lazily, so every load started before the next cancellation gets the
        /// same token.
        /// </summary>
        private CancellationToken GetOrGenerateCancellation()
        {
            if (mTokenSource == null)
                mTokenSource = new CancellationTokenSource();

            return mTokenSource.Token;
        }

        /// <summary>
        /// An async void entry point called from event handlers. CancelCurrentOperations must run
        /// first, because it nulls the old token source and lets LoadImageAsync create a fresh
        /// token for this image. ShowMe runs only when the tab is not yet available, and ActivateMe
        /// runs only when the caller asks for it.
        /// </summary>
        private async void ShowImage(IPreviewInfo imageFileInfo, bool activate)
        {
            CancelCurrentOperations();

            if (!IsAvailable)
                ShowMe();

            if (activate)
                ActivateMe();

            await LoadImageAsync(imageFileInfo, false);
        }

        /// <summary>
        /// When isRefreshingPreviewOnly is true, the state and IsLoading are left untouched, so the
        /// image already on display stays bound while the new bitmap loads.
        /// </summary>
        private async Task LoadImageAsync(IPreviewInfo previewInfo, bool isRefreshingPreviewOnly)
        {
            var token = GetOrGenerateCancellation();

            if (!isRefreshingPreviewOnly)
            {
                mPreviewState = FullSizePreviewState.Loading;
                IsLoading = true;
            }

            try
            {
                try
                {
                    string errorMsg = null;
                    BitmapSource bitmap = null;

                    // A preview-backed info is cast to IImagePreview. If it is another type, the
                    // resulting InvalidCastException falls into the general catch below and is
                    // logged.
                    if (previewInfo.Preview != null)
                    {
                        // Preview item
                        var result = await mItemPreviewsManager.GetPreviewFullSizeAsync((IImagePreview)previewInfo.Preview, token);

                        if (result.HasImage)
                            bitmap = result.Image;
                        else
                            errorMsg = "Preview is missing";
                    }
                    else
                    {
                        // Direct file
                        var result = await mPreviewsProvider.GetFullSizeImageAsync(previewInfo.ImageFilePath, token);

                        if (result.IsSuccessful)
                            bitmap = result.Bitmap;
                        else
                            errorMsg = GetErrorMessage(result.Status);
                    }

                    // Results that arrive after cancellation are dropped. Without this check, a
                    // slow earlier load could replace the image of a newer selection or refill
                    // values that were cleared.
                    if (!token.IsCancellationRequested)
                    {
                        // On failure only the state and the message change; FullSizeImage is not
                        // touched here. The message may be null when GetErrorMessage does not map
                        // the status.
                        if (bitmap == null)
                        {
                            mPreviewState = FullSizePreviewState.Failed;
                            FriendlyStateViewModel.Show("ImageItemTypeIcon", errorMsg);
                        }
                        else
                        {
                            FullSizeImage = bitmap;
                            AssetName = previewInfo.AssetName;
                            PreviewName = previewInfo.Name;
                            mCurrentPreviewInfo = previewInfo;
                            mPreviewState = FullSizePreviewState.Loaded;
                            FriendlyStateViewModel.Hide();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Ignore
                }
                catch (Exception ex)
                {
                    // Logging is queued to the thread pool and not awaited. The load method
                    // finishes without waiting for it.
                    Task.Run(() => Log.Error(ex, "Error while loading previews"));
                }
            }
            finally
            {
                // IsLoading is reset only by a load that set it and was not superseded. A
                // cancelled load leaves IsLoading to CancelCurrentOperations or to the newer load.
                if (!isRefreshingPreviewOnly && !token.IsCancellationRequested)
                    IsLoading = false;
            }
        }

        /// <summary>
        /// Maps four failure statuses to user-facing text. Any other status returns null.
        /// </summary>
        private string GetErrorMessage(ImageGenerationStatus status)
        {
            switch (status)
            {
                case ImageGenerationStatus.UnsupportedFormat:
                    return "Preview is not supported";
                case ImageGenerationStatus.UnreadableImage:
                    return "Preview is not readable";
                case ImageGenerationStatus.NotFound:
                    return "Preview is missing";
                case ImageGenerationStatus.InaccessibleImage:
                    return "Preview is not accessible";
            }

            return null;
        }

        #endregion

        #region File change handling

        /// <summary>
        /// The first check avoids waiting for paths that are not on display. Because of
        /// ConfigureAwait(false), the code after the delay may run off the UI thread, so the reload
        /// is posted to the dispatcher at ApplicationIdle. The posted code checks the path again
        /// because the preview on display may change during the two seconds. Three events for the
        /// same file inside that window post three separate reloads.
        /// </summary>
        private async void HandleFileChangedInFS(FilePath filePath)
        {
            if (ShouldRefreshPreview(filePath))
            {
                await Task.Delay(TimeSpan.FromSeconds(IntervalToDelayRefreshInSeconds)).ConfigureAwait(false);

                Action refresh = () =>
                {
                    if (ShouldRefreshPreview(filePath))
                        LoadImageAsync(mCurrentPreviewInfo, true);
                };

                mDispatcherService.BeginInvoke(refresh, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// A path matches if it equals the underlying preview's file, when there is one, or the
        /// direct image path.
        /// </summary>
        private bool ShouldRefreshPreview(FilePath filePath)
        {
            return mCurrentPreviewInfo != null &&
                ((mCurrentPreviewInfo.Preview != null && mCurrentPreviewInfo.Preview.FilePath == filePath) ||
                mCurrentPreviewInfo.ImageFilePath == filePath);
        }

        #endregion

        #region Domain Event Handlers

        /// <summary>
        /// Switching to a tab that has a remembered, non-null preview shows it here and activates
        /// this tab. Tabs with no entry are ignored.
        /// </summary>
        private void OnMultiPreviewsPanelActiveTabChangedDomainEventHandler(MultiPreviewsPanelActiveTabChanged evnt)
        {
            if (evnt.ActiveTabViewModel != null && mTabSelectedImageMap.TryGetValue(evnt.ActiveTabViewModel, out var image))
            {
                if (image != null)
                    ShowImage(image, true);
            }
        }

        private void OnPreviewsPanelTabImageSelectionChangedDomainEventHandler(
            PreviewsPanelTabImageSelectionChanged evnt)
        {
            // A cleared selection forgets that tab. This tab is reset and hidden only when no tab
            // has a selection left.
            if (evnt.SelectedPreview == null)
            {
                mTabSelectedImageMap.Remove(evnt.TabViewModel);

                if (mTabSelectedImageMap.Count == 0)
                {
                    CancelCurrentOperations();
                    HideMe();
                }
            }
            else
            {
                // Activation happens only when the tab already had an entry. For example, tab A's
                // first selection is added and shown without activation, and a second selection in
                // tab A replaces the entry and activates this tab.
                var shouldActivate = false;

                IPreviewInfo image;
                if (mTabSelectedImageMap.TryGetValue(evnt.TabViewModel, out image))
                {
                    mTabSelectedImageMap[evnt.TabViewModel] = evnt.SelectedPreview;
                    shouldActivate = true;
                }
                else
                {
                    mTabSelectedImageMap.Add(evnt.TabViewModel, evnt.SelectedPreview);
                }

                // The image is shown if the source tab is active or if nothing is loaded yet.
                // Otherwise the selection is only remembered until that tab becomes active.
                if (evnt.TabViewModel.IsActiveTab || mPreviewState == FullSizePreviewState.NotLoaded)
                    ShowImage(evnt.SelectedPreview, shouldActivate);
            }
        }

        /// <summary>
        /// Creation, rename and last-write-time events all go to HandleFileChangedInFS. A rename
        /// passes the new path, so a file renamed onto the path on display triggers a reload.
        /// </summary>
        private void OnItemCreatedInFSDomainEventHandler(ItemCreatedInFS evnt)
        {
            HandleFileChangedInFS(evnt.ItemPath);
        }

        private void OnItemRenamedInFSDomainEventHandler(ItemRenamedInFS evnt)
        {
            HandleFileChangedInFS(evnt.NewItemPath);
        }

        private void OnItemLastWriteTimeChangedDomainEventHandler(ItemLastWriteTimeChangedInFS evnt)
        {
            HandleFileChangedInFS(evnt.ItemPath);
        }

        #endregion
    }
}
