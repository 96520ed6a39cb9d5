/*
 * Reads type-specific data from any IDynamicSubsetSource by switching on Type and casting to the
 * matching concrete class. Types that lack the data get an empty or neutral value. It also maps
 * subset types to items supply modes and to icon resource keys, and offers group checks for items
 * collections.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public static class IDynamicSubsetSourceExtensions
    {
        public static DirectoryPath DirectoryPath(this IDynamicSubsetSource source)
        {
            // Each cast depends on Type agreeing with the concrete class; a mismatch throws
            // InvalidCastException.
            switch (source.Type)
            {
                case DynamicSubsetType.Directory:
                return ((DirectoryDynamicSubsetSource)source).DirectoryPath;
                case DynamicSubsetType.SearchInSelectedFolder:
                return ((SearchInSelectedFolderDynamicSubsetSource)source).DirectoryPath;
                // Fully qualified because inside this class the name DirectoryPath refers to this
                // method.
                default: return Connecter.IO.DirectoryPath.Empty;
            }
        }

        public static string SearchString(this IDynamicSubsetSource source)
        {
            switch (source.Type)
            {
                case DynamicSubsetType.SearchInAllFolders:
                return ((SearchInAllFoldersDynamicSubsetSource)source).SearchString;
                case DynamicSubsetType.SearchInSelectedFolder:
                return ((SearchInSelectedFolderDynamicSubsetSource)source).SearchString;
                case DynamicSubsetType.SearchInAllTags:
                return ((SearchInAllTagsDynamicSubsetSource)source).SearchString;
                case DynamicSubsetType.SearchInSelectedTags:
                return ((SearchInSelectedTagsDynamicSubsetSource)source).SearchString;
                // Types not listed, such as Directory and Tags, yield an empty string, never null.
                default: return string.Empty;
            }
        }

        public static IEnumerable<long> TagIDs(this IDynamicSubsetSource source)
        {
            switch (source.Type)
            {
                case DynamicSubsetType.Tags:
                return ((TagsDynamicSubsetSource)source).TagsIDs;
                case DynamicSubsetType.SearchInSelectedTags:
                return ((SearchInSelectedTagsDynamicSubsetSource)source).TagsIDs;
                // An empty sequence lets callers enumerate without a null check.
                default: return Enumerable.Empty<long>();
            }
        }
        
        /// <summary>
        /// Each of the four search types maps to the mode with the same name; Directory, Tags and
        /// any other type map to Normal.
        /// </summary>
        public static ItemsSupplyMode SupplyMode(this IDynamicSubsetSource source)
        {
            switch (source.Type)
            {
                case DynamicSubsetType.SearchInAllFolders:
                return ItemsSupplyMode.SearchInAllFolders;
                case DynamicSubsetType.SearchInSelectedFolder:
                return ItemsSupplyMode.SearchInSelectedFolder;
                case DynamicSubsetType.SearchInAllTags:
                return ItemsSupplyMode.SearchInAllTags;
                case DynamicSubsetType.SearchInSelectedTags:
                return ItemsSupplyMode.SearchInSelectedTags;
                default:
                return ItemsSupplyMode.Normal;
            }
        }

        public static string GetIconID(this IDynamicSubsetSource source)
        {
            return GetIconID(source.Type);
        }

        /// <summary>
        /// Returns a geometry resource key. All four search types share one key, and any unlisted
        /// type gets a separate fallback key.
        /// </summary>
        public static string GetIconID(this DynamicSubsetType type)
        {
            switch (type)
            {
                case DynamicSubsetType.Directory: return "FolderIconGeometry";
                case DynamicSubsetType.Tags: return "DefaultTagIconGeometry";
                case DynamicSubsetType.SearchInAllFolders: return "SearchIconGeometry2";
                case DynamicSubsetType.SearchInSelectedFolder: return "SearchIconGeometry2";
                case DynamicSubsetType.SearchInAllTags: return "SearchIconGeometry2";
                case DynamicSubsetType.SearchInSelectedTags: return "SearchIconGeometry2";
                default: return "ErrorFaceFileRatingGeometry";
            }
        }

        /// <summary>
        /// Only a Tags source carries its own mode, so every other type reports Normal.
        /// </summary>
        public static IntersectTagsMode IntersectTagsMode(this IDynamicSubsetSource source)
        {
            if (source.Type == DynamicSubsetType.Tags)
            {
                return ((TagsDynamicSubsetSource) source).IntersectTagsMode;
            }
            else
            {
                // Qualified with BusinessObjects because the method's own name IntersectTagsMode
                // hides the enum inside this class.
                return BusinessObjects.IntersectTagsMode.Normal;
            }
        }

        /// <summary>
        /// True only for a Tags source whose mode is InersectTags.
        /// </summary>
        public static bool IntersectTags(this IDynamicSubsetSource source)
        {
            return source.IntersectTagsMode() == BusinessObjects.IntersectTagsMode.InersectTags;
        }
    }

    public static class ItemsCollectionExtensions
    {
        /// <summary>
        /// IsInGroup and IsNotInGroup are exact opposites, both deciding by whether Group is null.
        /// </summary>
        public static bool IsInGroup(this IItemsCollection collection)
        {
            return collection.Group != null;
        }

        public static bool IsNotInGroup(this IItemsCollection collection)
        {
            return collection.Group == null;
        }
    }
}
