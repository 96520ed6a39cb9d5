/*
 * Maps an item or a file extension to an ItemType by scanning an ordered list of type states, and
 * falls back to the unknown type given to the constructor when no state claims the extension.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.ItemsTypeSystem
{
	internal class ItemTypeResolver: IItemTypeResolver
	{
		private readonly ItemType mUnknownItemType;
		private readonly IReadOnlyList<ItemTypeState> mItemTypes;

		public ItemTypeResolver(IReadOnlyList<ItemTypeState> itemTypes, ItemType unknownItemType)
		{
			mItemTypes = itemTypes;
			mUnknownItemType = unknownItemType;
		}

		public bool SupportsPreviews(IBaseItem item)
		{
			// Type lookup uses item.Extension, while the preview check is given
			// item.FilePath.FileExtension.
			return ResolveType(item).SupportsPreviews(item.FilePath.FileExtension);
		}

		public ItemTypeID ResolveTypeID(IBaseItem item)
		{
			var itemType = ResolveType(item);
			return itemType != null ? itemType.TypeID : ItemTypeID.Unknown;
		}

		public ItemType ResolveType(FileExtension extension)
		{
			// First match wins, so if two states claim one extension, the earlier entry in the
			// list decides.
			var type = mItemTypes.FirstOrDefault(t => t.ContainsExtension(extension));
			return type == null ? mUnknownItemType : type.ItemType;
		}

		public ItemType ResolveType(IBaseItem item)
		{
			return ResolveType(item.Extension);
		}

		public ItemTypeID ResolveTypeID(FileExtension extension)
		{
			return ResolveType(extension).TypeID;
		}
	}
}
