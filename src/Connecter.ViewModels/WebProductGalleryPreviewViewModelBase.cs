/*
 * Holds one product preview and loads its thumbnail in the background through the previews
 * manager. Each load is tracked by a TaskMonitor whose cancellation token is passed to the
 * manager, and the load's outcome is written to PreviewThumbnail and PreviewThumbnailStatus. The
 * lightbox command passes this preview back to the containing gallery view model. Disposing
 * cancels any load that has not finished.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using System.Windows;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.ViewModels
{
    /// <summary>
    /// One gallery thumbnail. Its status moves through loading, then loaded or failed; a null image
    /// counts as failed.
    /// </summary>
    internal class WebProductGalleryPreviewViewModelBase : PreviewContainingViewModelBase
    {
        protected readonly IWebProductPreviewsManager mPreviewsManager;
        protected readonly WebProductDetailsGalleryViewModelBase mContainingVM;
        /// <summary>
        /// Null when no load is being tracked; each load replaces it, and each cancel clears it.
        /// </summary>
        protected TaskMonitor<Connecter.Model.ImageResult> mThumbnailTaskMonitor;
        protected readonly IImagePreview mPreview;

        DelegateCommand mShowLightboxCommand;


        public override IImagePreview MainImagePreview
        {
            get { return mPreview; }
        }

        public ICommand ShowLightboxCommand
        {
            get { return mShowLightboxCommand; }
        }
        void ShowLightboxAction()
        {
            mContainingVM.ShowLightbox(this);
        }
        /// <summary>
        /// Always true, so the lightbox command is always enabled.
        /// </summary>
        bool CanShowLightbox()
        {
            return true;
        }
        public WebProductGalleryPreviewViewModelBase(IImagePreview preview,
                   IWebProductPreviewsManager previewsManager,
                   WebProductDetailsGalleryViewModelBase containingVM)
        {
            mPreview = preview;
            mPreviewsManager = previewsManager;
            mContainingVM = containingVM;

            mShowLightboxCommand = new DelegateCommand(ShowLightboxAction, CanShowLightbox);
        }
        internal void LoadPreviewThumbnail()
        {
            // Starting a new load cancels the previous one, so a late result cannot overwrite the
            // newer thumbnail.
            CancelAnyUnfinishedThumbnailLoading();

            PreviewThumbnailStatus = ImageStatus.Loading;

            mThumbnailTaskMonitor = new Connecter.TaskMonitor<ImageResult>();

            // Because the monitor's token is passed in, CancelTask can stop the manager's work for
            // this load.
            var task = mPreviewsManager.GetPreviewThumbnailAsync(mPreview, mThumbnailTaskMonitor.CancellationToken);

            mThumbnailTaskMonitor.AttachTo(task)
               .CaptureContext()
               .OnError(ex => { PreviewThumbnailStatus = ImageStatus.Failed; })
               .WhenDone(result =>
               {
                   var img = result.Image;

                   if (img == null)
                   {
                       PreviewThumbnailStatus = ImageStatus.Failed;
                       return;
                   }

                   // The image is assigned before the status turns Loaded, so anything that reacts
                   // to Loaded already finds the image.
                   PreviewThumbnail = img;
                   PreviewThumbnailStatus = ImageStatus.Loaded;
               });
        }
        void CancelAnyUnfinishedThumbnailLoading()
        {
            if (mThumbnailTaskMonitor != null)
            {
                mThumbnailTaskMonitor.CancelTask();
                // Setting the field to null makes a second cancel, for example a
                // LoadPreviewThumbnail followed by Dispose, do nothing.
                mThumbnailTaskMonitor = null;
            }
        }
        protected override void OnDispose()
        {
            base.OnDispose();

            CancelAnyUnfinishedThumbnailLoading();
        }
    }
}
