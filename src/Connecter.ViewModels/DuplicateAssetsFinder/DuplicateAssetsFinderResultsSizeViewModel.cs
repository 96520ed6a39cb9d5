namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    using System.Windows.Controls;

    using global::Connecter.Components;

    /// <summary>
    /// Holds the window size and the width of every results column for binding. Only the window
    /// size and the FileName and Path widths are persisted; every other column is reset to a fixed
    /// pixel width on each Initialize.
    /// </summary>
    internal class DuplicateAssetsFinderResultsSizeViewModel : BaseViewModel
    {
        #region Variables

        /// <summary>
        /// Window size is kept in whole pixels, so a fractional size coming back from the view is
        /// truncated when it is stored into these fields.
        /// </summary>
        private int mWindowWidth;
        private int mWindowHeight;
        /// <summary>
        /// FileName and Path use star widths so they share the space left over after the fixed
        /// pixel columns; their star factors are what gets saved.
        /// </summary>
        private DataGridLength mFileNameCellWidth;
        private DataGridLength mPreviewThumbnailCellWidth;
        private DataGridLength mExtensionCellWidth;
        private DataGridLength mTypeCellWidth;
        private DataGridLength mPathCellWidth;
        private DataGridLength mSizeCellWidth;
        // ReSharper disable once InconsistentNaming
        private DataGridLength mImageWidthCellWidth;
        // ReSharper disable once InconsistentNaming
        private DataGridLength mImageHeightCellWidth;
        private DataGridLength mCreatedCellWidth;
        private DataGridLength mModifiedCellWidth;
        private DataGridLength mContentCellWidth;

        #endregion

        #region Properties

#pragma warning disable SA1300
        /// <summary>
        /// As required by binding.
        /// </summary>
        public int WindowMinWidth => 1507;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public int WindowMinHeight => 540;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double FileNameCellMinWidth => 150;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double PreviewThumbnailCellMinWidth => 180;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double ExtensionCellMinWidth => 100;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double TypeCellMinWidth => 100;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double PathCellMinWidth => 150;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double SizeCellMinWidth => 100;

        /// <summary>
        /// As required by binding.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public double ImageWidthCellMinWidth => 120;

        /// <summary>
        /// As required by binding.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public double ImageHeightCellMinWidth => 120;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double CreatedCellMinWidth => 150;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double ModifiedCellMinWidth => 150;

        /// <summary>
        /// As required by binding.
        /// </summary>
        public double ContentCellMinWidth => 100;

        /// <summary>
        /// Gets or sets a value that dictates width of the window.
        /// </summary>
        public int WindowWidth
        {
            get
            {
                return this.mWindowWidth;
            }

            set
            {
                // The equality check stops a two-way binding from echoing the same value back and
                // raising PropertyChanged in a loop.
                if (this.mWindowWidth == value)
                {
                    return;
                }

                this.mWindowWidth = value;

                this.OnPropertyChanged(nameof(this.WindowWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates height of the window.
        /// </summary>
        public int WindowHeight
        {
            get
            {
                return this.mWindowHeight;
            }

            set
            {
                if (this.mWindowHeight == value)
                {
                    return;
                }

                this.mWindowHeight = value;

                this.OnPropertyChanged(nameof(this.WindowHeight));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the FileName column.
        /// </summary>
        public DataGridLength FileNameCellWidth
        {
            get
            {
                return this.mFileNameCellWidth;
            }

            set
            {
                // DataGridLength equality compares both the value and the unit type, so 150 pixels
                // and 150 star count as different and both raise a change.
                if (this.mFileNameCellWidth == value)
                {
                    return;
                }

                this.mFileNameCellWidth = value;

                this.OnPropertyChanged(nameof(this.FileNameCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the PreviewThumbnail column.
        /// </summary>
        public DataGridLength PreviewThumbnailCellWidth
        {
            get
            {
                return this.mPreviewThumbnailCellWidth;
            }

            set
            {
                if (this.mPreviewThumbnailCellWidth == value)
                {
                    return;
                }

                this.mPreviewThumbnailCellWidth = value;

                this.OnPropertyChanged(nameof(this.PreviewThumbnailCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Extension column.
        /// </summary>
        public DataGridLength ExtensionCellWidth
        {
            get
            {
                return this.mExtensionCellWidth;
            }

            set
            {
                if (this.mExtensionCellWidth == value)
                {
                    return;
                }

                this.mExtensionCellWidth = value;

                this.OnPropertyChanged(nameof(this.ExtensionCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Type column.
        /// </summary>
        public DataGridLength TypeCellWidth
        {
            get
            {
                return this.mTypeCellWidth;
            }

            set
            {
                if (this.mTypeCellWidth == value)
                {
                    return;
                }

                this.mTypeCellWidth = value;

                this.OnPropertyChanged(nameof(this.TypeCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Path column.
        /// </summary>
        public DataGridLength PathCellWidth
        {
            get
            {
                return this.mPathCellWidth;
            }

            set
            {
                if (this.mPathCellWidth == value)
                {
                    return;
                }

                this.mPathCellWidth = value;

                this.OnPropertyChanged(nameof(this.PathCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Size column.
        /// </summary>
        public DataGridLength SizeCellWidth
        {
            get
            {
                return this.mSizeCellWidth;
            }

            set
            {
                if (this.mSizeCellWidth == value)
                {
                    return;
                }

                this.mSizeCellWidth = value;

                this.OnPropertyChanged(nameof(this.SizeCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the ImageWidth column.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public DataGridLength ImageWidthCellWidth
        {
            get
            {
                return this.mImageWidthCellWidth;
            }

            set
            {
                if (this.mImageWidthCellWidth == value)
                {
                    return;
                }

                this.mImageWidthCellWidth = value;

                this.OnPropertyChanged(nameof(this.ImageWidthCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the ImageHeight column.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public DataGridLength ImageHeightCellWidth
        {
            get
            {
                return this.mImageHeightCellWidth;
            }

            set
            {
                if (this.mImageHeightCellWidth == value)
                {
                    return;
                }

                this.mImageHeightCellWidth = value;

                this.OnPropertyChanged(nameof(this.ImageHeightCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Created column.
        /// </summary>
        public DataGridLength CreatedCellWidth
        {
            get
            {
                return this.mCreatedCellWidth;
            }

            set
            {
                if (this.mCreatedCellWidth == value)
                {
                    return;
                }

                this.mCreatedCellWidth = value;

                this.OnPropertyChanged(nameof(this.CreatedCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Modified column.
        /// </summary>
        public DataGridLength ModifiedCellWidth
        {
            get
            {
                return this.mModifiedCellWidth;
            }

            set
            {
                if (this.mModifiedCellWidth == value)
                {
                    return;
                }

                this.mModifiedCellWidth = value;

                this.OnPropertyChanged(nameof(this.ModifiedCellWidth));
            }
        }

        /// <summary>
        /// Gets or sets a value that dictates width of the Content column.
        /// </summary>
        public DataGridLength ContentCellWidth
        {
            get
            {
                return this.mContentCellWidth;
            }

            set
            {
                if (this.mContentCellWidth == value)
                {
                    return;
                }

                this.mContentCellWidth = value;

                this.OnPropertyChanged(nameof(this.ContentCellWidth));
            }
        }
#pragma warning restore SA1300
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes this viewmodel
        /// </summary>
        public void Initialize(DuplicateAssetsFinderWindowSettings settings)
        {
            // Settings must be corrected before they are read, because the values below go
            // straight into bindings with no further range checks.
            settings.EnsureValuesAreCorrect();

            this.WindowWidth = settings.WindowWidth;
            this.WindowHeight = settings.WindowHeight;

            // The saved value is a star factor, not pixels. With FileName 2 and Path 1, FileName
            // gets two thirds of the space left after the fixed columns.
            this.FileNameCellWidth = new DataGridLength(settings.FileNameCellWidth, DataGridLengthUnitType.Star);
            // These pixel widths equal the matching MinWidth properties, so every fixed column
            // starts at its minimum. Changing one without the other lets the column start below
            // its minimum or leaves a gap.
            this.PreviewThumbnailCellWidth = new DataGridLength(180, DataGridLengthUnitType.Pixel);
            this.ExtensionCellWidth = new DataGridLength(100, DataGridLengthUnitType.Pixel);
            this.TypeCellWidth = new DataGridLength(100, DataGridLengthUnitType.Pixel);
            this.PathCellWidth = new DataGridLength(settings.PathCellWidth, DataGridLengthUnitType.Star);
            this.SizeCellWidth = new DataGridLength(100, DataGridLengthUnitType.Pixel);
            this.ImageWidthCellWidth = new DataGridLength(120, DataGridLengthUnitType.Pixel);
            this.ImageHeightCellWidth = new DataGridLength(120, DataGridLengthUnitType.Pixel);
            this.CreatedCellWidth = new DataGridLength(150, DataGridLengthUnitType.Pixel);
            this.ModifiedCellWidth = new DataGridLength(150, DataGridLengthUnitType.Pixel);
            this.ContentCellWidth = new DataGridLength(100, DataGridLengthUnitType.Pixel);
        }

        /// <summary>
        /// Builds the settings to persist. Only the window size and the two star columns go into
        /// them, so any resizing of the pixel columns is lost when the window closes.
        /// </summary>
        public DuplicateAssetsFinderWindowSettings GetDuplicateAssetsFinderWindowSettings()
        {
            return new DuplicateAssetsFinderWindowSettings
                       {
                           WindowWidth = this.WindowWidth,
                           WindowHeight = this.WindowHeight,
                           FileNameCellWidth = this.FileNameCellWidth.Value,
                           PathCellWidth = this.PathCellWidth.Value
                       };
        }
        #endregion
    }
}
