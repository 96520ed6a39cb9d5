/*
 * Gives each preferences option a position value. The values climb by 20 from 20 to 160, leaving
 * gaps such as 30 where a new option can go without renumbering the rest.
 */
namespace Connecter
{
    /// <summary>
    /// Defines the cut pie ordering of the preferences options.
    /// </summary>
    public static class PreferencesOrdering
    {
        public const double ThumbnailSize = 20;
        public const double UseSharedFolderColors = 40;
        public const double UseTransparencyInLightbox = 60;
        public const double HDRLightingMode = 80;
        public const double HDRLoadMode = 100;
        public const double AutoHideCustomPreviews = 120;
        public const double SearchInImageFileKeywords = 140;
        public const double ShowSampleProducts = 160;
    }
}
