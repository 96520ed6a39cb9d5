namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    using System;
    using System.Collections.Immutable;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using Connecter.Components;
    using Connecter.Components.DuplicateAssetsFinder;
    using Connecter.Components.Lightbox;
    using Connecter.IO;
    using Connecter.Model;

    using sybelio.Presentation.WPF.Commands;

    /// <summary>
    /// One row in a duplicate group. It registers itself with the results viewmodel when
    /// constructed, and it sends every property change on to that viewmodel.
    /// </summary>
    internal class DuplicateAssetsFinderResultsGroupResultViewModel : BaseViewModel, IDuplicateAssetsFinderResultsGroupResultViewModel
    {
        #region Variables

        private readonly DuplicateAssetsFinderResultsViewModel mAncestor;
        // ReSharper disable once NotAccessedField.Local
        private readonly DuplicateAssetsFinderResultsGroupViewModel mResultsGroupViewModel;
        // ReSharper disable once NotAccessedField.Local
        private readonly DuplicateAssetsFinderResult mResult;
        // ReSharper disable once NotAccessedField.Local
        private readonly IPreviewsGenerator mPreviewsGenerator;

        /// <summary>
        /// It has to be named the same way, as the one in DuplicateAssetsFinderResultsGroupResultView.xaml, or it wont work for some reason
        /// </summary>
        private readonly DelegateCommand mOpenItemInLightboxCommand;
        /// <summary>
        /// It has to be named the same way, as the one in DuplicateAssetsFinderResultsGroupResultView.xaml, or it wont work for some reason
        /// </summary>
        private readonly DelegateCommand mOpenDirectoryInExplorerCommand;

        private ImageStatus mThumbnailStatus = ImageStatus.NotLoaded;
        private bool mIsSelected;
        private BitmapSource mThumbnail;
        private string mWidth;
        private string mHeight;
        private bool mIsViewLoaded;
        private bool mIsMouseOverFileName;
        #endregion

        #region Constructors

        public DuplicateAssetsFinderResultsGroupResultViewModel(
            DuplicateAssetsFinderResultsViewModel ancestor,
            DuplicateAssetsFinderResultsGroupViewModel resultsGroupViewModel,
            DuplicateAssetsFinderResult result,
            IPreviewsGenerator previewsGenerator)
        {
            this.mAncestor = ancestor;
            this.mResult = result;
            this.mResultsGroupViewModel = resultsGroupViewModel;
            this.mPreviewsGenerator = previewsGenerator;

            this.mOpenItemInLightboxCommand = new DelegateCommand(this.OpenItemInLightboxAction);
            this.mOpenDirectoryInExplorerCommand = new DelegateCommand(this.OpenDirectoryInExplorerAction);

            this.InitializeWidthAndHeight();

            // This runs before the constructor returns, so the ancestor receives a fully
            // initialised row. It also means every row constructed is registered, whether or not
            // it is ever shown.
            this.mAncestor.AddFlattenResult(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an index of the group to which parent ViewModel belongs
        /// </summary>
        public int GroupIndex => this.mAncestor.GetResultsGroupIndex(this.mResultsGroupViewModel);

        /// <summary>
        /// Gets an index for an alternation color. This is because color of the group of resutls alternated between a light gray and white
        /// </summary>
        public int AlternationIndex => this.GroupIndex % 2;

        public bool IsSelected
        {
            get
            {
                return this.mIsSelected;
            }

            set
            {
                if (this.mIsSelected == value)
                {
                    return;
                }

                this.mIsSelected = value;

                this.OnPropertyChanged(nameof(this.IsSelected));
            }
        }

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string FileName => this.mResult.FilePath.FileName.Value;

        public BitmapSource Thumbnail
        {
            get => this.mThumbnail;
            private set
            {
                this.mThumbnail = value;
                this.OnPropertyChanged(nameof(this.Thumbnail));
            }
        }

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public ImageStatus ThumbnailStatus
        {
            get => this.mThumbnailStatus;
            set
            {
                if (this.mThumbnailStatus == value)
                {
                    return;
                }

                this.mThumbnailStatus = value;

                this.OnPropertyChanged(nameof(this.ThumbnailStatus));
            }
        }

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Extension => this.mResult.FilePath.FileExtension.ValueWithoutDot.ToUpper();

        public ComparisonResultAssetContentType ContentType => this.mResult.ComparisonResultContentType;

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string FileType => this.mResult.FileTypeDisplayName;

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public FilePath FilePath => this.mResult.FilePath;

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public DirectoryPath DirectoryPath => this.mResult.FilePath.DirectoryPath;

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Size => (this.mResult.FileSize / 1024f / 1024f).ToString("0.00 Mb");

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Width
        {
            get => this.mWidth;
            private set
            {
                if (String.Equals(this.mWidth, value))
                {
                    return;
                }

                this.mWidth = value;

                this.OnPropertyChanged(nameof(this.Width));
            }
        }

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Height
        {
            get => this.mHeight;
            private set
            {
                if (String.Equals(this.mHeight, value))
                {
                    return;
                }

                this.mHeight = value;

                this.OnPropertyChanged(nameof(this.Height));
            }
        }

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Created => $"{this.mResult.Created.ToString("dd MMM yyyy", CultureInfo.InvariantCulture).ToUpper()} {this.mResult.Created.ToString("HH:mm:ss", CultureInfo.InvariantCulture)} h";

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Modified => $"{this.mResult.Modified.ToString("dd MMM yyyy", CultureInfo.InvariantCulture).ToUpper()} {this.mResult.Modified.ToString("HH:mm:ss", CultureInfo.InvariantCulture)} h";

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrid. Best to live like this
        public string Content => this.mResult.ComparisonResultContentType.DisplayName;

        public bool IsDuplicate => this.mResult.ComparisonResultContentType == ComparisonResultAssetContentType.Duplicate;

        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrids
        public bool IsViewLoaded 
        {
            get
            {
                return this.mIsViewLoaded;
            }

            set
            {
                if (this.mIsViewLoaded == value)
                {
                    return;
                }

                this.mIsViewLoaded = value;

                this.OnPropertyChanged(nameof(this.IsViewLoaded));
                // Loading the thumbnail is triggered here when the row's view becomes loaded. The
                // guard in LoalThumbnailIfNotLoaded makes repeated loads harmless.
                this.OnViewLoadedChanged();
            }
        }

        public void OnViewLoadedChanged()
        {
            if (this.mIsViewLoaded)
            {
                this.LoalThumbnailIfNotLoaded();
            }
        }

        /// <summary>
        /// Gets or sets a value that contains information about the state of the mouse
        /// being over the FileName (WPF) / Name (Win Forms). 
        /// Result of this will be the preview thubnail load if not present.
        /// </summary>
        public bool IsMouseOverFileName 
        {
            get
            {
                return this.mIsMouseOverFileName;
            }

            set
            {
                if (this.mIsMouseOverFileName == value)
                {
                    return;
                }

                this.mIsMouseOverFileName = value;

                this.OnPropertyChanged(nameof(this.IsMouseOverFileName));
                // Hovering triggers a load in both directions, both entering and leaving. Only the
                // first trigger does any work, because the status is no longer NotRequested after
                // that.
                this.OnIsMouseOverFileNameChanged();
            }
        }
        
        private void OnIsMouseOverFileNameChanged()
        {
            this.LoalThumbnailIfNotLoaded();
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets an opensInLightboxCommand
        /// </summary>
        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrids
        public ICommand OpenItemInLightboxCommand => this.mOpenItemInLightboxCommand;

        /// <summary>
        /// Things to do when open in Lightbox command is executed
        /// </summary>
        private void OpenItemInLightboxAction()
        {
            // The lightbox sequence comes from the ancestor's filtered and sorted view, so paging
            // in the lightbox follows what is currently visible rather than only this group.
            ImmutableArray<FilePath> filePaths = this.mAncestor.ResultsToDisplayCollectionView.Cast<IDuplicateAssetsFinderResultsGroupResultViewModel>().Select(vm => vm.FilePath).ToImmutableArray();

            // The current file is passed separately from the list so the lightbox opens at this
            // row's position within the sequence.
            LightboxFilesSequence lightboxFilesSequence = new LightboxFilesSequence(filePaths, this.FilePath, true);

#pragma warning disable CS0618
            this.mAncestor.LightBox.Show(lightboxFilesSequence, null);
#pragma warning restore CS0618
        }

        /// <summary>
        /// Gets an openDirectoryInExplorerCommand
        /// </summary>
        // ReSharper disable once RedundantNameQualifier : Its important for binding it to DataGrids
        public ICommand OpenDirectoryInExplorerCommand => this.mOpenDirectoryInExplorerCommand;

        /// <summary>
        /// Things to do when open directory in explorer command is executed
        /// </summary>
        private void OpenDirectoryInExplorerAction()
        {
            if (this.DirectoryPath.IsNotNullOrEmpty())
            {
                WindowsUtils.OpenDirectoryInExplorer(this.DirectoryPath);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether this instance's ViewModel should be visible in DataGrids
        /// </summary>
        public bool ShouldShowViewModel()
        {
            // Matches a substring anywhere in the file name, ignoring case. For example, "IMG"
            // matches "holiday_img01.png".
            return this.FileName.IndexOf(this.mAncestor.SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        #endregion

        internal void ShowPreviewsChanged(bool showPreviews)
        {
        }

        #region Private Methods

        /// <summary>
        /// Loads a thumbnail if its status is NotReuqested so we dont load the same one twice
        /// </summary>
        private void LoalThumbnailIfNotLoaded()
        {
            // Only NotRequested starts a load, so a row in any other state (LoadingStarted,
            // finished, aborted or failed) is never loaded again. The second condition adds
            // nothing to the first.
            if (this.ThumbnailStatus == ImageStatus.NotLoaded && 
                this.ThumbnailStatus != ImageStatus.Loading)
            {
                this.ReloadThumbnail();
            }
        }
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Controls are destroyed with screen it doesnt make sense to dispose them here manually")]
        [SuppressMessage("Microsoft.VisualStudio.Threading.Analyzers", "VSTHRD100:Avoid async void methods", Justification = "SLOW Histograpm code. Run it later. Requires Task behing in constructor or will cause BadImageException")]
        private async void ReloadThumbnail()
        {
            // With no path there is nothing to load, so the status goes straight to LoadingAborted
            // and no later hover or view load will try again.
            if (this.FilePath.IsNullOrEmpty())
            {
                this.Thumbnail = null;
                this.ThumbnailStatus = ImageStatus.Unknown;
                return;
            }

            // The status is set before the first await so that a second trigger arriving during
            // the await sees LoadingStarted and does not start a duplicate load.
            this.ThumbnailStatus = ImageStatus.Loading;
            try
            {
                ThumbnailData thumbnailPreviewResult = await this.mPreviewsGenerator.GenerateThumbnailPreviewForAsync(this.FilePath, default);
                // This is handled within the generateThumbnailPreviewForAsync

                // Though this could sometimes happen anyway
                switch (thumbnailPreviewResult.Bitmap!=null)
                {
                    case true:
                        this.Thumbnail = thumbnailPreviewResult.Bitmap;
                        this.ThumbnailStatus = ImageStatus.Loaded;
                        // The real image size from the generator replaces the size taken from the
                        // scan result. An empty size falls back to the size from the scan result.
                        this.RefreshWidthAndHeight(thumbnailPreviewResult.OriginalImageSize);
                        return;
                    case false:
                        // Doesnt make sense to show it overall in this case. Should just not show that
                        this.Thumbnail = null;
                        this.ThumbnailStatus = ImageStatus.Failed;
                        return;
                }
            }
            // Avoid throwing exceptions for what should be just graceful error handling and "silent" error report in UI
            catch (Exception)
            {
                // Doesnt make sense to show it overall in this case. Should just not show that
                this.Thumbnail = null;
                // Any failure is turned into a silent status instead of an exception. This matters
                // because an exception thrown from async void would reach the dispatcher and could
                // crash the application.
                this.ThumbnailStatus = ImageStatus.Failed;
            } 
        }
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void

        private void InitializeWidthAndHeight()
        {
            // An empty size, meaning a file that is not an image or has unknown dimensions, shows
            // "N / A" instead of "0".
            this.mWidth = this.mResult.ImageSize.IsEmpty ? "N / A"
                              : this.mResult.ImageSize.Width.ToString();
            this.mHeight = this.mResult.ImageSize.IsEmpty ? "N / A"
                               : this.mResult.ImageSize.Height.ToString();
        }

        private void RefreshWidthAndHeight(Size imageSize)
        {
            if (!imageSize.IsEmpty)
            {
                this.Width = imageSize.Width.ToString();
                this.Height = imageSize.Height.ToString();
            }
            else
            {
                this.InitializeWidthAndHeight();
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Every change is forwarded to the ancestor, including the frequent ones like
            // IsMouseOverFileName, so the ancestor can react to selection and thumbnail state.
            this.mAncestor.OnResultViewModelProperty(this, propertyName);
        }
        #endregion
    }
}
