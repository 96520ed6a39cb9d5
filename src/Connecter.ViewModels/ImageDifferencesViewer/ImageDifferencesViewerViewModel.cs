/*
 * Runs a window that compares two images, loaded from file paths, from existing items or from
 * archive entries, and kept in mImages in display order. Image1 and Image2 keep the loading order,
 * while FirstImage and SecondImage follow IsSwitchedImageOrder, and RefreshOpacity blends them
 * when overlay mode is on. Changes to ShowDifferencesSettingsViewModel start a delayed Refresh,
 * which compares Image1 and Image2 off the UI thread and shows the result as ImageDiff on the
 * dispatcher. Keyboard shortcuts toggle fullscreen, overlay, order, orientation and differences.
 * Settings are loaded at the end of Initialize and saved in OnDispose, which also cancels pending
 * work and disposes the images.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Data;
using Connecter.Composition;
using Connecter.ViewModels.MultiImageViewer;
using Connecter.ViewModels.MultiImageViewer.Items;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Input;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using sybelio.Collections;
using sybelio.Diagnostics;
using Connecter.Media;
using sybelio.Presentation.WPF.Media;
using Connecter.Components.Lightbox;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    [ExportViewModel("ImageDifferencesViewerViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ImageDifferencesViewerViewModel : WindowAwareViewModelBase, IImageDifferencesViewerViewModel, ISupportFullscreen, IKeyDownInputHandler
    {
        #region Private fields

        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IDispatcherService mDispatcherService;
        /// <summary>
        /// Calls Refresh 0.4 seconds after being started; the settings view model's PropertyChanged
        /// handler starts it and OnDispose cancels it.
        /// </summary>
        private readonly DelayedOperationHelper mDelayedRefreshHelper;
        private readonly ImageDifferencesViewerSettingsProvider mSettingsProvider;
        /// <summary>
        /// Token of mCancellationTokenSource, passed to GetByFilePathsAsync; cancelling the source
        /// in OnDispose ends a pending load with OperationCanceledException, which Initialize
        /// swallows.
        /// </summary>
        private readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mCancellationTokenSource;

        /// <summary>
        /// Holds the images in display order; Images wraps it in mImagesCollectionView, so the
        /// Clear and Add calls in RefreshImageOrder reach bound views.
        /// </summary>
        private ObservableCollectionEx<ImageDifferencesImageViewModelBase> mImages;
        private ListCollectionView mImagesCollectionView;

        /// <summary>
        /// Loading order, set once by InitializeWithItems or InitializeWithArchiveEntries; these
        /// two are always the inputs of the difference computation.
        /// </summary>
        private ImageDifferencesImageViewModelBase mImage1;
        private ImageDifferencesImageViewModelBase mImage2;

        /// <summary>
        /// Display order: the same as Image1 and Image2 unless IsSwitchedImageOrder is on, in which
        /// case they are swapped.
        /// </summary>
        private ImageDifferencesImageViewModelBase mFirstImage;
        private ImageDifferencesImageViewModelBase mSecondImage;

        /// <summary>
        /// Result of RefreshImagesDifferences; replaced only on a successful comparison, otherwise
        /// it keeps its last value.
        /// </summary>
        private ImageDifferencesImageViewModelBase mImageDiff;

        private bool mIsInFullscreen;

        private LineOrientation mTransitionOrientation;

        private bool mIsSwitchedImageOrder;
        /// <summary>
        /// Overlay blend factor; RefreshOpacity gives it to Image2 and 1 - Opacity to Image1.
        /// </summary>
        private double mOpacity;

        private bool mShowTooltip;

        private bool mIsOverlayMode;
        #endregion

        #region Properties

        internal ILightboxSettings LightboxSettings
        {
            get;
            private set;
        }

        internal IPreviewsGenerator PreviewsGenerator
        {
            get;
            private set;
        }

        internal ItemsContextSpecificCommands ContextSpecificCommands
        {
            get;
            private set;
        }

        internal IReadOnlyList<ImageDifferencesImageViewModelBase> ImagesInternal
        {
            get { return mImages; }
        }

        public ICollectionView Images
        {
            get { return mImagesCollectionView; }
        }

        public ImageDifferencesImageViewModelBase Image1
        {
            get { return mImage1; }
            set 
            {
                if (mImage1 == value) return;

                mImage1 = value;
                OnPropertyChanged("Image1");
            }
        }

        public ImageDifferencesImageViewModelBase Image2
        {
            get { return mImage2; }
            set 
            {
                if (mImage2 == value) return;

                mImage2 = value;
                OnPropertyChanged("Image2");
            }
        }

        public ImageDifferencesImageViewModelBase FirstImage
        {
            get { return mFirstImage; }
            set 
            {
                if (mFirstImage == value) return;

                mFirstImage = value;
                OnPropertyChanged("FirstImage");
            }
        }

        public ImageDifferencesImageViewModelBase SecondImage
        {
            get { return mSecondImage; }
            set 
            {
                if (mSecondImage == value) return;

                mSecondImage = value;
                OnPropertyChanged("SecondImage");
            }
        }

        public ImageDifferencesImageViewModelBase ImageDiff
        {
            get { return mImageDiff; }
            set 
            {
                if (mImageDiff == value) return;

                mImageDiff = value;
                OnPropertyChanged("ImageDiff");
            }
        }

        public bool IsInFullscreen
        {
            get { return mIsInFullscreen; }
            set
            {
                if (mIsInFullscreen == value) return;

                mIsInFullscreen = value;
                OnPropertyChanged("IsInFullscreen");

                OnIsInFullScreenChanged();
            }
        }

        void OnIsInFullScreenChanged()
        {

        }

        public LineOrientation TransitionOrientation
        {
            get { return mTransitionOrientation; }
            set 
            {
                if (mTransitionOrientation == value) return;

                mTransitionOrientation = value;
                OnPropertyChanged("TransitionOrientation");
            }
        }

        public bool IsSwitchedImageOrder
        {
            get { return mIsSwitchedImageOrder; }
            set 
            {
                if (mIsSwitchedImageOrder == value) return;

                mIsSwitchedImageOrder = value;
                OnPropertyChanged("IsSwitchedImageOrder");

                // Reordering comes first so that RefreshOpacity assigns opacities to the already
                // swapped FirstImage and SecondImage.
                RefreshImageOrder();
                RefreshOpacity();
            }
        }

        void RefreshImageOrder()
        {
            // Until Initialize has set the images there is nothing to reorder; Initialize applies
            // an order switched meanwhile.
            if (Image1 == null || Image2 == null) return;

            // Rebuilds the collection instead of moving items, so afterwards it holds exactly
            // Image1 and Image2 in the chosen order.
            mImages.Clear();

            if (IsSwitchedImageOrder)
            {
                mImages.Add(Image2);
                mImages.Add(Image1);

                FirstImage = Image2;
                SecondImage = Image1;
            }
            else
            {
                mImages.Add(Image1);
                mImages.Add(Image2);

                FirstImage = Image1;
                SecondImage = Image2;
            }
        }
        
        public double Opacity
        {
            get { return mOpacity; }
            set 
            {
                if (mOpacity == value) return;

                mOpacity = value;
                OnPropertyChanged("Opacity");

                OnOpacityChanged();
            }
        }

        void OnOpacityChanged()
        {
            RefreshOpacity();
        }

        void RefreshOpacity()
        {
            // In overlay mode the two opacities always add up to 1, so the stack shows a blend.
            // Example: Opacity 0.3 in normal order gives FirstImage 0.7 and SecondImage 0.3.
            // Until Initialize has set the images there is nothing to change; Initialize applies
            // the opacity then.
            if (Image1 == null || Image2 == null) return;

            if (IsOverlayMode)
            {
                // Both branches give Image2 the value Opacity and Image1 the value 1 - Opacity,
                // because FirstImage is Image2 when switched: with Opacity 0.3 and switched order,
                // FirstImage (Image2) gets 0.3 and SecondImage (Image1) gets 0.7, as in normal
                // order, so switching changes only which image is stacked first.
                if (IsSwitchedImageOrder)
                {
                    FirstImage.Opacity = Opacity;
                    SecondImage.Opacity = 1 - Opacity;
                }
                else
                {
                    FirstImage.Opacity = 1 - Opacity;
                    SecondImage.Opacity = Opacity;
                }
            }
            else
            {
                // Outside overlay mode both images are fully opaque whatever Opacity holds;
                // Opacity is kept and used again once overlay mode comes back on.
                Image1.Opacity = 1;
                Image2.Opacity = 1;
            }
        }

        public bool ShowTooltip
        {
            get { return mShowTooltip; }
            set 
            {
                if (mShowTooltip == value) return;

                mShowTooltip = value;
                OnPropertyChanged("ShowTooltip");
            }
        }

        public bool IsOverlayMode
        {
            get { return mIsOverlayMode; }
            set
            {
                if (mIsOverlayMode == value) return;

                mIsOverlayMode = value;
                OnPropertyChanged("IsOverlayMode");

                // Recomputes the opacities so the blend appears, or both images return to full
                // opacity when overlay mode is turned off.
                RefreshOpacity();
            }
        }

        public DelegateCommand CloseTooltipCommand
        {
            get;
            private set;
        }

        void CloseTooltipCommandAction()
        {
            // Hides the tooltip and announces it on the MessageBus;
            // ShowImageDifferencesViewerTooltipMessage, handled by OnShowTooltipMessageHandler,
            // turns it back on.
            ShowTooltip = false;
            MessageBus.SendMessage(new ImageDifferencesViewerTooltipClosedMessage());
        }

        public ShowDifferencesSettingsViewModel ShowDifferencesSettingsViewModel
        {
            get;
            private set;
        }
        #endregion

        #region CTOR & Init

        [ImportingConstructor]
        public ImageDifferencesViewerViewModel(IItemsManager itemsManager,
                                               IMessageDialog messageDialog,
                                               ILightboxSettings lightboxSettings,
                                               IDispatcherService dispatcherService,
                                               IPreviewsGenerator previewsProvider,
                                               IComponentSettingsProvider componentSettingsProvider)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mDispatcherService = dispatcherService;
            PreviewsGenerator = previewsProvider;
            LightboxSettings = lightboxSettings;
            mSettingsProvider = new ImageDifferencesViewerSettingsProvider(componentSettingsProvider);

            CloseTooltipCommand = new DelegateCommand(CloseTooltipCommandAction);
            ShowDifferencesSettingsViewModel = new ShowDifferencesSettingsViewModel();
            // Any property change of the difference settings schedules a recomputation through
            // mDelayedRefreshHelper; OnDispose removes this subscription.
            ShowDifferencesSettingsViewModel.PropertyChanged += OnShowDifferencesSettingsViewModelPropertyChangedViewModel;

            // The fullscreen context menu command gets this view model as its ISupportFullscreen
            // target.
            ContextSpecificCommands = ItemsContextSpecificCommands.Create(new EnterExitFullScreenModeContextMenuCommand(this));

            mImages = new ObservableCollectionEx<ImageDifferencesImageViewModelBase>();
            mImagesCollectionView = new ListCollectionView(mImages);

            mDelayedRefreshHelper = new DelayedOperationHelper(TimeSpan.FromSeconds(0.4), Refresh);

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;

            // Registered for the lifetime of the view model; OnDispose unregisters the same
            // handler.
            MessageBus.RegistedMessageHandler<ShowImageDifferencesViewerTooltipMessage>(OnShowTooltipMessageHandler);
        }

        /// <summary>
        /// Being async void, it cannot be awaited by callers, so every exception is handled here:
        /// cancellation silently, anything else by logging.
        /// </summary>
        public async void Initialize(MultipleFilesContentSource source)
        {
            try
            {
                IEnumerable<IBaseItem> items = null;

                switch (source.Type)
                {
                    case FileContentSourceType.FilePath:
                        // Only this source awaits; mIsDisposed is checked afterwards so a window
                        // closed during the load gets no images.
                        items = await mItemsManager.GetByFilePathsAsync(source.FilePaths, mCancellation);
                        break;
                    case FileContentSourceType.Item:
                        items = source.Items;
                        break;
                    case FileContentSourceType.ArchiveEntry:
                        // Archive entries are added and loaded synchronously here, before any
                        // settings are read.
                        InitializeWithArchiveEntries(source.ArchiveEntries);
                        break;
                }

                // For archive entries, items stays null (their images are already in), and they
                // go on to load saved settings like the FilePaths and Items sources.
                if (mIsDisposed || (items == null && source.Type != FileContentSourceType.ArchiveEntry))
                {
                    //Disposed or invalid source => do nothing
                    return;
                }

                if (items != null)
                    InitializeWithItems(items);

                // LoadSettings runs after the images exist, so a difference refresh it starts has
                // Image1 and Image2 to compare.
                LoadSettings();
                // Applies the image order and the opacity for the starting state, because the
                // setters that usually call RefreshImageOrder and RefreshOpacity have not run yet,
                // or ran (a key or toggle pressed while loading) before the images were there.
                if (IsSwitchedImageOrder) RefreshImageOrder();
                RefreshOpacity();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while initializing");
            }
        }

        /// <returns>True if handled, else false</returns>
        public bool KeyDown(KeyInputEvent keyInputEvent)
        {
            // Escape first leaves fullscreen and only closes the window when not in fullscreen, so
            // from fullscreen two presses close it.
            if (keyInputEvent.Key == Key.Escape)
            {
                if (IsInFullscreen) IsInFullscreen = false;
                else CloseWindow();

                return true;
            }

            if (keyInputEvent.Key == Key.F)
            {
                ToggleFullscreen();

                return true;
            }

            if (keyInputEvent.Key == Key.D)
            {
                // The toggle goes through the settings view model and so also starts a delayed
                // difference refresh.
                ShowDifferencesSettingsViewModel.ShowDifferences = !ShowDifferencesSettingsViewModel.ShowDifferences;

                return true;
            }

            if (keyInputEvent.Key == Key.O)
            {
                IsOverlayMode = !IsOverlayMode;

                return true;
            }

            if (keyInputEvent.Key == Key.S)
            {
                IsSwitchedImageOrder = !IsSwitchedImageOrder;

                return true;
            }

            if (keyInputEvent.Key == Key.T)
            {
                // Anything other than Horizontal becomes Horizontal, so the key flips between the
                // two orientations.
                if (TransitionOrientation == LineOrientation.Horizontal) TransitionOrientation = LineOrientation.Vertical;
                else TransitionOrientation = LineOrientation.Horizontal;

                return true;
            }

            // Other keys are reported as unhandled so other handlers can take them.
            return false;
        }

        public void ToggleFullscreen()
        {
            IsInFullscreen = !IsInFullscreen;
        }

        void InitializeWithItems(IEnumerable<IBaseItem> items)
        {
            // The indexing below needs at least two items; any further items are added and loaded
            // but never compared.
            foreach (var item in items) //Only 2 items
            {
                mImages.Add(new ImageDifferencesImageViewModel(this, item));
            }

            // Starts loading every image before Image1 and Image2 are set, so later code can read
            // their Image.
            LoadImages();

            Image1 = mImages[0];
            Image2 = mImages[1];
            FirstImage = mImages[0];
            SecondImage = mImages[1];
        }

        void InitializeWithArchiveEntries(IEnumerable<ArchiveEntryPath> archiveEntries)
        {
            foreach (var archiveEntry in archiveEntries) //Only 2 items
            {
                mImages.Add(new ZipArchiveEntryImageViewModel(this, archiveEntry));
            }

            LoadImages();

            Image1 = mImages[0];
            Image2 = mImages[1];
            FirstImage = mImages[0];
            SecondImage = mImages[1];
        }

        private void LoadImages()
        {
            foreach (ImageDifferencesImageViewModelBase imageViewModel in mImages)
            {
                imageViewModel.LoadImage();
            }
        }

        void Refresh()
        {
            RefreshImagesDifferences();
        }

        async void RefreshImagesDifferences()
        {
            // After ConfigureAwait(false) the rest may run off the UI thread; with ShowDifferences
            // off the result is null and nothing happens, so the previous ImageDiff stays.
            var result = ShowDifferencesSettingsViewModel.ShowDifferences ? await GetDifferencesAsync().ConfigureAwait(false) : null;

            if (result != null)
            {
                if (result.Status == ImageDifferencesStatus.Successful)
                {
                    // ImageDiff is assigned through the dispatcher when the application is idle,
                    // since this point may be on a pool thread; only DifferenceImage1 of the
                    // result is shown.
                    mDispatcherService.OnApplicationIdle(() =>
                        {
                            ImageDiff = new ImageDifferencesImageViewModel(this, result.DifferenceImage1.ToBitmapSource());
                        });
                }
                else
                {
                    // Failed results, including those GetDifferencesAsync builds from exceptions,
                    // show their message; the returned task is not awaited.
                    mMessageDialog.ShowInfoAsync(result.ErrorMessage);
                }
            }
        }

        async Task<ImageDifferencesResult> GetDifferencesAsync()
        {
            ImageDifferencesResult result;

            try
            {
                // Compares in loading order with the current color and threshold, so
                // IsSwitchedImageOrder has no effect on the difference.
                result = await ImageDifferencesGenerator.GetDifferencesAsync(Image1.Image,
                                                                             Image2.Image,
                                                                             ShowDifferencesSettingsViewModel.Color,
                                                                             ShowDifferencesSettingsViewModel.Threshold).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception, for example from Image1 or Image2 still being null before
                // initialization, becomes a failed result with a generic message; logging runs on
                // the thread pool and is not awaited.
                Task.Run(() =>
                    {
                        Log.Error(ex, "Error while generating differences");
                    });

                result = ImageDifferencesResult.Failed("Unexpected error occured");
            }

            return result;
        }
        #endregion

        #region Settings

        void LoadSettings()
        {
            try
            {
                // The provider is initialized before its settings are read; any failure leaves the
                // settings view model at its defaults and is only logged.
                mSettingsProvider.Initialize();

                var settings = mSettingsProvider.ImageDifferencesViewerSettings;

                // These assignments go through the settings view model's properties, so if they
                // raise PropertyChanged they start a delayed difference refresh.
                ShowDifferencesSettingsViewModel.Color = settings.Color;
                // This is the difference settings' opacity, not this view model's overlay Opacity,
                // which is neither loaded nor saved.
                ShowDifferencesSettingsViewModel.Opacity = settings.Opacity;
                ShowDifferencesSettingsViewModel.Threshold = settings.Threshold;
                ShowDifferencesSettingsViewModel.ShowDifferences = settings.ShowDifferences;
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while loading settings");
                });
            }
        }

        void SaveSettings()
        {
            try
            {
                // Takes the provider's current settings, overwrites the four values and assigns
                // the object back; failures are only logged so disposal carries on.
                var settings = mSettingsProvider.ImageDifferencesViewerSettings;

                settings.Color = ShowDifferencesSettingsViewModel.Color;
                settings.Opacity = ShowDifferencesSettingsViewModel.Opacity;
                settings.Threshold = ShowDifferencesSettingsViewModel.Threshold;
                settings.ShowDifferences = ShowDifferencesSettingsViewModel.ShowDifferences;

                mSettingsProvider.ImageDifferencesViewerSettings = settings;
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    Log.Error(ex, "Error while saving settings");
                });
            }
        }
        #endregion

        #region Event Handlers

        void OnShowTooltipMessageHandler(ShowImageDifferencesViewerTooltipMessage m)
        {
            ShowTooltip = true;
        }

        void OnShowDifferencesSettingsViewModelPropertyChangedViewModel(object sender, PropertyChangedEventArgs e)
        {
            mDelayedRefreshHelper.StartDelayedOperation();
        }
        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();

            // Handlers are detached first so no message or settings change reaches the view model
            // while it is being torn down.
            MessageBus.UnregistedMessageHandler<ShowImageDifferencesViewerTooltipMessage>(OnShowTooltipMessageHandler);
            ShowDifferencesSettingsViewModel.PropertyChanged -= OnShowDifferencesSettingsViewModelPropertyChangedViewModel;

            // Saves before cancelling, while ShowDifferencesSettingsViewModel still holds the
            // values the user chose.
            SaveSettings();

            // Stops a pending delayed refresh and any file-path load still running in Initialize.
            mDelayedRefreshHelper.CancelDelayedOperation();
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();

            // Each image view model is disposed here; the collection itself is not cleared.
            foreach (ImageDifferencesImageViewModelBase image in mImages)
            {
                image.Dispose();
            }
        }
    }
}
