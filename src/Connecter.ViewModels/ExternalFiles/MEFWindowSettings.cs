/*
 * Plain holder for six column widths, with EnsureValues to replace numbers below 1.0 and a Default
 * instance holding the fallback set.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    public class MEFWindowSettings
    {
        #region Properties
                        
        public double FileNameDataGridCellWidth { get; set; }
        public double TypeCellWidth { get; set; }
        public double FileStatusCellWidth { get; set; }
        public double PathCellWidth { get; set; }
        public double PathStatusCellWidth { get; set; }
        public double FoundInCellWidth { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Any width below 1.0, including 0 from an unset property or a negative number, is
        /// replaced in place by its default. For example, TypeCellWidth 0.5 becomes 90, while 1.0
        /// is kept.
        /// </summary>
        public void EnsureValues()
        {
            if (FileNameDataGridCellWidth < 1.0)
            {
                FileNameDataGridCellWidth = 220.0;
            }

            if (TypeCellWidth < 1.0)
            {
                TypeCellWidth = 90.0;
            }

            if (FileStatusCellWidth < 1.0)
            {
                FileStatusCellWidth = 90.0;
            }

            if (PathCellWidth < 1.0)
            {
                PathCellWidth = 250.0;
            }

            if (PathStatusCellWidth < 1.0)
            {
                PathStatusCellWidth = 110.0;
            }

            if (FoundInCellWidth < 1.0)
            {
                FoundInCellWidth = 280.0;
            }
        }

        #endregion // Public methods

        #region Static properties
        
        /// <summary>
        /// These are the same numbers EnsureValues falls back to and DataGridSizeViewModel returns
        /// as minimum widths. It is a single shared instance, so changes to its properties are seen
        /// by every reader.
        /// </summary>
        public static MEFWindowSettings Default = new MEFWindowSettings
        {                                    
            FileNameDataGridCellWidth   = 220,
            TypeCellWidth               = 90,
            FileStatusCellWidth         = 90,
            PathCellWidth               = 250,
            PathStatusCellWidth         = 110,
            FoundInCellWidth            = 280
        };

        #endregion // Static properties
    }
}
