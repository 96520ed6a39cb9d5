/*
 * Base for lightbox image view models. It keeps a thumbnail and a full-size preview, each with its
 * own load status. Derived classes override the two load methods, which do nothing here, and use
 * the Set methods to store finished images. They can cancel pending loads through the task
 * monitors and show an error state chosen from the full-size status. Disposal cancels any load
 * still pending.
 */
using Connecter.Model;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Connecter.ViewModels.Lightbox
{
    internal abstract class LightboxImageViewModelBase : BaseViewModel
    {
        protected readonly LightboxSettings mLightboxSettings;
        protected readonly IPreviewsProvider mPreviewsProvider;

        /// <summary>
        /// Each monitor stays set while a load is pending and is set back to null once cancelled;
        /// null means no load is pending.
        /// </summary>
        protected TaskMonitor<ImageResult> mThumbnailTaskMonitor;
        protected TaskMonitor<GeneratePreviewResult> mFullSizeTaskMonitor;

        protected BitmapSource mPreviewThumbnail;
        protected BitmapSource mPreviewFullSize;
        protected ImageStatus mPreviewThumbnailStatus;
        protected ImageStatus mPreviewFullSizeStatus;

        public BitmapSource PreviewThumbnail
        {
            get { return mPreviewThumbnail; }
            // Raises PropertyChanged on every set, even for the same bitmap, unlike the status
            // setters below.
            set
            {
                mPreviewThumbnail = value;
                OnPropertyChanged("PreviewThumbnail");
            }
        }
        public BitmapSource PreviewFullSize
        {
            get { return mPreviewFullSize; }
            protected set
            {
                mPreviewFullSize = value;
                OnPropertyChanged("PreviewFullSize");
            }
        }

        public ImageStatus PreviewThumbnailStatus
        {
            get
            {
                return mPreviewThumbnailStatus;
            }
            set
            {
                // An equal status returns early, so listeners get no notification for an unchanged
                // status.
                if (mPreviewThumbnailStatus == value) { return; }

                mPreviewThumbnailStatus = value;
                OnPropertyChanged("PreviewThumbnailStatus");
            }
        }
        public ImageStatus PreviewFullSizeStatus
        {
            get
            {
                return mPreviewFullSizeStatus;
            }
            set
            {
                if (mPreviewFullSizeStatus == value) { return; }

                mPreviewFullSizeStatus = value;
                OnPropertyChanged("PreviewFullSizeStatus");
            }
        }

        /// <summary>
        /// Always false; together with the command below, which does nothing, removing a preview is
        /// turned off for every lightbox image.
        /// </summary>
        public bool IsRemovingPreviewSupported
        {
            get { return false; }
        }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        #region Remove preview command

        private DelegateCommand mRemovePreviewCommand;
        public ICommand RemovePreviewCommand
        {
            get { return mRemovePreviewCommand; }
        }

        #endregion

        public LightboxImageViewModelBase(LightboxSettings lightboxSettings, IPreviewsProvider previewsProvider)
        {
            mLightboxSettings = lightboxSettings;
            mPreviewsProvider = previewsProvider;
            FriendlyStateViewModel = new FriendlyStateViewModel();

            // Empty action: running the command has no effect.
            mRemovePreviewCommand = new DelegateCommand(() => { });
        }

        /// <summary>
        /// Does nothing here; a derived class may override it.
        /// </summary>
        internal virtual void LoadPreviewThumbnail()
        {
        }

        internal virtual void LoadPreviewFullSize()
        {
        }

        internal void SetPreviewThumbnail(BitmapSource thumbnail)
        {
            // The image is set before the status, so a listener that reacts to Loaded can already
            // read the new bitmap.
            PreviewThumbnail = thumbnail;
            PreviewThumbnailStatus = ImageStatus.Loaded;
        }

        internal void SetFullSizePreview(BitmapSource image)
        {
            PreviewFullSize = image;
            PreviewFullSizeStatus = ImageStatus.Loaded;
        }

        protected void ShowErrorFriendlyStateBasedOnFullSizeStatus()
        {
            // Only Failed gives "Reading preview failed"; every other status, such as one not yet
            // loaded, gives "Preview not available".
            string reason = PreviewFullSizeStatus == ImageStatus.Failed ? "Reading preview failed" : "Preview not available";

            FriendlyStateViewModel.Show("ImageItemTypeIcon", reason);
        }

        protected void CancelAnyUnfinishedThumbnailLoading()
        {
            // The null check makes a second call a no-op, for example when a derived class cancels
            // before dispose cancels again.
            if (mThumbnailTaskMonitor != null)
            {
                mThumbnailTaskMonitor.CancelTask(TaskMonitorCancellationOptions.None);
                // Cleared after cancelling so that a new load can set up a new monitor.
                mThumbnailTaskMonitor = null;
            }
        }

        protected void CancelAnyUnfinishedFullsizeLoading()
        {
            if (mFullSizeTaskMonitor != null)
            {
                mFullSizeTaskMonitor.CancelTask(TaskMonitorCancellationOptions.None);
                mFullSizeTaskMonitor = null;
            }
        }

        /// <summary>
        /// Both pending loads are cancelled, so no load started by this object keeps running after
        /// dispose.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            CancelAnyUnfinishedThumbnailLoading();
            CancelAnyUnfinishedFullsizeLoading();
        }
    }
}
