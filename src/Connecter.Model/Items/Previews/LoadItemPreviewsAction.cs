/*
 * Loads the previews of one item in three stages that ExecuteAsync runs in order. First come
 * custom previews queried from the workspace, then a native preview read from the previews cache.
 * Last, if the item still has no custom previews and the generator accepts its file extension,
 * extra previews are generated without being awaited. The item taken from the params object is the
 * shared state that every stage reads and updates. Cancellation is checked before the first two
 * stages and after the cache read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Immutable;

using Connecter;
using Connecter.IO;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.Cache;
using sybelio.Diagnostics;
using sybelio.IO;

using IDR=Connecter.DataAccess.IReadOnlyItemPreviewsDataProvider;

namespace Connecter.Model.Items.Previews
{
	internal class LoadItemPreviewsAction
	{
		private readonly sybelio.IO.IFileSystem mFileSystem;
		private readonly IItemsFactory mItemsFactory;
		private readonly IPreviewsGenerator mPreviewsGenerator;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly ICachedPreviewsDataProvider mCachedPreviewsDataProvider;
		private readonly IItemTypeResolver mTypeResolver;
		private readonly BaseItem mItem;
		private readonly CancellationToken mCancellation;

		/// <summary>
		/// Only the item is kept from prms. The params object itself is not stored.
		/// </summary>
		public LoadItemPreviewsAction(sybelio.IO.IFileSystem fileSystem, IItemsFactory itemsFactory, IItemPreviewsManager manager, IPreviewsGenerator previewsGenerator, IWorkspaceServiceProvider workspaceServiceProvider, ICachedPreviewsDataProvider cachePreviewsDataProvider, IItemTypeResolver itemTypeResolever, CancellationToken cancellation, LoadItemPreviewsActionParams prms)
		{
			mItemPreviewsManager = manager;
			mFileSystem = fileSystem;
			mItemsFactory = itemsFactory;
			mTypeResolver = itemTypeResolever;
			mPreviewsGenerator = previewsGenerator;
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mCachedPreviewsDataProvider = cachePreviewsDataProvider;
			mItem = prms.Item;
			mCancellation = cancellation;
		}

		public async Task ExecuteAsync()
		{
			// Throws OperationCanceledException before the item is touched if cancellation was
			// already requested.
			mCancellation.ThrowIfCancellationRequested();

			// Custom previews
			if (mItem.IsCatalogued && mTypeResolver.SupportsPreviews(mItem))
			{
				// A catalogued item flagged as missing custom previews from the catalogue skips
				// the workspace query and keeps whatever custom previews it already holds.
				if (!mItem.PreviewsState.HasFlag(ItemPreviewsState.MissingCustomPreviewsFromCatalogue))
				{
					var previews = await GetCustomPreviewsFromWorkspaceAsync().ConfigureAwait(false);
					mItem.LoadCustomPreviews(previews);
				}
			}
			else
			{
				// Items that are not catalogued, or whose type the resolver reports as having no
				// previews, get an empty custom preview set instead of a query.
				mItem.LoadCustomPreviews(Enumerable.Empty<CustomImagePreview>());
			}

			mCancellation.ThrowIfCancellationRequested();

			// Native preview from the previews cache
			if (mItem.NativePreviewState == NativePreviewState.NotLoaded && mItem.NativePreviewState != NativePreviewState.NotAvailable)
			{
				// Null means the cache has no entry for the path, or the entry has no previews. In
				// that case the item is flagged for initialization instead.
				var native = await GetNativePreviewAsync().ConfigureAwait(false);
				mCancellation.ThrowIfCancellationRequested();

				if (native != null)
				{
					mItem.LoadNativePreview(native);
				}
				else
				{
					mItem.NativePreviewRequiresInitialization();
				}
			}

			// This check runs after the custom previews above have loaded, so CustomPreviewsCount
			// already includes them. ExecuteAsync can return before any generated previews are
			// added.
			if (mItem.CustomPreviewsCount == 0 && mPreviewsGenerator.CanGenerateAdditionalPreviewsForExtension(mItem.FilePath.FileExtension))
			{
				GenerateAdditionalCustomPreviewsForItem();
			}
		}

		private async Task<NativeImagePreview> GetNativePreviewAsync()
		{
			var cacheItem = await mCachedPreviewsDataProvider.GetCacheItemByFilePathAsync(mItem.FilePath, mCancellation).ConfigureAwait(false);

			// Only the first cached preview supplies the index, width and height for the native
			// preview, which is keyed by the item's own path.
			var cachedPreview = cacheItem != null ? ((CacheItem)cacheItem).Previews.FirstOrDefault() : null;
			return cachedPreview != null ? new NativeImagePreview(mItem.FilePath, cachedPreview.Index, cachedPreview.Width, cachedPreview.Height) : null;
		}

		private async Task<IEnumerable<CustomImagePreview>> GetCustomPreviewsFromWorkspaceAsync()
		{
			// The query callback runs inside a workspace query context and returns the stored
			// preview entities for this item's ID.
			var previews = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(QueryImagePreviews, mCancellation).ConfigureAwait(false);

			// An empty result returns an empty array and skips the factory.
			return previews.Any() ? mItemsFactory.CreatePreviews(previews) : ImmutableArray<CustomImagePreview>.Empty;
		}

		private async void GenerateAdditionalCustomPreviewsForItem()
		{
			// This starts empty, so the finally block deletes nothing when generation throws or
			// produces no images.
			IEnumerable<FilePath> extraPreviews = Enumerable.Empty<FilePath>();
			try
			{
				GenerateAdditionalPreviewsResult preview = await mPreviewsGenerator.GenerateAdditionalPreviewsAsync(mItem.FilePath).ConfigureAwait(false);
				if (preview.HasImages)
				{
					extraPreviews = preview.ImageFilePaths;
					await mItemPreviewsManager.AddCustomImagePreviewsAsync(mItem, extraPreviews, ImageStorageMode.LinkOnly, HidePreviewsOptions.Hide, CustomPreviewInsertPosition.Last).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, because nothing awaits this async void
				// method.
				Log.Error(ex, "Error while generating additional previews for {0}", mItem.FilePath);
			}
			finally
			{
				// Deletion runs once paths were obtained, whether adding them succeeded or threw.
				// The delete task is not awaited.
				if (extraPreviews.Any())
				{
					mFileSystem.DeleteFilesAsync(extraPreviews, false);
				}
			}
		}

		private IEnumerable<PreviewEntity> QueryImagePreviews(IWorkspaceQueryContext queryContext)
		{
			return queryContext.GetDataProvider<IDR>().FindImagePreviews(mItem.ID);
		}
	}
}
