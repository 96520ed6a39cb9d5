/*
 * Holds the batch-rename window's size and its grid column widths. Initialize turns a saved
 * settings object into window dimensions and DataGridLength values, and
 * GetBatchRenameAssetsWindowSettings turns the current values back into a settings object. The
 * thumbnail and status columns use fixed pixel widths. The file name, new file name and path
 * columns are star-sized, so they share the remaining width in proportion to their saved weights.
 */
using System.Windows.Controls;

namespace Connecter.ViewModels.BatchRenameAssets
{
    internal class BatchRenameAssetsSizeViewModel: BaseViewModel
    {
        #region Constant properties

        /// <summary>
        /// Minimum window size in pixels, exposed for binding; the width and height restored from
        /// settings are separate values.
        /// </summary>
        public int WindowMinWidth { get { return 1365; } }
        public int WindowMinHeight { get { return 740; } }

        /// <summary>
        /// Minimum column widths in pixels for binding; the thumbnail and status minimums match the
        /// fixed pixel widths that Initialize sets for those columns.
        /// </summary>
        public double FileNameCellMinWidth { get { return 150; } }
        public double PreviewThumbnailCellMinWidth { get { return 180; } }
        public double NewFileNameCellMinWidth { get { return 150; } }
        public double PathCellMinWidth { get { return 150; } }
        public double StatusCellMinWidth { get { return 100; } }

        #endregion
        #region INotifyPropertyChanged Properties

        #region WindowWidth
        private int mWindowWidth;
        public int WindowWidth
        {
            get
            {
                return this.mWindowWidth;
            }
            set
            {
                if (this.mWindowWidth == value)
                {
                    return;
                }

                this.mWindowWidth = value;
                this.OnPropertyChanged("WindowWidth"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #region WindowHeight
        private int mWindowHeight;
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
                this.OnPropertyChanged("WindowHeight"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #region FileNameCellWidth
        private DataGridLength mFileNameCellWidth;
        public DataGridLength FileNameCellWidth
        {
            get
            {
                return this.mFileNameCellWidth;
            }
            set
            {
                if (this.mFileNameCellWidth == value)
                {
                    return;
                }

                this.mFileNameCellWidth = value;
                this.OnPropertyChanged("FileNameCellWidth"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #region PreviewThumbnailCellWidth
        private DataGridLength mPreviewThumbnailCellWidth;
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
                this.OnPropertyChanged("PreviewThumbnailCellWidth"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #region NewFileNameCellWidth
        private DataGridLength mNewFileNameCellWidth;
        public DataGridLength NewFileNameCellWidth
        {
            get
            {
                return this.mNewFileNameCellWidth;
            }
            set
            {
                if (this.mNewFileNameCellWidth == value)
                {
                    return;
                }

                this.mNewFileNameCellWidth = value;
                this.OnPropertyChanged("NewFileNameCellWidth"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #region PathCellWidth
        private DataGridLength mPathCellWidth;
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
                this.OnPropertyChanged("PathCellWidth"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #region StatusCellWidth
        private DataGridLength mStatusCellWidth;
        public DataGridLength StatusCellWidth
        {
            get
            {
                return this.mStatusCellWidth;
            }
            set
            {
                if (this.mStatusCellWidth == value)
                {
                    return;
                }

                this.mStatusCellWidth = value;
                this.OnPropertyChanged("StatusCellWidth"); // No C#6 syntax because we're targeting .NET 4.5
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Requires a non-null settings object; EnsureValuesAreCorrect runs first so every value
        /// read below comes after its adjustment.
        /// </summary>
        public void Initialize(BatchRenameAssetsWindowSettings settings)
        {
            settings.EnsureValuesAreCorrect();

            this.WindowWidth = settings.WindowWidth;
            this.WindowHeight = settings.WindowHeight;
            // A star weight, not pixels: with weights 1, 1 and 2 for file name, new file name and
            // path, the path column gets half of the width left after the 180 and 100 pixel fixed
            // columns.
            this.FileNameCellWidth = new DataGridLength(settings.FileNameCellWidth, DataGridLengthUnitType.Star);
            // Always a fixed 180 pixels whatever was saved, which is why this width is not written
            // back in GetBatchRenameAssetsWindowSettings.
            this.PreviewThumbnailCellWidth = new DataGridLength(180,
                                                                DataGridLengthUnitType.Pixel);
            this.NewFileNameCellWidth = new DataGridLength(settings.NewFileNameCellWidth, DataGridLengthUnitType.Star);
            this.PathCellWidth = new DataGridLength(settings.PathCellWidth, DataGridLengthUnitType.Star);
            // Likewise fixed at 100 pixels and not saved.
            this.StatusCellWidth = new DataGridLength(100,
                                                      DataGridLengthUnitType.Pixel);
        }

        /// <summary>
        /// For the three star-sized columns DataGridLength.Value is the star weight, so the saved
        /// numbers are weights that Initialize turns back into star lengths. Only the window size
        /// and these three weights are stored.
        /// </summary>
        public BatchRenameAssetsWindowSettings GetBatchRenameAssetsWindowSettings()
        {
            return new BatchRenameAssetsWindowSettings
            {
                WindowWidth = this.WindowWidth,
                WindowHeight = this.WindowHeight,
                FileNameCellWidth = this.FileNameCellWidth.Value,
                NewFileNameCellWidth = this.NewFileNameCellWidth.Value,
                PathCellWidth = this.PathCellWidth.Value,
            };
        }
    }
}
