/*
 * Builds the anonymous objects sent as web catalog events. Each has a freshly generated id, a type
 * string and a data payload. Tag events carry tag GUIDs, names and parent ids. File events
 * describe an added item with its previews, a rename, preview removal or reordering, and tagging
 * or untagging. TagAdded and FileAdded also stamp a fixed catalog id. The private helpers turn
 * preview data into arrays of preview entries sorted by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.Items;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	internal static class WebCatalogEventFactory
	{
		public static object CreateTagAddedEvent(ITag tag)
		{
			return CreateTagAddedEvent(tag.Guid.ToString(), tag.GetParentGuid().ToString(), tag.Name);
		}
		public static object CreateTagAddedEvent(string guid, string parentGuid, string name)
		{
			// The property names become field names once serialized, so renaming them changes what
			// is sent; each event keeps its own casing (TagRemoved uses TagId, TagParentChanged
			// uses Id and ParentId), so copy names exactly.
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "TagAdded",
				data = new
				{
					id = guid,
					catalogId = WebCatalogGuid,
					parentId = parentGuid,
					name = name
				}
			};
		}

		public static object CreateTagNameChangedEvent(string guid, string newName)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "TagNameChanged",
				data = new
				{
					id = guid,
					name = newName,
				}
			};
		}

		public static object CreateTagRemovedEvent(string guid)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "TagRemoved",
				data = new
				{
					TagId = guid,
				}
			};
		}

		public static object CreateTagMovedEvent(string guid, string newParentGuid)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "TagParentChanged",
				data = new
				{
					Id = guid,
					ParentId = newParentGuid,
				}
			};
		}

		/// <summary>
		/// The extension is lowercased and tags always starts empty. Previews list the custom
		/// previews and then the native one when it has image links; see GetPreviews.
		/// </summary>
		public static object CreateItemAddedEvent(IBaseItem item, ItemType itemType, ItemPreviewsData itemPreviewsData)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FileAdded",
				data = new
				{
					fileId = item.Guid.ToString(),
					catalogId = WebCatalogGuid,
					name = item.FileName.NameWithoutExtension,
					extension = item.FileName.Extension.Value.ToLower(),
					description = item.Description,

					fileType = GetFileType(itemType),
					tags = new object[] { },
					previews = GetPreviews(item.FilePath, itemPreviewsData)
				}
			};
		}

		/// <summary>
		/// Unlike FileAdded, which sends the name without its extension, this sends FileName.Value.
		/// </summary>
		public static object CreateItemFileNameChagedEvent(IBaseItem item)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FileNameChanged",
				data = new
				{
					fileId = item.Guid.ToString(),
					name = item.FileName.Value
				}
			};
		}

		public static object CreateItemPreviewAddedEvent(IBaseItem item, IEnumerable<CustomPreviewData> customPreviewDataList)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FilePreviewsAdded",
				data = new
				{
					fileId = item.Guid.ToString(),
					addPreviews = GetCustomPreviews(customPreviewDataList),
				}
			};
		}

		/// <summary>
		/// Removal and reordering share the type FileChanged and differ only in which data key is
		/// present: removePreviews or changePreviewsOrder. Each previewId here is whatever
		/// PreviewInfo.ToString returns.
		/// </summary>
		public static object CreateItemPreviewRemovedEvent(string guid, PreviewInfo[] previewDataList)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FileChanged",
				data = new
				{
					fileId = guid,
					removePreviews = previewDataList.Select(p => new { previewId = p.ToString() }).ToArray(),
				}
			};
		}

		public static object CreateItemPreviewOrderingChangedEvent(string guid, PreviewPositionChange[] previewsPosition)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FileChanged",
				data = new
				{
					fileId = guid,
					changePreviewsOrder = GetPreviewsPositionChange(previewsPosition),
				}
			};
		}

		public static object CreateItemsTaggedEvent(string tagGuid, string[] itemsGuid)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FilesTagged",
				data = new
				{
					tagId = tagGuid,
					fileIds = itemsGuid
				}
			};
		}

		/// <summary>
		/// The payload matches FilesTagged; only the type string differs.
		/// </summary>
		public static object CreateItemsUntaggedEvent(string tagGuid, string[] itemsGuid)
		{
			return new
			{
				id = GuidGenerator.NewStringGuid(),
				type = "FileUntagged",
				data = new
				{
					tagId = tagGuid,
					fileIds = itemsGuid
				}
			};
		}

		/// <summary>
		/// Both TagAdded and FileAdded events target this one catalog id.
		/// </summary>
		const string WebCatalogGuid = "55ec33a6-74b0-49fa-8e9e-51bac25d1dad";
		#region Auxiliars methods

		private static object[] GetPreviews(FilePath filePath, ItemPreviewsData itemPreviewsData)
		{
			var result = new List<object>();

			var nativePreviewData = itemPreviewsData.NativePreviewData;
			var customPreviewDataList = itemPreviewsData.CustomPreviewDataList;

			result.AddRange(GetCustomPreviews(customPreviewDataList));
			// The native preview goes after the custom ones, with an index one past the highest
			// custom index. Custom indexes 0, 2 and 5 give it 6, and with no custom previews it
			// gets 0. Its size is always sent as 1024x768, and its previewId is newly generated on
			// every call.
			if (itemPreviewsData.NativePreviewData.HasImageLinks)
			{
				result.Add(new
				{
					previewId = GuidGenerator.NewStringGuid(),
					name = filePath.FileName.Value,
					index = customPreviewDataList.Any() ? (customPreviewDataList.Max(d => d.Preview.Index) + 1) : 0,

					width = 1024,
					height = 768,

					thumbnailUrl = nativePreviewData.ImageLinks.ThumbnailImageLink,
					url = nativePreviewData.ImageLinks.FullSizeImageLink
				});
			}

			return result.ToArray();
		}

		private static object[] GetCustomPreviews(IEnumerable<CustomPreviewData> customPreviewsDataList)
		{
			// Sorting by Index makes the array follow preview position whatever the input order;
			// OrderBy is stable, so equal indexes keep their input order.
			return customPreviewsDataList.OrderBy(d => d.Preview.Index).Select(d =>
			{
				var preview = d.Preview;
				return new
				{
					previewId = preview.Guid.ToString(),
					name = preview.FilePath.FileName.Value,
					index = preview.Index,
					width = preview.Width,
					height = preview.Height,
					thumbnailUrl = d.ImageLinks.ThumbnailImageLink,
					url = d.ImageLinks.FullSizeImageLink
				};
			}).ToArray();
		}

		private static object[] GetPreviewsPositionChange(PreviewPositionChange[] previewsPosition)
		{
			// Entries are sorted by NewPosition, each carrying its preview id and new index. For
			// example, changes A→3 and B→1 send B with index 1 first, then A with 3.
			return previewsPosition.OrderBy(d => d.NewPosition).Select(d => new
			{
				previewId = d.PreviewGuid,
				index = d.NewPosition,
			}).ToArray();
		}

		private static string GetFileType(ItemType itemType)
		{
			string itemName = null;
			// Model maps to "3d"; any type id not listed falls back to "other", the same as
			// ItemTypeID.Other.
			switch (itemType.TypeID)
			{
				case Connecter.Model.ItemTypeID.Model:
					itemName = "3d";
					break;
				case Connecter.Model.ItemTypeID.Material:
					itemName = "material";
					break;
				case Connecter.Model.ItemTypeID.Image:
					itemName = "image";
					break;
                case Connecter.Model.ItemTypeID.Video:
                    itemName = "video";
                    break;
                case Connecter.Model.ItemTypeID.Other:
					itemName = "other";
					break;
				default:
					itemName = "other";
					break;
			}
			return itemName;
		}
		#endregion
	}
}
