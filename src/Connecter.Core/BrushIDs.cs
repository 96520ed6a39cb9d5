/*
 * Text IDs of brushes for file rating backgrounds, file type categories, the repository icon and a
 * drop feedback background. Each value repeats its constant's name exactly, case included.
 * VideoFileTypeBrush spells Type with a capital T, unlike the other file type IDs, which use
 * Filetype. The five rating IDs parallel those in ColorIDs, whose values end in Color instead of
 * Brush.
 */
namespace Connecter
{
    public static class BrushIDs
    {
        public const string RepositoryIconBrush = "RepositoryIconBrush";
        public const string RedFileRatingBackgroundBrush = "RedFileRatingBackgroundBrush";
        public const string GreenFileRatingBackgroundBrush = "GreenFileRatingBackgroundBrush";
        public const string BlueFileRatingBackgroundBrush = "BlueFileRatingBackgroundBrush";
        public const string PurpleFileRatingBackgroundBrush = "PurpleFileRatingBackgroundBrush";
        public const string YellowFileRatingBackgroundBrush = "YellowFileRatingBackgroundBrush";
        public const string ModelFiletypeBrush = "ModelFiletypeBrush";
        public const string MaterialFiletypeBrush = "MaterialFiletypeBrush";
        public const string ImageFiletypeBrush = "ImageFiletypeBrush";
        public const string VideoFileTypeBrush = "VideoFileTypeBrush";
        public const string OtherFiletypeBrush = "OtherFiletypeBrush";
        public const string AudioFiletypeBrush = "AudioFiletypeBrush";
        public const string BimFiletypeBrush = "BimFiletypeBrush";
        public const string CadFiletypeBrush = "CadFiletypeBrush";
        public const string ScriptFiletypeBrush = "ScriptFiletypeBrush";
        public const string GeneralDropFeedbackViewBackgroundBrush = "GeneralDropFeedbackViewBackgroundBrush";
    }
}
