/*
 * Classifies files by extension against an IItemTypeSystem, with no state of its own. Each
 * FilePath or IBaseItem overload reduces its argument to a FileExtension and calls the matching
 * FileExtension overload. GetItemTypeID scans ItemTypes for the first type that claims the
 * extension. GetItemType then scans ItemTypes a second time for the first type with that ID. The
 * Is* predicates skip ItemTypes and ask a single dedicated type property, while IsSupported asks
 * whether any listed type claims the extension.
 */
using Connecter.IO;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class ItemTypeExtensions
    {
        /// <summary>
        /// The answer comes from ItemType.SupportsPreviews, given the extension of the item's
        /// FilePath, so the item type decides which of its extensions allow previews.
        /// </summary>
        public static bool SupportsPreviews(this ItemType type, IBaseItem item)
        {
            return type.SupportsPreviews(item.FilePath.FileExtension);
        }

        // --

        public static ItemTypeID GetItemTypeID(this IItemTypeSystem itemTypeSystem, FilePath filePath)
        {
            return itemTypeSystem.GetItemTypeID(filePath.FileExtension);
        }

        public static ItemTypeID GetItemTypeID(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            // The first type in ItemTypes that claims the extension wins, so if two types share an
            // extension the enumeration order decides.
            var type = itemTypeSystem.ItemTypes.FirstOrDefault(t => t.ContainsExtension(extension));
            // FirstOrDefault gives null when no type claims the extension. An empty ItemTypes
            // sequence also lands here and returns Unknown.
            if (type != null) {
                return type.TypeID;
            }

            // Unclaimed extensions map to ItemTypeID.Unknown, never null.
            return ItemTypeID.Unknown;
        }

        public static ItemType GetItemType(this IItemTypeSystem itemTypeSystem, FilePath filePath)
        {
            return itemTypeSystem.GetItemType(filePath.FileExtension);
        }

        /// <summary>
        /// Throws InvalidOperationException when no type in ItemTypes has the resolved ID, which
        /// includes an unclaimed extension unless a type carries ItemTypeID.Unknown.
        /// </summary>
        public static ItemType GetItemType(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            // Each call scans ItemTypes twice, first by extension to find the ID, then by that ID
            // to find the type.
            var typeId = itemTypeSystem.GetItemTypeID(extension);
            // Goes through the type ID instead of reusing the matched type, so the result is the
            // first type with that ID, not necessarily the one that matched the extension.
            return itemTypeSystem.ItemTypes.First(t => t.TypeID == typeId);
        }


        /// <summary>
        /// The IBaseItem overloads read item.Extension, while the FilePath overloads and
        /// SupportsPreviews read FilePath.FileExtension.
        /// </summary>
        public static ItemTypeID GetItemTypeID(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.GetItemTypeID(item.Extension);
        }

        public static ItemType GetItemType(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.GetItemType(item.Extension);
        }

        // --

        public static bool IsModel(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            // Each Is* check reads only its own dedicated property, not ItemTypes. If a type
            // listed earlier in ItemTypes also claims the extension, IsModel can be true while
            // GetItemTypeID reports that earlier type's ID. Several Is* checks can be true for the
            // same extension.
            return itemTypeSystem.ModelItemType.ContainsExtension(extension);
        }

        public static bool IsMaterial(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            return itemTypeSystem.MaterialItemType.ContainsExtension(extension);
        }

        public static bool IsImage(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            return itemTypeSystem.ImageItemType.ContainsExtension(extension);
        }

        public static bool IsVideo(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            return itemTypeSystem.VideoItemType.ContainsExtension(extension);
        }

        public static bool IsAudio(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            return itemTypeSystem.AudioItemType.ContainsExtension(extension);
        }

        // --

        public static bool IsBIM(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            // BIM and CAD are read from separate properties, so an extension claimed by both makes
            // both IsBIM and IsCAD true.
            return itemTypeSystem.BIMItemType.ContainsExtension(extension);
        }

        public static bool IsCAD(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            return itemTypeSystem.CADItemType.ContainsExtension(extension);
        }

        // --

        public static bool IsScript(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            return itemTypeSystem.ScriptItemType.ContainsExtension(extension);
        }

        // --

        public static bool IsOther(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            // This tests membership in OtherItemType only. It is not a fallback for extensions
            // that no type claims; GetItemTypeID and IsSupported handle those.
            return itemTypeSystem.OtherItemType.ContainsExtension(extension);
        }


        public static bool IsModel(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            // Each item overload passes item.Extension straight to its FileExtension overload, so
            // for the same extension the two always give the same result.
            return itemTypeSystem.IsModel(item.Extension);
        }
        public static bool IsMaterial(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsMaterial(item.Extension);
        }
        public static bool IsImage(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsImage(item.Extension);
        }
        public static bool IsVideo(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsVideo(item.Extension);
        }
        public static bool IsAudio(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsAudio(item.Extension);
        }
        // --
        public static bool IsBIM(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsBIM(item.Extension);
        }
        public static bool IsCAD(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsCAD(item.Extension);
        }
        // --
        public static bool IsScript(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsScript(item.Extension);
        }
        // --
        public static bool IsOther(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            return itemTypeSystem.IsOther(item.Extension);
        }

        public static bool IsSupported(this IItemTypeSystem itemTypeSystem, IBaseItem item)
        {
            // This reads item.Extension, matching the item overloads of GetItemTypeID and
            // GetItemType, so those three agree for a given item.
            return itemTypeSystem.IsSupported(item.Extension);
        }

        /// <summary>
        /// True when any type claims the extension, so it agrees with GetItemTypeID returning
        /// something other than Unknown.
        /// </summary>
        public static bool IsSupported(this IItemTypeSystem itemTypeSystem, FileExtension extension)
        {
            // Any stops at the first type that claims the extension. An empty ItemTypes sequence
            // makes every extension unsupported.
            return itemTypeSystem.ItemTypes.Any(t => t.ContainsExtension(extension));
        }
    }
}
