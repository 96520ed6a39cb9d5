/*
 * Holds fixed minimum widths for six grid columns, from 90 for the type and file status columns up
 * to 280 for the found-in column.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    public static class MEFWindowSettingsDefaultValues
    {
        public const double FileNameCellMinWidth = 220d;
        public const double TypeCellMinWidth = 90d;
        public const double FileStatusCellMinWidth = 90d;
        public const double PathCellMinWidth = 250d;
        public const double PathStatusCellMinWidth = 110d;
        public const double FoundInCellMinWidth = 280d;
    }
}
