/*
 * Adds image files as custom previews to one item, then optionally hides the items for those image
 * files. ExecuteAsync opens an exclusive transaction that commits, checks that the item's file
 * exists, and collects candidates into mPreviewsData, recording rejected paths in mResults. How
 * candidates are checked depends on the storage mode. Candidates are sorted by name, written
 * through a workspace command, and the resulting previews are synchronized back onto the item. The
 * returned result carries the added previews and only the failed entries. The lists are never
 * cleared, so they keep entries from every ExecuteAsync call on an instance.
 */
using sybelio;
using sybelio.IO;
using sybelio.Diagnostics;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Cryptography;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items.Previews
{
	internal class AddImagePreviewsToItemAction : IItemsAction<AddImagePreviewsResult>
	{
		#region Fields
		private bool mIsExecuted;
		readonly IFileSystem mFileSystem;
		readonly IItemsFactory mItemsFactory;
		readonly IItemsManager mItemsManager;
		readonly IImageFilesManager mImageFilesManager;
		readonly ITransactionManager mTransactionManager;
		readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		readonly IRootRepositoriesContainer mRootRepositoriesContainer;
		readonly IItemPreviewImagesDataProvider mPreviewImagesDataProvider;

		/// <summary>
		/// Previews that passed checking; filled by the Get methods, sorted by OrderPreviews and
		/// handed to the workspace data provider.
		/// </summary>
		readonly List<PreviewData> mPreviewsData;
		/// <summary>
		/// Per-path outcomes, both failed and successful, although only failures are copied into
		/// the returned result.
		/// </summary>
		readonly List<ImagePreviewAddResult> mResults;
		readonly List<IImagePreview> mAddedPreviews;
		readonly BaseItem mItem;
		readonly ImageStorageMode mStorageMode;
		readonly CustomPreviewInsertPosition mPosition;
		readonly IEnumerable<FilePath> mPreviewsPaths;
		readonly bool mHidePreviews;
		#endregion

		#region Properties
		public Connecter.Model.TransationType TransationType
		{
			get { return Connecter.Model.TransationType.Exclusive; }
		}

		public IEnumerable<IBaseItem> TargetItems
		{
			get; private set;
		}

		public string Permissions
		{
			get { return ItemPermissions.AddCustomPreviews; }
		}
		#endregion

		#region Constructors
		public AddImagePreviewsToItemAction(IFileSystem fileSystem, IItemsFactory itemsFactory, IItemsManager itemsManager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, IRootRepositoriesContainer rootRepositoriesContainer, IItemPreviewImagesDataProvider previewImagesDataProvider, IImageFilesManager imageFilesManager, AddImagePreviewsToItemActionParams prms)
		{
			mFileSystem = fileSystem;
			mItemsFactory = itemsFactory;
			mItemsManager = itemsManager;
			mTransactionManager = transactionManager;
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mRootRepositoriesContainer = rootRepositoriesContainer;
			mPreviewImagesDataProvider = previewImagesDataProvider;
			mImageFilesManager = imageFilesManager;
			mItem = prms.Item;
			mStorageMode = prms.StorageMode;
			mPreviewsPaths = prms.PreviewPaths;
			mPosition = prms.Position;
			mHidePreviews = prms.HidePreviews;

			// The action always targets exactly the one item from the parameters.
			TargetItems = new[] { mItem };

			mPreviewsData = new List<PreviewData>();
			mResults = new List<ImagePreviewAddResult>();
			mAddedPreviews = new List<IImagePreview>();
		}
		#endregion
		#region Methods
		public async Task<AddImagePreviewsResult> ExecuteAsync() 
		{
			mIsExecuted = true;
			var result = await AddImagePreviewsToItemAsync().ConfigureAwait(false);
			// HidePreviews is async void, so ExecuteAsync returns without waiting for hiding; its
			// failures are only logged.
			if (mHidePreviews && result.Previews.Any()) 
			{
				HidePreviews(result.Previews);
			}
			return result;
		}

		private Task<AddImagePreviewsResult> AddImagePreviewsToItemAsync()
		{
			return mTransactionManager.ExecuteTransactionAsync( Connecter.Model.TransationType.Exclusive , TransactionOptions.Commit, async tx =>
			{
				// The missing-file flag is stored on the item before the throw, and the
				// UserException ends the transaction before any preview is read.
				mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
				if (mItem.IsFileMissingInFS)
				{
					throw new UserException("Cannot add previews to a missing file");
				}

				await GetPreviewsToAddAsync().ConfigureAwait(false);

				//If nothing valid to add, return a failed result
				if (mPreviewsData.Any())
				{
					OrderPreviews();
					await AddPreviewsToItemAsync(tx).ConfigureAwait(false);
				}
				
				// For example, with two new images and one already present, the result holds two
				// previews and one ImageAlreadyAdded failure; the successful entries are filtered
				// out here.
				return new AddImagePreviewsResult(mItem, mAddedPreviews, mResults.Where(r=> r.HasFailed).Select(r=> r.ToFailedResult()).ToArray());
			});
		}

		private async Task GetPreviewsToAddAsync() 
		{
			if (mStorageMode == ImageStorageMode.LinkOnly)
			{
				await GetPreviewsToAdd_LinkOnlyModeAsync().ConfigureAwait(false);
			}
			else
			{
				await GetImagePreviewsToAdd_StoreFullSizePreviewsMode().ConfigureAwait(false);
			}
		}

		private async Task GetPreviewsToAdd_LinkOnlyModeAsync()
		{
			// Seeded with the paths the item already uses as custom previews, so those paths are
			// rejected below.
			var processedFilesPaths = mItem.GetCustomImagePreviews().ToHashSet(p => p.FilePath);
			var pathsToProcess = new HashSet<FilePath>();
			
			foreach (var path in mPreviewsPaths)
			{
				FilePath validatedFilePath = null;

				// Paths outside the root repositories are reported as PathNotSupported without
				// touching the file.
				if (EnsureFilePathIsContained(path, out validatedFilePath))
				{
					// HashSet.Add returns false both for paths the item already has and for
					// repeats within this call, so each is reported once as ImageAlreadyAdded.
					if (processedFilesPaths.Add(validatedFilePath))
					{
						pathsToProcess.Add(validatedFilePath);
					}
					else
					{
						mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.ImageAlreadyAdded));
					}
				}
				else
				{
					mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.PathNotSupported));
				}
			}

			// Sizes are read only after deduplication, so each distinct path is read once.
			foreach (var path in pathsToProcess)
			{
				var sizeResult = await mImageFilesManager.GetImageSizeAsync(path).ConfigureAwait(false);
				
				switch (sizeResult.Status)
				{
					case ReadMetadataFromFileStatus.Successful:

						var value = sizeResult.Value;
						mPreviewsData.Add(new PreviewData(path, value.Width, value.Height));
						break;
					case ReadMetadataFromFileStatus.NotAvailable:
						mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.ImageNotReadable));
						break;
					case ReadMetadataFromFileStatus.FileContentNotAvailableOnDisk:
						mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.ImageContentNotAvailableOnDisk));
						break;
					default:
						// Any other status aborts the whole transaction rather than failing one
						// path.
						throw new NotSupportedException("Status not supported");
				}
			}
		}

		private async Task GetImagePreviewsToAdd_StoreFullSizePreviewsMode()
		{
			var processedFilesPaths = mItem.GetCustomImagePreviews().ToHashSet(p => p.FilePath);
			// Hashes of images already stored for the item, extended below as each new image is
			// accepted.
			var imagesHashes = (await mPreviewImagesDataProvider.GetStoredImagesHashesForItemAsync(mItem).ConfigureAwait(false)).ToHashSet();

			foreach (var path in mPreviewsPaths)
			{
				try
				{
					var bytes = await mFileSystem.ReadFileBytesAsync(path).ConfigureAwait(false);

					var hash = HashGenerators.MD5.GenerateHash(bytes);

					// A path is rejected only when it is already a preview and its content hash is
					// already stored; the same bytes under a new path are accepted. Because
					// processedFilesPaths is not updated in this loop, only paths the item had
					// before the call can be reported as ImageAlreadyAdded.
					if (!hash.IsEmpty && !(processedFilesPaths.Contains(path) && imagesHashes.Contains(hash)))
					{
						var size = await mImageFilesManager.GetImageSizeAsync(bytes).ConfigureAwait(false);
						var data = new FullSizePreviewStorageData(bytes, hash);
						mPreviewsData.Add(new PreviewData(path, size.Width, size.Height, data));
						imagesHashes.Add(hash);
					}
					else
					{
						if (hash.IsEmpty)
						{
							mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.ImageNotReadable));
						}
						else
						{
							mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.ImageAlreadyAdded));
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error while trying to add preview");
					mResults.Add(ImagePreviewAddResult.FailedFor(path, ImageFailedStatus.ImageNotReadable));
				}
			}
		}

		private void OrderPreviews()
		{
			// Natural order on names without extensions, so "img2" sorts before "img10"; that
			// order is what the entity receives.
			mPreviewsData.Sort((x, y) => NaturalSortOrder.StrCmpLogicalW(x.PreviewPath.FileName.NameWithoutExtension , y.PreviewPath.FileName.NameWithoutExtension));
		}

		private async Task AddPreviewsToItemAsync(ITransaction transaction)
		{
			ItemEntity entity = null;
			
			try
			{
				entity = await AddPreviewsToWorkspaceAsync().ConfigureAwait(false);
			}
			catch (Exception)
			{
				// Every pending preview is marked UnknownError before rethrowing. Because the rethrow
				// ends the transaction, these entries do not reach the returned result.
				this.mResults.AddRange(mPreviewsData.Select(p => ImagePreviewAddResult.FailedFor(p.PreviewPath, ImageFailedStatus.UnknownError)));
				throw;
			}
			
			// An item added to the catalogue for the first time takes its ID, guid, description
			// and rating from the saved entity.
			if (!mItem.IsCatalogued)
			{
				mItem.Catalogue(transaction, entity.ID, entity.Guid.ToGuid(), entity.Description, entity.Rating);
			}

			if (entity.Previews.Any())
			{
				// Preview objects are built from entity.Previews, synchronized onto the item
				// inside the same transaction, and collected for the result.
				var previews = this.mItemsFactory.CreatePreviews(entity.Previews);
				mItem.SynchronizeCustomPreviews(transaction, previews);
				mAddedPreviews.AddRange(previews);
			}

			mResults.AddRange(entity.Previews.Select(p=> ImagePreviewAddResult.SuccessfulFor(p)));
		}

		private Task<ItemEntity> AddPreviewsToWorkspaceAsync()
		{
			return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
			{
				// The entity is created if the item has none yet, which is why an uncatalogued
				// item can receive previews.
				var entity = cmdCtx.GetOrCreateEntityFor(mItem, ItemLoadOptions.None);

				// The data provider turns the sorted candidates into stored preview data, using
				// the storage mode to decide how images are kept.
				var previewsData = cmdCtx.GetDataProvider<IItemPreviewsDataProvider>().Add(this.mPreviewsData, mStorageMode);

				entity.AddPreviews(previewsData, mPosition);

				return entity;
			});
		}

		/// <summary>
		/// Returns the input path unchanged when any root repository contains it, otherwise null
		/// and false.
		/// </summary>
		private bool EnsureFilePathIsContained(FilePath path, out FilePath result)
		{
			if (mRootRepositoriesContainer.ContainsPath(path))
			{
				result = path;
				return true;
			}
			
			result = null;
			return false;
		}

		private async void HidePreviews(IEnumerable<IImagePreview> previews)
		{
			try
			{
				// Capacity is only a size hint; non-custom previews and already-hidden items are
				// skipped.
				var items = new List<IBaseItem>(previews.Count());

				foreach (var preview in previews.OfType<ICustomImagePreview>())
				{
					// Each custom preview's image file is looked up as an item, and only items not
					// yet hidden are collected.
					var item = await mItemsManager.GetItemForAsync(preview.FilePath.FullPath).ConfigureAwait(false);

					if (!item.IsHidden)
					{
						items.Add(item);
					}
				}

				if (items.Any())
				{
					// Hiding is not awaited; failures of the whole call and of individual items
					// are logged by the continuations.
					mItemsManager.HideItemsAsync(items)
						.ContinueOnDefaultContext()
						.OnError(x => Log.Error(x, "exception while trying to hide item"))
						.WhenDone(results => 
						{ 
							foreach (var item in results.Where(r => r.HasFailed))
							{
								Log.Error(item.Exception, "exception while trying to hide item {0}", item.Item.FilePath);
							}
						});
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "exception while trying to hide items");
			}
		}
		#endregion
	}
}
