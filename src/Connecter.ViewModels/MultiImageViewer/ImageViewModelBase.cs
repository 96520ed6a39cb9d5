/*
 * Base for one image tile in the multi-image viewer. Subclasses supply LoadImageAsync, and
 * LoadImage wraps it so that IsLoading is set for the duration and any exception stays inside. All
 * loads share one cancellation token that is created in the constructor and cancelled on dispose.
 * ChangeIndex sets the tile's 1-unit gap margin from its position, the parent's image count and
 * its fullscreen state. LoadingImageFailed maps failure statuses to icon-and-message states, and
 * the close command asks the parent to close this tile.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.ViewModels.Items;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.MultiImageViewer
{
    internal abstract class ImageViewModelBase : BaseViewModel, IContainImage
    {
        /// <summary>
        /// Width in device-independent units of each gap side applied by ChangeIndex.
        /// </summary>
        private const double MarginValue = 1;

        /// <summary>
        /// Read from the source once in the constructor, so every load started by this tile
        /// observes the single cancellation issued in OnDispose.
        /// </summary>
        private readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mCancellationTokenSource;

        protected readonly MultiImageViewerViewModel mParent;
        private BitmapSource mImage;
        private bool mIsLoading;
        private int mZoom;
        private bool mCanCloseImage;
        private Thickness mMargin = new Thickness();
        private DelegateCommand mCloseImageCommand;

        internal int Index { get; private set; }

        public BitmapSource Image
        {
            get { return mImage; }
            protected set
            {
                mImage = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        public bool IsLoading
        {
            get { return mIsLoading; }
            protected set
            {
                if (mIsLoading == value) return;
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public int Zoom
        {
            get { return mZoom; }
            set
            {
                if (mZoom == value) return;
                mZoom = value;
                OnPropertyChanged(nameof(Zoom));
            }
        }

        public bool CanCloseImage
        {
            get { return mCanCloseImage; }
            set
            {
                if (mCanCloseImage == value) return;
                mCanCloseImage = value;
                OnPropertyChanged(nameof(CanCloseImage));
            }
        }

        public ItemInfoViewModel ItemInfoViewModel { get; protected set; }

        public Thickness Margin
        {
            get { return mMargin; }
            set
            {
                if (mMargin == value) return;
                mMargin = value;
                OnPropertyChanged(nameof(Margin));
            }
        }

        public FriendlyStateViewModel FriendlyStateViewModel { get; }

        public ICommand CloseImageCommand => mCloseImageCommand;

        protected abstract Task LoadImageAsync(CancellationToken cancellation);

        public ImageViewModelBase(MultiImageViewerViewModel parent)
        {
            mParent = parent;
            mCloseImageCommand = new DelegateCommand(CloseImageAction);
            FriendlyStateViewModel = new FriendlyStateViewModel();

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellation = mCancellationTokenSource.Token;
        }

        private void CloseImageAction()
        {
            mParent.CloseMe(this);
        }

        /// <summary>
        /// Because this is async void, an exception escaping it would go to the synchronization
        /// context. The catch keeps load failures and cancellation after dispose from reaching it,
        /// and finally resets IsLoading in every case.
        /// </summary>
        public async void LoadImage()
        {
            IsLoading = true;
            try
            {
                await LoadImageAsync(mCancellation);
            }
            catch (Exception)
            {
                // Ignore background exceptions
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The margin depends on the parent's image count and fullscreen state at call time, so it
        /// must be recomputed when either changes. Thickness arguments are left, top, right,
        /// bottom. Trace for 4 images in fullscreen: index 0 gets right+bottom, 1 left+bottom, 2
        /// top+right, 3 left+top, a 2x2 grid. With 4 images not in fullscreen: 0 right, 1 left, 2
        /// right, 3 left.
        /// </summary>
        public void ChangeIndex(int index)
        {
            Index = index;

            // Checked first, so a single image (count 1) gets only a right margin and never
            // reaches the last-index branch.
            if (Index == 0)
            {
                if (mParent.IsInFullscreen && mParent.ImagesInternal.Count == 4)
                {
                    Margin = new Thickness(0, 0, MarginValue, MarginValue);
                }
                else
                {
                    Margin = new Thickness(0, 0, MarginValue, 0);
                }
            }
            else if (Index == (mParent.ImagesInternal.Count - 1))
            {
                if (mParent.IsInFullscreen && mParent.ImagesInternal.Count == 4)
                {
                    Margin = new Thickness(MarginValue, MarginValue, 0, 0);
                }
                else
                {
                    Margin = new Thickness(MarginValue, 0, 0, 0);
                }
            }
            else if (mParent.ImagesInternal.Count == 3)
            {
                if (index == 1)
                {
                    Margin = new Thickness(MarginValue, 0, MarginValue, 0);
                }
            }
            else if (mParent.ImagesInternal.Count == 4)
            {
                if (index == 1)
                {
                    if (mParent.IsInFullscreen)
                    {
                        Margin = new Thickness(MarginValue, 0, 0, MarginValue);
                    }
                    else
                    {
                        Margin = new Thickness(MarginValue, 0, 0, 0);
                    }
                }
                else if (index == 2)
                {
                    if (mParent.IsInFullscreen)
                    {
                        Margin = new Thickness(0, MarginValue, MarginValue, 0);
                    }
                    else
                    {
                        Margin = new Thickness(0, 0, MarginValue, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Statuses not listed here show no friendly state.
        /// </summary>
        protected void LoadingImageFailed(ImageGenerationStatus status)
        {
            switch (status)
            {
                case ImageGenerationStatus.ImageMissing:
                    FriendlyStateViewModel.Show("ImageFilesFilterIconGeometry", "The image is missing");
                    break;

                case ImageGenerationStatus.ImageNotReadable:
                    FriendlyStateViewModel.Show("ImageFilesFilterIconGeometry", "The image is not readable");
                    break;

                // ImageNotSupported deliberately shows the same message as ImageNotReadable.
                case ImageGenerationStatus.ImageNotSupported:
                    FriendlyStateViewModel.Show("ImageFilesFilterIconGeometry", "The image is not readable");
                    break;

                case ImageGenerationStatus.ImageNotAccessible:
                    FriendlyStateViewModel.Show("ImageFilesFilterIconGeometry", "The image is not accessible");
                    break;

                case ImageGenerationStatus.FileContentNotAvailableOnDisk:
                    FriendlyStateViewModel.Show("ImageFilesFilterIconGeometry", "The content of the asset is not available on disk");
                    break;
            }
        }

        /// <summary>
        /// Cancel runs before Dispose because cancelling an already disposed source throws
        /// ObjectDisposedException.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
        }
    }
}
