using Connecter.Model;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using sybelio.Presentation.WPF.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel.Composition;
using Connecter.Composition;

using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.ImageComparer
{
    /// <summary>
    /// Image comparer ViewModel
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ImageComparerViewModel")]
    public class ImageComparerViewModel : BaseViewModel, IImageComparerViewModel
    {
        #region Private Members

        /// <summary>
        /// Message dialog for report errors
        /// </summary>
        private IMessageDialog mMessageDialog;

        /// <summary>
        /// Image comparer manager
        /// </summary>
        private ImageComparerManager mImageComparerManager;

        /// <summary>
        /// Comparison result
        /// </summary>
        private ComparisonResult mComparisonResult;

        /// <summary>
        /// Content Scale
        /// </summary>
        private double mContentScale;

        /// <summary>
        /// Content Offset X
        /// </summary>
        private double mContentOffsetX;

        /// <summary>
        /// Content Offset Y
        /// </summary>
        private double mContentOffsetY;

        /// <summary>
        /// First bitmap
        /// </summary>
        private BitmapSource mFirstImage;

        /// <summary>
        /// Second bitmap
        /// </summary>
        private BitmapSource mSecondImage;

        /// <summary>
        /// Difference only image
        /// </summary>
        private BitmapSource mDiffOnlyImage;

        /// <summary>
        /// Image difference 0
        /// </summary>
        private BitmapSource mImageDiff0;

        /// <summary>
        /// Image difference 90
        /// </summary>
        private BitmapSource mImageDiff90;

        /// <summary>
        /// Image difference 180
        /// </summary>
        private BitmapSource mImageDiff180;

        /// <summary>
        /// Image difference 270
        /// </summary>
        private BitmapSource mImageDiff270;
        
        /// <summary>
        /// Image difference Flip X
        /// </summary>
        private BitmapSource mImageDiffFlipX;

        /// <summary>
        /// Image difference Flip Y
        /// </summary>
        private BitmapSource mImageDiffFlipY;

        /// <summary>
        /// Image difference XY
        /// </summary>
        private BitmapSource mImageDiffFlipXY;

        /// <summary>
        /// Flag to save is the option Rotation 90 should be activated
        /// </summary>
        private bool mIsRotation90 = false;

        /// <summary>
        /// Flag to save is the option Rotation 180 should be activated
        /// </summary>
        private bool mIsRotation180 = false;

        /// <summary>
        /// Flag to save is the option Rotation 270 should be activated
        /// </summary>
        private bool mIsRotation270 = false;

        /// <summary>
        /// Flag to save is the option FlipX should be activated
        /// </summary>
        private bool mIsFlipX = false;

        /// <summary>
        /// Flag to save is the option FlipY should be activated
        /// </summary>
        private bool mIsFlipY = false;

        /// <summary>
        /// Flag to save is the option FlipXY should be activated
        /// </summary>
        private bool mIsFlipXY = false;

        /// <summary>
        /// Flag to know if the images are being comparing
        /// </summary>
        private bool mIsComparing = false;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// First image file name
        /// </summary>
        private string mFirstImageFileName = "First image to compare";
        /// <summary>
        /// Second image file name
        /// </summary>
        private string mSecondImageFileName = "Second image to compare";
        /// <summary>
        /// Comparison in formation about image 1
        /// </summary>
        private string mStatistics0 = EMPTY_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image 2
        /// </summary>
        private string mStatistics90 = EMPTY_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image 3
        /// </summary>
        private string mStatistics180 = EMPTY_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image 4
        /// </summary>
        private string mStatistics270 = EMPTY_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image FlipX
        /// </summary>
        private string mStatisticsFlipX = EMPTY_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image FlipY
        /// </summary>
        private string mStatisticsFlipY = EMPTY_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image FlipXY
        /// </summary>
        private string mStatisticsFlipXY = EMPTY_STATISTIC_STRING;

        /// <summary>
        /// Comparison in formation about image 0 pixels
        /// </summary>
        private string mPixelStatistics0 = EMPTY_PIXEL_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image 90 pixels
        /// </summary>
        private string mPixelStatistics90 = EMPTY_PIXEL_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image 180 pixels
        /// </summary>
        private string mPixelStatistics180 = EMPTY_PIXEL_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image 270 pixels
        /// </summary>
        private string mPixelStatistics270 = EMPTY_PIXEL_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image FlipX pixels
        /// </summary>
        private string mPixelStatisticsFlipX = EMPTY_PIXEL_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image FlipY pixels
        /// </summary>
        private string mPixelStatisticsFlipY = EMPTY_PIXEL_STATISTIC_STRING;
        /// <summary>
        /// Comparison in formation about image FlipXY pixels
        /// </summary>
        private string mPixelStatisticsFlipXY = EMPTY_PIXEL_STATISTIC_STRING;

        /// <summary>
        /// Content Scale
        /// </summary>
        public double ContentScale
        {
            get
            {
                return this.mContentScale;
            }
            set
            {
                // Exact double comparison is enough here; it only stops notifications when the
                // same value is written back, such as during pan/zoom binding updates.
                if (this.mContentScale == value)
                {
                    return;
                }
                this.mContentScale = value;
                this.OnPropertyChanged(nameof(ContentScale));
            }
        }

        /// <summary>
        /// Content Offset X
        /// </summary>
        public double ContentOffsetX
        {
            get
            {
                return this.mContentOffsetX;
            }
            set
            {
                if (this.mContentOffsetX == value)
                {
                    return;
                }
                this.mContentOffsetX = value;
                this.OnPropertyChanged(nameof(ContentOffsetX));
            }
        }

        /// <summary>
        /// Content Offset Y
        /// </summary>
        public double ContentOffsetY
        {
            get
            {
                return this.mContentOffsetY;
            }
            set
            {
                if (this.mContentOffsetY == value)
                {
                    return;
                }
                this.mContentOffsetY = value;
                this.OnPropertyChanged(nameof(ContentOffsetY));
            }
        }

        /// <summary>
        /// First image file name property
        /// </summary>
        public string FirstImageFileName
        {
            get { return mFirstImageFileName; }
            set
            {
                mFirstImageFileName = value;
                OnPropertyChanged(nameof(FirstImageFileName));
            }
        }

        /// <summary>
        /// Second image file name property
        /// </summary>
        public string SecondImageFileName
        {
            get { return mSecondImageFileName; }
            set
            {
                mSecondImageFileName = value;
                OnPropertyChanged(nameof(SecondImageFileName));
            }
        }


        /// <summary>
        /// First image to compare
        /// </summary>
        public BitmapSource FirstImage
        {
            get { return mFirstImage; }
            set
            {
                mFirstImage = value;
                OnPropertyChanged(nameof(FirstImage));
                // Raises a change for CanExecuteComparison too, because that value is computed
                // from both images and IsComparing and has no setter of its own.
                OnPropertyChanged(nameof(CanExecuteComparison));
            }
        }

        /// <summary>
        /// Second image to compare
        /// </summary>
        public BitmapSource SecondImage
        {
            get { return mSecondImage; }
            set
            {
                mSecondImage = value;
                OnPropertyChanged(nameof(SecondImage));
                // Same reason as for FirstImage: a null second image must disable comparison.
                OnPropertyChanged(nameof(CanExecuteComparison));
            }
        }

        /// <summary>
        /// Difference only pixels image
        /// </summary>
        public BitmapSource DiffOnlyImage
        {
            get { return mDiffOnlyImage; }
            set
            {
                mDiffOnlyImage = value;
                OnPropertyChanged(nameof(DiffOnlyImage));
            }
        }

        /// <summary>
        /// Difference image 0 property
        /// </summary>
        public BitmapSource ImageDiff0
        {
            get { return mImageDiff0; }
            set
            {
                mImageDiff0 = value;
                OnPropertyChanged(nameof(ImageDiff0));
            }
        }

        /// <summary>
        /// Difference image 90 property
        /// </summary>
        public BitmapSource ImageDiff90
        {
            get { return mImageDiff90; }
            set
            {
                mImageDiff90 = value;
                OnPropertyChanged(nameof(ImageDiff90));
            }
        }

        /// <summary>
        /// Difference image 180 property
        /// </summary>
        public BitmapSource ImageDiff180
        {
            get { return mImageDiff180; }
            set
            {
                mImageDiff180 = value;
                OnPropertyChanged(nameof(ImageDiff180));
            }
        }

        /// <summary>
        /// Difference image 270 property
        /// </summary>
        public BitmapSource ImageDiff270
        {
            get { return mImageDiff270; }
            set
            {
                mImageDiff270 = value;
                OnPropertyChanged(nameof(ImageDiff270));
            }
        }    
    
        /// <summary>
        /// Difference image Flip X property
        /// </summary>
        public BitmapSource ImageDiffFlipX
        {
            get { return mImageDiffFlipX; }
            set
            {
                mImageDiffFlipX = value;
                OnPropertyChanged(nameof(ImageDiffFlipX));
            }
        }

        /// <summary>
        /// Difference image Flip Y
        /// </summary>
        public BitmapSource ImageDiffFlipY
        {
            get { return mImageDiffFlipY; }
            set
            {
                mImageDiffFlipY = value;
                OnPropertyChanged(nameof(ImageDiffFlipY));
            }
        }
        
        /// <summary>
        /// Difference image Flip XY
        /// </summary>
        public BitmapSource ImageDiffFlipXY
        {
            get { return mImageDiffFlipXY; }
            set
            {
                mImageDiffFlipXY = value;
                OnPropertyChanged(nameof(ImageDiffFlipXY));
            }
        }

        /// <summary>
        /// Difference statistics without any rotation
        /// </summary>
        public string Statistics0
        {
            get { return mStatistics0; }
            set
            {
                mStatistics0 = value;
                OnPropertyChanged(nameof(Statistics0));
            }
        }

        /// <summary>
        /// Difference statistics with a 90º rotation
        /// </summary>
        public string Statistics90
        {
            get { return mStatistics90; }
            set
            {
                mStatistics90 = value;
                OnPropertyChanged(nameof(Statistics90));
            }
        }

        /// <summary>
        /// Difference statistics with a 180º rotation
        /// </summary>
        public string Statistics180
        {
            get { return mStatistics180; }
            set
            {
                mStatistics180 = value;
                OnPropertyChanged(nameof(Statistics180));
            }
        }

        /// <summary>
        /// Difference statistics with a 270º rotation
        /// </summary>
        public string Statistics270
        {
            get { return mStatistics270; }
            set
            {
                mStatistics270 = value;
                OnPropertyChanged(nameof(Statistics270));
            }
        }

        /// <summary>
        /// Difference statistics with FlipX
        /// </summary>
        public string StatisticsFlipX
        {
            get { return mStatisticsFlipX; }
            set
            {
                mStatisticsFlipX = value;
                OnPropertyChanged(nameof(StatisticsFlipX));
            }
        }

        /// <summary>
        /// Difference statistics with FlipY
        /// </summary>
        public string StatisticsFlipY
        {
            get { return mStatisticsFlipY; }
            set
            {
                mStatisticsFlipY = value;
                OnPropertyChanged(nameof(StatisticsFlipY));
            }
        }

        /// <summary>
        /// Difference statistics with FlipXY
        /// </summary>
        public string StatisticsFlipXY
        {
            get { return mStatisticsFlipXY; }
            set
            {
                mStatisticsFlipXY = value;
                OnPropertyChanged(nameof(StatisticsFlipXY));
            }
        }

        /// <summary>
        /// Difference statistics in images without any rotation
        /// </summary>
        public string PixelStatistics0
        {
            get { return mPixelStatistics0; }
            set
            {
                mPixelStatistics0 = value;
                OnPropertyChanged(nameof(PixelStatistics0));
            }
        }

        /// <summary>
        /// Difference statistics in images with a 90º rotation
        /// </summary>
        public string PixelStatistics90
        {
            get { return mPixelStatistics90; }
            set
            {
                mPixelStatistics90 = value;
                OnPropertyChanged(nameof(PixelStatistics90));
            }
        }

        /// <summary>
        /// Difference statistics in images with a 180º rotation
        /// </summary>
        public string PixelStatistics180
        {
            get { return mPixelStatistics180; }
            set
            {
                mPixelStatistics180 = value;
                OnPropertyChanged(nameof(PixelStatistics180));
            }
        }

        /// <summary>
        /// Difference statistics in images with a 270º rotation
        /// </summary>
        public string PixelStatistics270
        {
            get { return mPixelStatistics270; }
            set
            {
                mPixelStatistics270 = value;
                OnPropertyChanged(nameof(PixelStatistics270));
            }
        }

        /// <summary>
        /// Difference statistics in images with Flip X
        /// </summary>
        public string PixelStatisticsFlipX
        {
            get { return mPixelStatisticsFlipX; }
            set
            {
                mPixelStatisticsFlipX = value;
                OnPropertyChanged(nameof(PixelStatisticsFlipX));
            }
        }

        /// <summary>
        /// Difference statistics in images with Flip Y
        /// </summary>
        public string PixelStatisticsFlipY
        {
            get { return mPixelStatisticsFlipY; }
            set
            {
                mPixelStatisticsFlipY = value;
                OnPropertyChanged(nameof(PixelStatisticsFlipY));
            }
        }

        /// <summary>
        /// Difference statistics in images with Flip X and Y
        /// </summary>
        public string PixelStatisticsFlipXY
        {
            get { return mPixelStatisticsFlipXY; }
            set
            {
                mPixelStatisticsFlipXY = value;
                OnPropertyChanged(nameof(PixelStatisticsFlipXY));
            }
        }

        /// <summary>
        /// Property to determinate if rotation0 is activated or not
        /// </summary>
        private bool mIsRotation0 = true;
        public bool IsRotation0
        {
            get
            {
                return mIsRotation0;
            }
            set
            {
                // Skips equal values so a radio group that writes the same value again does not
                // rebuild the image.
                if (mIsRotation0 == value)
                {
                    return;
                }
                mIsRotation0 = value;
                // Only switching an option on redraws the pixel image; switching it off does
                // nothing, since turning another option on is expected to set the new image.
                if (mIsRotation0)
                {
                    ShowPixelDifferentageImage(TransformationType.Rotation0);
                }
            }
        }

        /// <summary>
        /// Property to determinate if rotation90 is activated or not
        /// </summary>
        public bool IsRotation90
        {
            get
            {
                return mIsRotation90;
            }
            set
            {
                if (mIsRotation90 == value)
                {
                    return;
                }
                mIsRotation90 = value;
                if (mIsRotation90)
                {
                    ShowPixelDifferentageImage(TransformationType.Rotation90);
                }
            }
        }

        /// <summary>
        /// Property to determinate if rotation180 is activated or not
        /// </summary>
        public bool IsRotation180
        {
            get
            {
                return mIsRotation180;
            }
            set
            {
                if (mIsRotation180 == value)
                {
                    return;
                }
                mIsRotation180 = value;
                // Setters raise no PropertyChanged for the flag itself, so the view's own binding
                // is the only thing that keeps the selection in sync.
                if (IsRotation180)
                {
                    ShowPixelDifferentageImage(TransformationType.Rotation180);
                }
            }
        }

        /// <summary>
        /// Property to determinate if rotation270 is activated or not
        /// </summary>
        public bool IsRotation270
        {
            get
            {
                return mIsRotation270;
            }
            set
            {
                if (mIsRotation270 == value)
                {
                    return;
                }
                mIsRotation270 = value;
                if (mIsRotation270)
                {
                    ShowPixelDifferentageImage(TransformationType.Rotation270);
                }
            }
        }

        /// <summary>
        /// Property to determinate if FlipX is activated or not
        /// </summary>
        public bool IsFlipX
        {
            get
            {
                return mIsFlipX;
            }
            set
            {
                if (mIsFlipX == value)
                {
                    return;
                }
                mIsFlipX = value;
                if (mIsFlipX)
                {
                    ShowPixelDifferentageImage(TransformationType.FlipX);
                }
            }
        }

        /// <summary>
        /// Property to determinate if FlipY is activated or not
        /// </summary>
        public bool IsFlipY
        {
            get
            {
                return mIsFlipY;
            }
            set
            {
                if (mIsFlipY == value)
                {
                    return;
                }
                mIsFlipY = value;
                if (IsFlipY)
                {
                    ShowPixelDifferentageImage(TransformationType.FlipY);
                }
            }
        }

        /// <summary>
        /// Property to determinate if FlipXY is activated or not
        /// </summary>
        public bool IsFlipXY
        {
            get
            {
                return mIsFlipXY;
            }
            set
            {
                if (mIsFlipXY == value)
                {
                    return;
                }
                mIsFlipXY = value;
                if (IsFlipXY)
                {
                    ShowPixelDifferentageImage(TransformationType.FlipXY);
                }
            }
        }

        /// <summary>
        /// Property to determine which is the selected transformation type
        /// </summary>
        private TransformationType SelectedTransformationType
        {
            get
            {
                // Rotation0 is the fallback when no flag is set; the checks run in a fixed order,
                // so if several flags are true the first one in this chain wins.
                TransformationType selectedTransformationType = TransformationType.Rotation0;
                if (IsRotation90)
                {
                    selectedTransformationType = TransformationType.Rotation90;
                }
                else if (IsRotation180)
                {
                    selectedTransformationType = TransformationType.Rotation180;
                }
                else if (IsRotation270)
                {
                    selectedTransformationType = TransformationType.Rotation270;
                }
                else if (IsFlipX)
                {
                    selectedTransformationType = TransformationType.FlipX;
                }
                else if (IsFlipY)
                {
                    selectedTransformationType = TransformationType.FlipY;
                }
                else if (IsFlipXY)
                {
                    selectedTransformationType = TransformationType.FlipXY;
                }
                return selectedTransformationType;
            }
        }

        /// <summary>
        /// Property to determine if have to calculate percentage difference
        /// </summary>
        public bool HaveToCalculatePercentage { get; set; }
        /// <summary>
        /// Property to determine if have to draw borders
        /// </summary>
        public bool HaveToDrawBorders { get; set; }
        /// <summary>
        /// Property to determine if have to calculate different pixels
        /// </summary>
        public bool HaveToCalculateDiffPixels { get; set; }


        /// <summary>
        /// Property to know if the images are being compared
        /// </summary>
        public bool IsComparing
        {
            get { return mIsComparing; }
            set
            {
                if (mIsComparing == value)
                {
                    return;
                }
                mIsComparing = value;
                OnPropertyChanged(nameof(IsComparing));
                // CanExecuteComparison depends on this flag too, so the Compare button is disabled
                // while a comparison runs.
                OnPropertyChanged(nameof(CanExecuteComparison));
            }
        }

        #endregion Properties

        #region ICommands

        /// <summary>
        /// Property to know if the comparison can be executed
        /// </summary>
        public bool CanExecuteComparison { get { return FirstImage != null && SecondImage != null && !IsComparing; } }

        /// <summary>
        /// Delegate command to load the first image
        /// </summary>
        private DelegateCommand mLoadFirstImageCommand;

        /// <summary>
        /// Delegate command to load the first image
        /// </summary>
        public ICommand LoadFirstImageCommand
        {
            get { return mLoadFirstImageCommand; }
        }

        /// <summary>
        /// Delegate command to load the second image
        /// </summary>
        private DelegateCommand mLoadSecondImageCommand;

        /// <summary>
        /// Delegate command to load the second image
        /// </summary>
        public ICommand LoadSecondImageCommand
        {
            get { return mLoadSecondImageCommand; }
        }

        /// <summary>
        /// Delegate command to compare images
        /// </summary>
        private DelegateCommand mCompareCommand;

        /// <summary>
        /// Delegate command to compare images
        /// </summary>
        public ICommand CompareCommand
        {
            get { return mCompareCommand; }
        }

        #endregion ICommands

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageComparerViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public ImageComparerViewModel(
            IFileBrowserDialog fileBrowserDialog,
            IPreviewsGenerator previewGenerator,
            IImageComparer imageComparer,
            IMessageDialog messageDialog)
        {
            // initializes the manager and the reference for messageDialog
            mImageComparerManager = new ImageComparerManager(fileBrowserDialog, previewGenerator, imageComparer);
            mMessageDialog = messageDialog;
            mLoadFirstImageCommand = new DelegateCommand(LoadFirstImageAction);
            mLoadSecondImageCommand = new DelegateCommand(LoadSecondImageAction);
            // CompareActionAsync is async void, so the command returns at the first await and
            // exceptions must be handled inside that method.
            mCompareCommand = new DelegateCommand(CompareActionAsync);

            // this will make default configuration
            HaveToCalculatePercentage = true;
            HaveToDrawBorders = false;
            HaveToCalculateDiffPixels = true;
        }

        /// <summary>
        /// This method will initialize the view parameters
        /// </summary>
        /// <param name="firstItem"></param>
        /// <param name="secondItem"></param>
        public async void InitializeViewModel(IBaseItem firstItem, IBaseItem secondItem)
        {
            // we will load the first image, if is not null
            if (firstItem != null)
            {
                // Images are loaded one after another; if the first load fails, the second is
                // still attempted and the first image and name stay unchanged.
                var firstResult = await mImageComparerManager.LoadImageAsync(firstItem.FilePath).ConfigureAwait(true);
                if (firstResult.IsSuccessful)
                {
                    FirstImage = firstResult.Bitmap;
                    // The file name is only updated together with the bitmap, so the label never
                    // names a file whose image failed to load.
                    FirstImageFileName = firstResult.FilePath.FullPath;
                }
            }
            // we will load the second image, if is not null
            if (secondItem != null)
            {
                var secondResult = await mImageComparerManager.LoadImageAsync(secondItem.FilePath).ConfigureAwait(true);
                if (secondResult.IsSuccessful)
                {
                    SecondImage = secondResult.Bitmap;
                    SecondImageFileName = secondResult.FilePath.FullPath;
                }
            }
        }

        #endregion Constructor

        #region Actions

        /// <summary>
        /// Action to load the first image
        /// </summary>
        private void LoadFirstImageAction()
        {
            // load the bitmap
            var result = mImageComparerManager.GetBitmapSource();
            // if the load is successful, we show the image and its file name
            if (result.IsSuccessful)
            {
                FirstImage = result.Bitmap;
                FirstImageFileName = result.FilePath.FullPath;
            }
        }

        /// <summary>
        /// Action to load the second image
        /// </summary>
        private void LoadSecondImageAction()
        {
            // load the bitmap
            var result = mImageComparerManager.GetBitmapSource();
            // if the load is successful, we show the image and its file name
            if (result.IsSuccessful)
            {
                SecondImage = result.Bitmap;
                SecondImageFileName = result.FilePath.FullPath;
            }
        }

        /// <summary>
        /// Method for the command compare. This will execute an asynchronous compare process.
        /// </summary>
        private async void CompareActionAsync()
        {
            try
            {
                // Set before any other work so CanExecuteComparison turns false and a second
                // comparison cannot start while this one is awaited.
                IsComparing = true;
                // Resets every statistic string and the pixel image first, so values from an
                // earlier run never stay on screen next to new results.
                ClearStatistics();

                // Options are copied from the checkbox flags when the command runs, so changing a
                // checkbox during a comparison has no effect on it.
                ComparisonOptions options = new ComparisonOptions();
                options.GetPercentage = HaveToCalculatePercentage;
                options.GetBorders = HaveToDrawBorders;
                options.GetPixels = HaveToCalculateDiffPixels;

                // compare images
                mComparisonResult = await mImageComparerManager.CompareImagesAsync(FirstImage, SecondImage, options).ConfigureAwait(true);

                // show difference results, in case they are produced
                if (mComparisonResult.HasDifferenceResults)
                {
                    ShowDifferenceResults(mComparisonResult.DifferenceResults);
                }

                // show the second image with the difference borders, in case it is produced
                if (mComparisonResult.HasBorderedBitmap)
                {
                    // Replaces SecondImage with the bordered bitmap, so the user's loaded second
                    // image is no longer shown and a later comparison would use the bordered image
                    // as input.
                    ShowDifferenceWithBorders(mComparisonResult.DifferenceWithBorders);
                }

                // show pixel difference result, in case they are produced
                if (mComparisonResult.HasDifferenceOnlyResults)
                {
                    ShowDifferenceOnlyResults();
                }

                // show errors, if any
                if (mComparisonResult.HasErrors)
                {
                    ShowErrors();
                }
            }
            catch (Exception ex)
            {
                mMessageDialog.ShowError(ex.Message, "OK");
            }
            finally
            {
                // Runs on both success and failure so the compare command is enabled again.
                IsComparing = false;
            }
        }

        #endregion Actions

        #region Auxiliar methods

        /// <summary>
        /// Difference statistics without pixel reference string
        /// </summary>
        private const string EMPTY_STATISTIC_STRING = "Percentage difference: \nBhattacharyya difference *: ";
        /// <summary>
        /// Difference statistics with pixel reference string
        /// </summary>
        private const string EMPTY_PIXEL_STATISTIC_STRING = "Pixel percentage difference: ";

        /// <summary>
        /// Clear the statistics strings
        /// </summary>
        private void ClearStatistics()
        {
            Statistics0 = EMPTY_STATISTIC_STRING;
            Statistics90 = EMPTY_STATISTIC_STRING;
            Statistics180 = EMPTY_STATISTIC_STRING;
            Statistics270 = EMPTY_STATISTIC_STRING;
            StatisticsFlipX = EMPTY_STATISTIC_STRING;
            StatisticsFlipY = EMPTY_STATISTIC_STRING;
            StatisticsFlipXY = EMPTY_STATISTIC_STRING;

            PixelStatistics0 = EMPTY_PIXEL_STATISTIC_STRING;
            PixelStatistics90 = EMPTY_PIXEL_STATISTIC_STRING;
            PixelStatistics180 = EMPTY_PIXEL_STATISTIC_STRING;
            PixelStatistics270 = EMPTY_PIXEL_STATISTIC_STRING;
            PixelStatisticsFlipX = EMPTY_PIXEL_STATISTIC_STRING;
            PixelStatisticsFlipY = EMPTY_PIXEL_STATISTIC_STRING;
            PixelStatisticsFlipXY = EMPTY_PIXEL_STATISTIC_STRING;

            DiffOnlyImage = null;
        }

        /// <summary>
        /// Show resulted difference images and refresh statistics
        /// </summary>
        /// <param name="differenceResults"></param>
        private void ShowDifferenceResults(IEnumerable<DifferenceResult> differenceResults)
        {
            // show difference images
            ImageDiff0 = (from r in differenceResults where r.TransformationType == TransformationType.Rotation0 select r).First().DifferenceImage.ToBitmapSource();
            ImageDiff90 = (from r in differenceResults where r.TransformationType == TransformationType.Rotation90 select r).First().DifferenceImage.ToBitmapSource();
            ImageDiff180 = (from r in differenceResults where r.TransformationType == TransformationType.Rotation180 select r).First().DifferenceImage.ToBitmapSource();
            ImageDiff270 = (from r in differenceResults where r.TransformationType == TransformationType.Rotation270 select r).First().DifferenceImage.ToBitmapSource();
            ImageDiffFlipX = (from r in differenceResults where r.TransformationType == TransformationType.FlipX select r).First().DifferenceImage.ToBitmapSource();
            ImageDiffFlipY = (from r in differenceResults where r.TransformationType == TransformationType.FlipY select r).First().DifferenceImage.ToBitmapSource();
            ImageDiffFlipXY = (from r in differenceResults where r.TransformationType == TransformationType.FlipXY select r).First().DifferenceImage.ToBitmapSource();

            // show statistics
            Statistics0 = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                             where r.TransformationType == TransformationType.Rotation0
                                             select r).First());
            Statistics90 = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                              where r.TransformationType == TransformationType.Rotation90
                                              select r).First());
            Statistics180 = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                               where r.TransformationType == TransformationType.Rotation180
                                               select r).First());
            Statistics270 = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                               where r.TransformationType == TransformationType.Rotation270
                                               select r).First());
            StatisticsFlipX = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                                 where r.TransformationType == TransformationType.FlipX
                                                 select r).First());
            StatisticsFlipY = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                                 where r.TransformationType == TransformationType.FlipY
                                                 select r).First());
            StatisticsFlipXY = GetComparisonInfo((from r in mComparisonResult.DifferenceResults
                                                  where r.TransformationType == TransformationType.FlipXY
                                                  select r).First());
        }

        /// <summary>
        /// Return a clear comparison string
        /// </summary>
        /// <param name="differenceResult"></param>
        /// <returns></returns>
        private string GetComparisonInfo(DifferenceResult differenceResult)
        {
            // if are the same image
            if (differenceResult.DifferencePercentage == 0) return "The images are the same";
            // otherwise
            else return "Percentage difference: " + differenceResult.FormattedDifferencePercentage + "\nBhattacharyya difference *: " + differenceResult.FormattedBhattacharyyaPercentage;
        }

        /// <summary>
        /// Show difference with borders of second image
        /// </summary>
        /// <param name="differenceWithBorders"></param>
        private void ShowDifferenceWithBorders(System.Drawing.Bitmap differenceWithBorders)
        {
            // show image
            SecondImage = differenceWithBorders.ToBitmapSource();
        }

        /// <summary>
        /// Show the difference only images result
        /// </summary>
        private void ShowDifferenceOnlyResults()
        {
            // Repeats the caller's check because this method reads DifferenceOnlyResults directly;
            // without it a call from elsewhere would query a result that has no pixel data.
            if (mComparisonResult.HasDifferenceOnlyResults)
            {
                // ensure the current image is the selected image
                ShowPixelDifferentageImage(SelectedTransformationType);
                // get the statistics
                PixelStatistics0 = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.Rotation0
                    select r).FirstOrDefault());
                PixelStatistics90 = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.Rotation90
                    select r).FirstOrDefault());
                PixelStatistics180 = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.Rotation180
                    select r).FirstOrDefault());
                PixelStatistics270 = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.Rotation270
                    select r).FirstOrDefault());
                PixelStatisticsFlipX = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.FlipX
                    select r).FirstOrDefault());
                PixelStatisticsFlipY = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.FlipY
                    select r).FirstOrDefault());
                PixelStatisticsFlipXY = GetPixelPercentage((
                    from r in mComparisonResult.DifferenceOnlyResults
                    where r.TransformationType == TransformationType.FlipXY
                    select r).FirstOrDefault());
            }
        }

        /// <summary>
        /// Return a clear pixel comparison string
        /// </summary>
        /// <param name="differenceOnlyResult"></param>
        /// <returns></returns>
        private string GetPixelPercentage(DifferenceOnlyResult differenceOnlyResult)
        {
            // Null means the comparison produced no pixel result for this transformation.
            if (differenceOnlyResult == null) return "Not available rotation";
            else if (differenceOnlyResult.Percentage == 0) return "The images has same pixels";
            else return EMPTY_PIXEL_STATISTIC_STRING + differenceOnlyResult.FormattedPercentage;
        }

        /// <summary>
        /// Show the difference image between 2 images
        /// </summary>
        /// <param name="transformationType"></param>
        private void ShowPixelDifferentageImage(TransformationType transformationType)
        {
            // Starts as null so that selecting a transformation with no pixel result, or selecting
            // one before any comparison, clears the view instead of leaving the previous
            // transformation's image.
            BitmapSource diffOnlyImage = null;
            // ensure the current image is the selected image
            if (mComparisonResult != null && mComparisonResult.HasDifferenceOnlyResults)
            {
                // get the difference result
                var differenceOnlyResult = (from r in mComparisonResult.DifferenceOnlyResults
                                            where r.TransformationType == transformationType
                                            select r).FirstOrDefault();
                if (differenceOnlyResult != null)
                {
                    // show binarized difference result
                    diffOnlyImage = differenceOnlyResult.DifferenceOnlyImage.ToBitmapSource();
                }
            }
            // Always assigned, even when null, so the displayed pixel image matches the current
            // selection.
            DiffOnlyImage = diffOnlyImage;
        }

        /// <summary>
        /// Show errors result if any exists
        /// </summary>
        private void ShowErrors()
        {
            // Repeats the caller's check so the method shows no empty dialog if called directly.
            if (mComparisonResult.HasErrors)
            {
                // Messages are joined one per line, with a trailing newline, into a single dialog.
                string finalMessage = "";
                foreach (var message in mComparisonResult.ErrorMessages)
                {
                    finalMessage += message + "\n";
                }
                mMessageDialog.ShowError(finalMessage, "OK");
            }
        }

        #endregion Auxiliar methods
    }
}
