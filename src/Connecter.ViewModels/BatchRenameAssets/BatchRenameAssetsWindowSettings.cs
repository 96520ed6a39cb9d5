/*
 * Holds the batch rename window size and three column widths. A factory fills every value from the
 * minimum constants. A repair step replaces any value below 1 with its minimum.
 */
namespace Connecter.ViewModels.BatchRenameAssets
{
    public class BatchRenameAssetsWindowSettings
    {
        /// <summary>
        /// Starts at the minimums, e.g. a 1365 by 740 window with file name, new name and path
        /// columns each 150 wide.
        /// </summary>
        public static BatchRenameAssetsWindowSettings Default()
        {
            return new BatchRenameAssetsWindowSettings()
            {
                WindowWidth = BatchRenameAssetsWindowSettingsDefaultValues.WindowMinWidth,
                WindowHeight = BatchRenameAssetsWindowSettingsDefaultValues.WindowMinHeight,

                FileNameCellWidth = BatchRenameAssetsWindowSettingsDefaultValues.FileNameCellMinWidth,
                NewFileNameCellWidth = BatchRenameAssetsWindowSettingsDefaultValues.NewFileNameCellMinWidth,
                PathCellWidth = BatchRenameAssetsWindowSettingsDefaultValues.PathCellMinWidth,
            };
        }

        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }

        public double FileNameCellWidth { get; set; }

        public double NewFileNameCellWidth { get; set; }

        public double PathCellWidth { get; set; }

        /// <summary>
        /// Each value is checked on its own, and only 0 or negatives are replaced. For example, a
        /// WindowWidth of 0 becomes 1365, but 800 stays 800 even though it is below the minimum.
        /// </summary>
        public void EnsureValuesAreCorrect()
        {
            if (WindowWidth < 1)
                WindowWidth = BatchRenameAssetsWindowSettingsDefaultValues.WindowMinWidth;

            if (WindowHeight < 1)
                WindowHeight = BatchRenameAssetsWindowSettingsDefaultValues.WindowMinHeight;

            if (FileNameCellWidth < 1)
                FileNameCellWidth = BatchRenameAssetsWindowSettingsDefaultValues.FileNameCellMinWidth;

            if (NewFileNameCellWidth < 1)
                NewFileNameCellWidth = BatchRenameAssetsWindowSettingsDefaultValues.NewFileNameCellMinWidth;

            if (PathCellWidth < 1)
                PathCellWidth = BatchRenameAssetsWindowSettingsDefaultValues.PathCellMinWidth;
        }
    }
}
