/*
 * Holds the widths of six data grid columns as star-sized DataGridLength values and converts them
 * to and from the plain numbers stored in MEFWindowSettings. Initialize takes a settings object
 * and first repairs any value below 1.0 through EnsureValues. It then assigns each width through
 * its property setter. GetMEFWindowSettings later copies each width's number back into a new
 * settings object. Each setter stores the value and calls OnPropertyChanged with its own property
 * name only when the value differs, so assigning the same length again does nothing. The
 * minimum-width properties return the same numbers that EnsureValues falls back to.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using System.Windows.Controls;

    internal class DataGridSizeViewModel : BaseViewModel
    {       
        /// <summary>
        /// Backing fields for the six width properties; Initialize writes them through the setters
        /// so each change still reaches OnPropertyChanged.
        /// </summary>
        private DataGridLength mFileNameCellWidth;
        private DataGridLength mTypeCellWidth;
        private DataGridLength mFileStatusCellWidth;
        private DataGridLength mPathCellWidth;
        private DataGridLength mPathStatusCellWidth;
        private DataGridLength mFoundInCellWidth;
        
        /// <summary>
        /// Fixed minimum widths per column; they never change, so no change call is ever made for
        /// them.
        /// </summary>
        public double FileNameCellMinWidth { get { return 220.0; } }
        public double TypeCellMinWidth { get { return 90.0; } }        
        public double FileStatusCellMinWidth { get { return 90.0; } }
        public double PathCellMinWidth { get { return 250.0; } }
        public double PathStatusCellMinWidth { get { return 110.0; } }
        public double FoundInCellMinWidth { get { return 280.0; } }


        public DataGridLength FileNameCellWidth
        {
            get { return mFileNameCellWidth; }
            set
            {                
                // An unchanged value returns early with no change call; DataGridLength equality
                // compares the whole length, not only its number.
                if (mFileNameCellWidth == value)
                {
                    return;
                }

                mFileNameCellWidth = value;
                OnPropertyChanged("FileNameCellWidth");
            }
        }

        public DataGridLength TypeCellWidth
        {
            get { return mTypeCellWidth; }
            set
            {
                if (mTypeCellWidth == value)
                {
                    return;
                }

                mTypeCellWidth = value;
                OnPropertyChanged("TypeCellWidth");
            }
        }

        public DataGridLength FileStatusCellWidth
        {
            get { return mFileStatusCellWidth; }
            set
            {
                if (mFileStatusCellWidth == value)
                {
                    return;
                }

                mFileStatusCellWidth = value;
                OnPropertyChanged("FileStatusCellWidth");
            }
        }

        public DataGridLength PathCellWidth
        {
            get { return mPathCellWidth; }
            set
            {
                if (mPathCellWidth == value)
                {
                    return;
                }

                mPathCellWidth = value;
                OnPropertyChanged("PathCellWidth");
            }
        }

        public DataGridLength PathStatusCellWidth
        {
            get { return mPathStatusCellWidth; }
            set
            {
                if (mPathStatusCellWidth == value)
                {
                    return;
                }

                mPathStatusCellWidth = value;
                OnPropertyChanged("PathStatusCellWidth");
            }
        }

        public DataGridLength FoundInCellWidth
        {
            get { return mFoundInCellWidth; }
            set
            {
                if (mFoundInCellWidth == value)
                {
                    return;
                }

                mFoundInCellWidth = value;
                OnPropertyChanged("FoundInCellWidth");
            }
        }
        

        public void Initialize(MEFWindowSettings settings)
        {
            // Runs first so that a width below 1.0, such as 0 from a settings object that was
            // never filled in, becomes its default before it is used. This changes the passed
            // object in place, and a null settings throws here.
            settings.EnsureValues();

            // Each stored number becomes a star factor, so the columns share the grid width in
            // proportion. With 220 and 90, the file name column gets about 2.4 times the type
            // column's share.
            FileNameCellWidth   = new DataGridLength(settings.FileNameDataGridCellWidth, DataGridLengthUnitType.Star);
            TypeCellWidth       = new DataGridLength(settings.TypeCellWidth, DataGridLengthUnitType.Star);
            FileStatusCellWidth = new DataGridLength(settings.FileStatusCellWidth, DataGridLengthUnitType.Star);
            PathCellWidth       = new DataGridLength(settings.PathCellWidth, DataGridLengthUnitType.Star);            
            PathStatusCellWidth = new DataGridLength(settings.PathStatusCellWidth, DataGridLengthUnitType.Star);
            FoundInCellWidth    = new DataGridLength(settings.FoundInCellWidth, DataGridLengthUnitType.Star);            
        }

        /// <summary>
        /// Builds a fresh settings object from each width's Value, which for the star lengths set
        /// by Initialize is the star factor. Widths that were never changed therefore come back as
        /// the same numbers that went in.
        /// </summary>
        public MEFWindowSettings GetMEFWindowSettings()
        => new MEFWindowSettings
        {
            FileNameDataGridCellWidth   = FileNameCellWidth.Value,
            TypeCellWidth               = TypeCellWidth.Value,
            FileStatusCellWidth         = FileStatusCellWidth.Value,
            PathCellWidth               = PathCellWidth.Value,
            PathStatusCellWidth         = PathStatusCellWidth.Value,            
            FoundInCellWidth            = FoundInCellWidth.Value
        };
    }    
}
