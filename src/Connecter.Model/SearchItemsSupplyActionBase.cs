/*
 * Base for actions that search items from a repository folder tree and add the matches to the
 * items container. Items come from the items manager's enumeration, are grouped into batches of up
 * to MaxItemsToSearchAndSupply, and each batch goes to a search-and-supply callback. The full
 * supply adds every hit, and the resupply adds only hits whose file path is not yet in the
 * container. A search exception is logged on a background task and not rethrown, so the failing
 * batch or item is simply skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model
{
	internal abstract class SearchItemsSupplyActionBase : ItemsFromRepositoriesSupplyActionBase
	{
		/// <summary>
		/// Batch size for the batch processor: each search call receives at most this many items.
		/// </summary>
		protected const int MaxItemsToSearchAndSupply = 100;
		private readonly ItemsSearchService mSearchService;

		protected string mSearchString
		{
			get { return mSearchService.SearchString; }
		}

		public SearchItemsSupplyActionBase(IItemTypeSystem typeSystem, IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager, IImageFilesManager imageFilesManager, string searchString, ItemsSearchOptions searchOptions)
			: base(typeSystem, fileSystem, itemsManager, settingsManager)
		{
			mSearchService = new ItemsSearchService(imageFilesManager, searchString, searchOptions);
		}

		protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
		{
			try
			{
				// Searches one item without cancellation, and a null first result means no match.
				var search = mSearchService.Search(new[] { item }, CancellationToken.None);
				var res = search.FirstOrDefault();

				if (res == null)
				{
					result = null;
					return false;
				}

				result = new ItemSupplyResult(item, res.Weight);
				return true;
			}
			catch (Exception ex)
			{
				// The exception is swallowed here. The item then yields no result, and logging
				// runs off the calling thread.
				Task.Run(() => Log.Error(ex, "Error while searching in items"));
			}

			result = null;
			return false;
		}

		protected Task SupplyItemsFromRepositoryAndSubrepositoriesAsync(DirectoryPath repositoryPath, CancellationToken cancellation)
		{
			return SupplyItemsFromRepositoryAndSubrepositoriesAsync(repositoryPath, cancellation, SearchAndSupplyItems);
		}

		protected Task ResupplyItemsFromRepositoryAndSubrepositoriesAsync(DirectoryPath repositoryPath, CancellationToken cancellation)
		{
			return SupplyItemsFromRepositoryAndSubrepositoriesAsync(repositoryPath, cancellation, SearchAndSupplyOnlyNewItems);
		}

		protected async Task SupplyItemsFromRepositoryAndSubrepositoriesAsync(DirectoryPath repositoryPath, CancellationToken cancellation, Action<IReadOnlyList<IBaseItem>, CancellationToken> searchAndSupplyAction)
		{
			// The enumeration takes only file types listed in the type system and skips folders on
			// the settings' ignore list.
			var enumOptions = new RepositoryEnumerationOptions(true, FilesFilter.FromString(mTypeSystem.GlobalFileTypesList), FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList));

			// Enumerated items are queued into the batch processor, which passes full batches to
			// searchAndSupplyAction along with the token.
			using (var batchProcessor = BatchProcessor.Create(MaxItemsToSearchAndSupply, searchAndSupplyAction, cancellation))
			{
				await mItemsManager.EnumerateItemsFromRepositoryAsync(repositoryPath, enumOptions, cancellation, items => batchProcessor.AddRange(items)).ConfigureAwait(false);
			}
		}

		private void SearchAndSupplyItems(IReadOnlyList<IBaseItem> items, CancellationToken cancellation)
		{
			try
			{
				var search = mSearchService.Search(items, cancellation);

				if (search.Any())
				{
					mItemsContainer.AddRange(search);
				}
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while searching in items"));
			}
		}

		private void SearchAndSupplyOnlyNewItems(IReadOnlyList<IBaseItem> items, CancellationToken cancellation)
		{
			try
			{
				var search = mSearchService.Search(items, cancellation);

				if (search.Any())
				{
					foreach (var r in search)
					{
						// The path check keeps items already in the container, from this or any
						// other source, from being added twice.
						if (!mItemsContainer.ContainsWithPath(r.Result.FilePath))
						{
							mItemsContainer.Add(r);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while searching in items"));
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			mSearchService.Dispose();
		}
	}
}
