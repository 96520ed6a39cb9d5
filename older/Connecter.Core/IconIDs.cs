/*
 * String keys naming icon geometries, grouped by use: general actions, item types, tags, message
 * dialogs, notifications, search, file filters, markers and file ratings. Each value is a lookup
 * key, so the string, not the constant name, must match the resource it refers to. Being const,
 * each value is copied into calling code at compile time, so changing one means recompiling
 * callers.
 */
using System.Windows;

namespace Connecter
{
	public static class IconIDs
	{
		/// <summary>
		/// The value ends in Geometry though the constant name does not; lookups use the value.
		/// </summary>
		public const string SettingsIcon = "SettingsIconGeometry";
		public const string UndoIconGeometry = "UndoIconGeometry";

		public const string CopyFileIcon = "CopyFileIconGeometry";
		public const string CopyFileDottedIcon = "CopyFileDottedIconGeometry";

		public const string ForbiddenSignIcon = "ForbiddenSignIconGeometry";
		public const string NonRootRepositoryIcon = "NonRootRepositoryIconGeometry";

		/// <summary>
		/// These five values drop the Geometry suffix, unlike ItemDescriptionIcon just after them.
		/// </summary>
		public const string ModelItemTypeIcon = "ModelItemTypeIcon";
		public const string MaterialItemTypeIcon = "MaterialItemTypeIcon";
		public const string ImageItemTypeIcon = "ImageItemTypeIcon";
		public const string VideoItemTypeIcon = "VideoItemTypeIcon";
		public const string OtherItemTypeIcon = "OtherItemTypeIcon";
		public const string ItemDescriptionIcon = "ItemDescriptionIconGeometry";

		public const string DefaultTagIcon = "DefaultTagIconGeometry";

		public const string MessageDialogErrorIcon = "MessageDialogErrorIconGeometry";
		public const string MessageDialogWarningIcon = "MessageDialogWarningIconGeometry";

		public const string NotificationBellIcon = "NotificationBellIconGeometry";
		public const string NotificationBubbleIcon = "NotificationBubbleIconGeometry";
        
		/// <summary>
		/// The suffixes 1 and 2 are part of the keys themselves, so both strings must exist as
		/// distinct resources.
		/// </summary>
		public const string SearchIconGeometry1 = "SearchIconGeometry1";
		public const string SearchIconGeometry2 = "SearchIconGeometry2";
        public const string ReversedSearchIcon = "ReversedSearchIconGeometry";
		public const string SearchPathIcon = "SearchPathIconGeometry";
        
		/// <summary>
		/// The value starts with 3D rather than Model, so renaming this constant leaves the key
		/// unchanged.
		/// </summary>
		public const string ModelFilesFilterIcon = "3DFilesFilterIconGeometry";
		public const string MaterialFilesFilterIcon = "MaterialFilesFilterIconGeometry";
		public const string ImageFilesFilterIcon = "ImageFilesFilterIconGeometry";
		public const string VedoFilesFilterIcon = "VedoFilesFilterIconGeometry";
	    public const string OtherFilesFilterIcon = "OtherFilesFilterIconGeometry";
		public const string MissingItemsFilterIcon = "MissingItemsFilterIconGeometry";
		public const string ByPreviewsFilterIcon = "ByPreviewsFilterIconGeometry";

		public const string RightArrowOnlyIcon = "RightArrowOnlyIconGeometry";
		public const string PlusIcon = "PlusIconGeometry";
		public const string StarIcon = "StarIconGeometry";
		public const string HiddenIcon = "HiddenIconGeometry";
		public const string SubstanceLogoIcon = "SubstanceLogoIconGeometry";

		#region FileRating Icons

		/// <summary>
		/// Rating markers: star counts, faces, thumbs, arrows and symbols; each value is exactly
		/// the constant name with Geometry appended.
		/// </summary>
		public const string OneStarFileRating = "OneStarFileRatingGeometry";

		public const string TwoStarsFileRating = "TwoStarsFileRatingGeometry";

		public const string ThreeStarsFileRating = "ThreeStarsFileRatingGeometry";
		
		public const string FourStarsFileRating = "FourStarsFileRatingGeometry";
		
		public const string FiveStarsFileRating = "FiveStarsFileRatingGeometry";
		
		public const string ErrorFaceFileRating = "ErrorFaceFileRatingGeometry";
		
		public const string SadFaceFileRating = "SadFaceFileRatingGeometry";
		
		public const string DontCareFaceFileRating = "DontCareFaceFileRatingGeometry";
		
		public const string SmileyFaceFileRating = "SmileyFaceFileRatingGeometry";
		
		public const string HappierFaceFileRating = "HappierFaceFileRatingGeometry";
		
		public const string ThumbsUpFileRating = "ThumbsUpFileRatingGeometry";
		
		public const string ThumbsDownFileRating = "ThumbsDownFileRatingGeometry";
		
		public const string OneDownArrowFileRating = "OneDownArrowFileRatingGeometry";
		
		public const string TwoDownArrowsFileRating = "TwoDownArrowsFileRatingGeometry";
		
		public const string ThreeDownArrowsFileRating = "ThreeDownArrowsFileRatingGeometry";
		
		public const string XFileRating = "XFileRatingGeometry";
		
		public const string MedalFileRating = "MedalFileRatingGeometry";
		
		public const string DiamondFileRating = "DiamondFileRatingGeometry";
		
		public const string CrownFileRating = "CrownFileRatingGeometry";

		public const string CheckMarkFileRating = "CheckMarkFileRatingGeometry";

		#endregion

	}
}
