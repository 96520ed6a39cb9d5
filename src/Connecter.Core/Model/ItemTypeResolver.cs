/*
 * Maps an item to its type by looking up its extension in per-category sets built once from a type
 * system. ResolveTypeID checks those sets in a fixed order. ResolveType then finds the ItemType
 * object with that ID in the type system's list, and SupportsPreviews uses it to ask about the
 * item's own extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// Provides a way to check item's type based on a provided IItemTypeSystem.
    /// </summary>
    public class ItemTypeResolver 
    {
        private readonly IReadOnlyList<ItemType> mItemTypes;

        private readonly HashSet<string> mModelFiles;
        private readonly HashSet<string> mMaterialFiles;
        private readonly HashSet<string> mImageFiles;
        private readonly HashSet<string> mVideoFiles;
        private readonly HashSet<string> mOtherFiles;

        public ItemTypeResolver(IItemTypeSystem typeSystem)
        {
            // Each set compares without regard to case, so ".OBJ" and ".obj" resolve alike.
            mModelFiles = new HashSet<string>(typeSystem.ModelFileExtensions, StringComparer.OrdinalIgnoreCase);
            mMaterialFiles = new HashSet<string>(typeSystem.MaterialFileExtensions, StringComparer.OrdinalIgnoreCase);
            mImageFiles = new HashSet<string>(typeSystem.ImageFileExtensions, StringComparer.OrdinalIgnoreCase);
            mVideoFiles = new HashSet<string>(typeSystem.VideoFileExtensions, StringComparer.OrdinalIgnoreCase);
            mOtherFiles = new HashSet<string>(typeSystem.OtherFileExtensions, StringComparer.OrdinalIgnoreCase);

            mItemTypes = typeSystem.ItemTypes;
        }

        /// <summary>
        /// Model is checked first, then material, image, video and other. An extension listed in
        /// two sets therefore resolves to the earlier one, and an extension in none gives Unknown.
        /// </summary>
        public ItemTypeID ResolveTypeID(IBaseItem item)
        {
            var fileExt = item.Extension.Value;

            if (mModelFiles.Contains(fileExt))
            {
                return ItemTypeID.Model;
            }

            if (mMaterialFiles.Contains(fileExt))
            {
                return ItemTypeID.Material;
            }

            if (mImageFiles.Contains(fileExt))
            {
                return ItemTypeID.Image;
            }

            if (mVideoFiles.Contains(fileExt))
            {
                return ItemTypeID.Video;
            }

            if (mOtherFiles.Contains(fileExt))
            {
                return ItemTypeID.Other;
            }

            return ItemTypeID.Unknown;
        }

        /// <summary>
        /// First throws if the type system's list has no ItemType with the resolved ID, and that
        /// includes Unknown.
        /// </summary>
        public ItemType ResolveType(IBaseItem item)
        {
            var typeID = ResolveTypeID(item);
            return mItemTypes.First(t => t.TypeID == typeID);
        }

        /// <summary>
        /// Resolves the type from the item's Extension but passes FilePath.FileExtension to the
        /// type's check.
        /// </summary>
        public bool SupportsPreviews(IBaseItem item)
        {
            return ResolveType(item).SupportsPreviews(item.FilePath.FileExtension);
        }
    }
}
