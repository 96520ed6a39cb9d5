/*
 * Builds an IndexedItem for a base item, keyed by its encoded full path, by filling the searchable
 * fields one source at a time. The file name is always added. Tags, description and custom
 * properties are added only when present. Image keywords are added only when the search options
 * ask for them and the file is not missing on disk. Errors while reading keywords are logged and
 * skipped, so one unreadable file does not stop indexing, but cancellation still propagates.
 */
using System;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Search;
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;
using sybelio.Diagnostics;
using System.Threading;

namespace Connecter.Model
{
	internal class ItemSearchIndexFactory
	{
		public const string Tags = "Tags";
		public const string FileName = "FileName";
		public const string Description = "Description";
		public const string ImageKeywords = "ImageKeywords";
		public const string CustomProperties = "CustomProperties";

		public static readonly string[] FilesSearchFields = {
			ItemSearchIndexFactory.FileName,
			ItemSearchIndexFactory.Description,
			ItemSearchIndexFactory.Tags,
			ItemSearchIndexFactory.ImageKeywords,
			ItemSearchIndexFactory.CustomProperties
		};

		private readonly IImageFilesManager mImageFilesManager;
		private readonly ItemsSearchOptions mSearchOptions;

		public ItemSearchIndexFactory(IImageFilesManager imageFilesManager, ItemsSearchOptions searchOptions)
		{
			mSearchOptions = searchOptions;
			mImageFilesManager = imageFilesManager;
		}

		public IndexedItem CreateIndex(IBaseItem item, CancellationToken cancellation)
		{
			var id = new IndexedItem(item.FilePath.FullPathEnc);

			id.AddFileName(item.FileName);
			AddTags(item, id);
			AddDescription(item, id);
			AddCustomProperties(item, id);
			AddImageKeywords(item, id, cancellation);

			return id;
		}

		public IEnumerable<IndexedItem> CreateIndex(IEnumerable<IBaseItem> items, CancellationToken cancellation)
		{
			// ToArray builds every index during this call, so the cancellation token is checked
			// now rather than when a caller later enumerates the result.
			return items.Select(i => this.CreateIndex(i, cancellation)).ToArray();
		}

		private void AddTags(IBaseItem item, IndexedItem index)
		{
			// AncestorsAndSelf adds the ancestors of the item's tags, so their names are indexed
			// too.
			var tags = item.GetTags().AncestorsAndSelf();
			if (tags.Any())
			{
				index.AddTags(tags);
			}
		}

		private void AddDescription(IBaseItem item, IndexedItem index)
		{
			if (StringUtil.IsNotNullOrEmpty(item.Description))
			{
				index.AddDescription(item.Description);
			}
		}

		private void AddCustomProperties(IBaseItem item, IndexedItem index)
		{
			var customProperties = item.CustomProperties;
			if (customProperties.Any())
			{
				index.AddCustomProperties(customProperties);
			}
		}

		private void AddImageKeywords(IBaseItem item, IndexedItem index, CancellationToken cancellation)
		{
			if (mSearchOptions.SearchInImageFilesKeywords && !item.IsFileMissingInFS)
			{
				this.AddKeywordsFromImageFile(item.FilePath, index, cancellation);
			}
		}

		private void AddKeywordsFromImageFile(FilePath filePath, IndexedItem index, CancellationToken cancellation)
		{
			if (!mImageFilesManager.CanGetKeywordsForExtension(filePath.FileExtension))
			{
				return;
			}

			// The cancellation check sits after the extension filter and outside the try, so the
			// catch below cannot swallow it and the exception reaches the caller.
			cancellation.ThrowIfCancellationRequested();

			try
			{
				var getKeywordsResult = mImageFilesManager.GetKeywords(filePath);
				var keywords = getKeywordsResult.Value;

				if (keywords.Any())
				{
					index.AddKeywords(keywords);
				}
			}
			catch(Exception e)
			{
				Log.Debug(e, "Error while reading keywords of file {0}", filePath);
			}
		}
	}
}
