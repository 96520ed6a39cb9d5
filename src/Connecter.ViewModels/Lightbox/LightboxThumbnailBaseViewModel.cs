/*
 * Base view model for one lightbox thumbnail. It wraps an image preview, loads the thumbnail and
 * the full-size image through the previews manager, and keeps its sort index in step with the
 * preview. Each load cancels the earlier load of the same kind and replaces its TaskMonitor, so
 * only the latest request sets the status and image properties. Full-size loads read the
 * transparency options from the containing lightbox's settings. Subclasses decide whether
 * drag-drop and removal are allowed and supply the remove behaviour, and OnDispose unhooks the
 * preview event and cancels pending loads.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Lightbox
{
    internal abstract class LightboxThumbnailBaseViewModel : PreviewContainingViewModelBase
    {
        /// <summary>
        /// Owning lightbox, used here for its dispatcher, drop-mode flag, settings and collection
        /// refresh.
        /// </summary>
        protected LightboxViewModel mContainingVM;
        protected readonly IImagePreview mPreview;
        protected IPreviewsManager mPreviewsManager;
        /// <summary>
        /// Monitor of the current thumbnail load; null when no load has started or after it was
        /// cancelled.
        /// </summary>
        protected TaskMonitor<ImageResult> mThumbnailTaskMonitor;
        protected TaskMonitor<GetPreviewImageResult> mFullSizeTaskMonitor;
        protected DelegateCommand mRemovePreviewCommand;
        /// <summary>
        /// Created lazily on first access to ContextMenuViewModel, and disposed in OnDispose only
        /// if it was ever created.
        /// </summary>
        private LightboxThumbnailContextMenuViewModel mContextMenuViewModel;

        #region Public Properties

        public abstract bool IsDragDropSupported { get; }
        public abstract bool IsRemovingPreviewSupported { get; }
        public override IImagePreview MainImagePreview => mPreview;

        internal LightboxViewModel ContainingVM => mContainingVM;

        public DataObject DragData
        {
            get
            {
                // No data object is built when the subclass disallows drag-drop, so callers get
                // null.
                if (IsDragDropSupported == false)
                {
                    return null;
                }

                // The drop side must ask for this same format string to read this view model back
                // out of the data object.
                return DataObjectService.CreateDataObject("Lightbox.Thumbnails.DragFormat", this);
            }
        }

        public LightboxThumbnailContextMenuViewModel ContextMenuViewModel => mContextMenuViewModel ?? (mContextMenuViewModel = new LightboxThumbnailContextMenuViewModel(this));

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        public ICommand RemovePreviewCommand => mRemovePreviewCommand;

        /// <summary>
        /// Does nothing by default; subclasses override it, and the command only allows it while
        /// CanRemovePreview returns true.
        /// </summary>
        protected virtual void RemovePreviewAction() { }
        protected bool CanRemovePreview()
        {
            if (IsRemovingPreviewSupported == false)
            {
                return false;
            }
            return true;
        }

        #endregion Public Properties

        #region Constructors

        public LightboxThumbnailBaseViewModel(IImagePreview preview, LightboxViewModel containingVM, IPreviewsManager previewsManager)
        {
            mPreview = preview;
            mContainingVM = containingVM;
            mPreviewsManager = previewsManager;

            // Starts from the preview's index; later changes arrive through
            // OnPreviewPropertyChangedEventHandler.
            mIndex = mPreview.Index;
            FriendlyStateViewModel = new FriendlyStateViewModel();
            // The command evaluates CanRemovePreview, so it follows the subclass's
            // IsRemovingPreviewSupported.
            mRemovePreviewCommand = new DelegateCommand(RemovePreviewAction, CanRemovePreview);

            // Removed again in OnDispose; until then the preview's event keeps a reference to this
            // view model.
            mPreview.PropertyChanged += OnPreviewPropertyChangedEventHandler;
        }

        #endregion Constructors

        internal void LoadPreviewThumbnail()
        {
            // Cancelling first stops an earlier, slower request from overwriting the status set by
            // this one.
            CancelAnyUnfinishedThumbnailLoading();
            PreviewThumbnailStatus = ImageStatus.Loading;
            // A new monitor for each load; its token is the one passed to the manager.
            mThumbnailTaskMonitor = new TaskMonitor<ImageResult>();

            var task = mPreviewsManager.GetPreviewThumbnailAsync(MainImagePreview, mThumbnailTaskMonitor.CancellationToken);
            mThumbnailTaskMonitor.AttachTo(task)
                                 .CaptureContext()
                                 .OnError(ex =>
                                 {
                                     // Any exception only marks the thumbnail as failed; unlike
                                     // the full-size path, no message is shown.
                                     PreviewThumbnailStatus = ImageStatus.Failed;
                                 })
                                 .WhenDone(result =>
                                 {
                                     var image = result.Image;
                                     if (image != null)
                                     {
                                         PreviewThumbnail = image;
                                         PreviewThumbnailStatus = ImageStatus.Loaded;
                                     }
                                     else
                                     {
                                         // A null image counts as NotAvailable when the file is
                                         // reported missing and as Error otherwise.
                                         PreviewThumbnailStatus = result.IsImageMissing ? ImageStatus.NotAvailable : ImageStatus.Failed;
                                     }
                                 });
        }

        internal void LoadPreviewFullSize()
        {
            CancelAnyUnfinishedFullsizeLoading();
            PreviewFullSizeStatus = ImageStatus.Loading;

            mFullSizeTaskMonitor = new TaskMonitor<GetPreviewImageResult>();
            // The options are read when the request starts, so a later change to LightboxSettings
            // only affects loads started afterwards.
            Task<GetPreviewImageResult> task = mPreviewsManager.GetPreviewFullSizeAsync(
                MainImagePreview, 
                UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead,
                mContainingVM.LightboxSettings.ImageGenerationOptions, 
                mFullSizeTaskMonitor.CancellationToken);
            mFullSizeTaskMonitor.AttachTo(task)
                                .CaptureContext()
                                .OnError(ex =>
                                {
                                    PreviewFullSizeStatus = ImageStatus.Failed;
                                    // An exception shows the same generic text that
                                    // ShowErrorFriendlyState uses for an unrecognised status.
                                    FriendlyStateViewModel.Show("ImageItemTypeIcon", "Unexpected error occured");
                                })
                                .WhenDone(result =>
                                {
                                    switch (result.Status)
                                    {
                                        case GetPreviewImageStatus.Sucess:
                                            // Only this branch sets PreviewFullSize; every other
                                            // status leaves the previous image as it was.
                                            PreviewFullSize = result.Image;
                                            PreviewFullSizeStatus = ImageStatus.Loaded;
                                            break;
                                        // Missing or unavailable files end as NotAvailable, while any
                                        // other non-success status ends as Error. Both cases show
                                        // a friendly message.
                                        case GetPreviewImageStatus.ImageMissing:
                                        case GetPreviewImageStatus.FileContentNotAvailableOnDisk:
                                            PreviewFullSizeStatus = ImageStatus.NotAvailable;
                                            ShowErrorFriendlyState(result.Status);
                                            break;
                                        default:
                                            PreviewFullSizeStatus = ImageStatus.Failed;
                                            ShowErrorFriendlyState(result.Status);
                                            break;
                                    }
                                });
        }

        /// <summary>
        /// CancelContinuations means the error and done callbacks of the cancelled load never
        /// run. The field is cleared so that a second cancel is a no-op.
        /// </summary>
        private void CancelAnyUnfinishedThumbnailLoading()
        {
            if (mThumbnailTaskMonitor != null)
            {
                mThumbnailTaskMonitor.CancelTask(TaskMonitorCancellationOptions.CancelContinuations);
                mThumbnailTaskMonitor = null;
            }
        }

        private void CancelAnyUnfinishedFullsizeLoading()
        {
            if (mFullSizeTaskMonitor != null)
            {
                mFullSizeTaskMonitor.CancelTask(TaskMonitorCancellationOptions.CancelContinuations);
                mFullSizeTaskMonitor = null;
            }
        }

        /// <summary>
        /// Maps a status to the text shown over the image. For example, PreviewSizeNotSupported
        /// falls to the default branch in the caller and ends as Failed, but it still gets its own
        /// text here, while any unlisted status gets the generic text.
        /// </summary>
        private void ShowErrorFriendlyState(GetPreviewImageStatus status)
        {
            String friendlyState = null;
            switch (status)
            {
                case GetPreviewImageStatus.ImageMissing:
                    friendlyState = "Preview is missing";
                    break;
                case GetPreviewImageStatus.PreviewSizeNotSupported:
                    friendlyState = "Preview size is not available";
                    break;
                case GetPreviewImageStatus.FileContentNotAvailableOnDisk:
                    friendlyState = "The content of the preview is not available on disk";
                    break;
                default:
                    friendlyState = "Unexpected error occured";
                    break;
            }

            FriendlyStateViewModel.Show("ImageItemTypeIcon", friendlyState);
        }

        protected override void OnIndexChanged()
        {
            base.OnIndexChanged();
            // Any index change, whether local or from the preview, asks the containing lightbox to
            // refresh its collection view.
            mContainingVM.RefreshCollectionView();
        }

        private void OnPreviewPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // The update is queued on the lightbox's dispatcher rather than run inline, so Index
            // is set on that dispatcher after the event returns.
            mContainingVM.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (e.PropertyName == nameof(mPreview.Index))
                    {
                        // While the lightbox is in drop mode, index changes from the preview are
                        // ignored and this view model keeps its current Index.
                        if (mContainingVM.IsInDropMode == false)
                        {
                            Index = mPreview.Index;
                        }
                    }
                }));
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unsubscribed first, so no new index updates get queued for this view model once it
            // is disposed.
            mPreview.PropertyChanged -= OnPreviewPropertyChangedEventHandler;

            CancelAnyUnfinishedThumbnailLoading();
            CancelAnyUnfinishedFullsizeLoading();

            if (mContextMenuViewModel != null)
            {
                mContextMenuViewModel.Dispose();
            }
        }
    }
}
