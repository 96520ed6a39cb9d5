/*
 * Counts the valid and total preview files for a drop and derives yes/no answers from the two
 * counts; Reset sets both counts back to zero.
 */
namespace Connecter.ViewModels.VersionControl
{
    internal class DropVerserionPreviewState
    {
        public int ValidPreviewsCount { get; set; }
        public int TotalPreviewsCount { get; set; }

        public bool HasValidPreviewFiles
        {
            get
            {
                return ValidPreviewsCount > 0;
            }
        }

        public bool AreAllPreviewFilesValid
        {
            get
            {
                // For example, 3 valid of 3 gives true and 2 of 3 gives false; after Reset both
                // counts are zero, so this and AreAllpreviewFilesInvalid are true at once.
                return ValidPreviewsCount == TotalPreviewsCount;
            }
        }

        public bool AreAllpreviewFilesInvalid
        {
            get
            {
                return ValidPreviewsCount == 0;
            }
        }

        public bool IsDroppingSingleFile
        {
            get
            {
                return TotalPreviewsCount == 1;
            }
        }

        public void Reset()
        {
            ValidPreviewsCount = 0;
            TotalPreviewsCount = 0;
        }
    }
}
