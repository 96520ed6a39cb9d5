using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.ViewModels.Items;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    /// <summary>
    /// View model responsible for encapsulating a <see cref="BitmapSource"/> (verified via <see cref="IContainImage"/>)
    /// which is used by <see cref="ImageDifferencesViewerViewModel"/> to show left, right and differences
    /// images.
    /// </summary>
    internal abstract class ImageDifferencesImageViewModelBase : BaseViewModel, IContainImage
    {
        #region Constants
        /// <summary>
        /// Token from mCancellationTokenSource, handed to every LoadImageAsync call so that
        /// disposing the view model cancels a load in progress.
        /// </summary>
        readonly CancellationToken mCancellation;
        readonly CancellationTokenSource mCancellationTokenSource;
        #endregion

        #region Internal members
        /// <summary>
        /// Keep a reference to the parent view model
        /// to perform lookups and issue actions.
        /// </summary>
        protected readonly ImageDifferencesViewerViewModel mParent;
        #endregion

        #region Instance fields
        BitmapSource mImage;
        bool mIsLoading;
        int mZoom;
        double mOpacity;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the actual system image.
        /// </summary>
        public BitmapSource Image 
        {
            get { return mImage; }
            // No equality check, so setting the same bitmap still notifies bindings.
            protected set
            {
                mImage = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Gets a value indicating if this view model is loading a given
        /// information.
        /// </summary>
        public bool IsLoading
        {
            get { return mIsLoading; }
            protected set
            {
                if (mIsLoading == value) { return; }
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Gets or sets the zoom (preview size, 200, 512, 1024, 2048, 4096- zero is ALL).
        /// </summary>
        public int Zoom
        {
            get { return mZoom; }
            set
            {
                if (mZoom == value) { return; }
                mZoom = value;
                OnPropertyChanged("Zoom");
            }
        }

        /// <summary>
        /// Gets or sets the image opacity, defining how opaque (transparent)
        /// it will appear in the view model.
        /// </summary>
        public double Opacity
        {
            get { return mOpacity; }
            set
            {
                if (mOpacity == value) { return; }
                mOpacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        /// <summary>
        /// View model representing the item related to this image.
        /// </summary>
        public ItemInfoViewModel ItemInfoViewModel { get; protected set; }
        #endregion

        #region Creation and initialization
        /// <summary>
        /// Creates the image view model for the given parent.
        /// </summary>
        public ImageDifferencesImageViewModelBase(ImageDifferencesViewerViewModel parent)
        {
            mParent = parent;
            ItemInfoViewModel = new ItemInfoViewModel();

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
        }

        /// <summary>
        /// Loads the image represented by this view model, calling derivatives implementations of <see cref="LoadImageAsync"/> in order to
        /// create the system image.
        /// </summary>
        public async void LoadImage()
        {
            try
            {
                IsLoading = true;
                // LoadImage is async void, so all failures, cancellation included, are caught and
                // written to the debug output only.
                await LoadImageAsync(mCancellation);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            finally
            {
                // Reset whether the load succeeds, fails or is cancelled.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Loads the image, implemented by derived view models.
        /// </summary>
        protected abstract Task LoadImageAsync(CancellationToken cancellation);

        protected override void OnDispose()
        {
            base.OnDispose();
            // Cancel runs before Dispose so that an in-flight load sees the cancellation. After
            // disposal, a later LoadImage would pass an already cancelled token.
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
        }
        #endregion
    }
}
