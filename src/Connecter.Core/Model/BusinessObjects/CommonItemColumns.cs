/*
 * Defines string keys for item properties and the ItemRating scale that items carry. Most keys
 * equal member names on IBaseItem or the interfaces it extends, such as FileName, Tags,
 * ImagePreviewsCount and HasFeedback, so a key compares equal to nameof of that member. Name and
 * VersionStatuses are not IBaseItem members.
 */
namespace Connecter.Model.BusinessObjects
{
    public static class ItemProperties
    {
        public const string Name = "Name";

        public const string FileName = "FileName";
        public const string FilePath = "FilePath";
        public const string Extension = "Extension";

        public const string Tags = "Tags";
        public const string HasTags = "HasTags";

        public const string IsFileMissingInFS = "IsFileMissingInFS";

        public const string Description = "Description";

        public const string CustomPreviewsCount = "CustomPreviewsCount";
        public const string ImagePreviewsCount = "ImagePreviewsCount";
        public const string IsCatalogued = "IsCatalogued";

        public const string MainImagePreview = "MainImagePreview";

        public const string IsStarred = "IsStarred";
        public const string IsHidden = "IsHidden";
        /// <summary>
        /// The constant is named Rating, but its value is "ItemRating", which is the name of the
        /// IBaseItem property. Code that compares against property names must use this value, not
        /// the constant's name.
        /// </summary>
        public const string Rating = "ItemRating";

        

        public const string FileFormatData = "FileFormatData";

        public const string Versions = "Versions";
        public const string VersionStatuses = "VersionStatuses";

        public const string CustomProperties = "CustomProperties";

        public const string HasFeedback = "HasFeedback";
    }

    /// <summary>
    /// Zero means unrated and 1 to 5 count stars. Values from 6 up name symbols rather than a star
    /// count, so a larger number does not mean more stars.
    /// </summary>
    public enum ItemRating
    {
        None = 0,
        OneStar = 1,
        TwoStars = 2,
        ThreeStars = 3,
        FourStars = 4,
        FiveStars = 5,
        ErrorFace = 6,
        SadFace = 7,
        DontCareFace = 8,
        SmileyFace = 9,
        HappierFace = 10,
        ThumsbUp = 11,
        ThumbsDown = 12,
        OneDownArrow = 13,
        TwoDownArrows = 14,
        ThreeDownArrows = 15,
        X = 16,
        Medal = 17,
        Diamond = 18,
        Crown = 19,
        CheckMark = 20
    }
}
