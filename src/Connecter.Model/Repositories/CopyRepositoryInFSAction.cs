/*
 * Copies a repository folder to a new parent folder on disk and, optionally, duplicates its
 * catalogued data (items, previews, tags, item attributes and repository attributes) for the new
 * location. ExecuteAsync runs all of it inside one exclusive transaction. It first resolves the
 * destination path, then validates it, then copies the directory. If CopyCataloguedData is set, a
 * workspace command clones entities into three buffer fields, and the Update* methods then apply
 * those buffers through the transaction and clear them. Instance state is filled during a run, so
 * each instance carries out one copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter;
using Connecter.IO;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model.Repositories
{
	internal class CopyRepositoryInFSAction
	{

		#region constants

		/// <summary>
		/// Appended once per existing folder, so "Trips" becomes "Trips - Copy", then "Trips - Copy
		/// - Copy" if that name is taken too.
		/// </summary>
		private const string RepositoryNameSuffix = " - Copy";

		#endregion
		

		#region fields

		private readonly IFileSystem mFileSystem;

		private readonly ITagFactory mTagFactory;
		private readonly IItemsFactory mItemsFactory;
		private readonly IRepositoriesTree mRepositoriesTree;

		private readonly ITransactionManager mTransactionManager;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

		/// <summary>
		/// Filled by CloneItemsAndPreviews inside the workspace command and read and emptied by
		/// UpdateClonedItems afterwards.
		/// </summary>
		private readonly List<ItemEntity> mClonedItemEntities;
		/// <summary>
		/// Keyed by destination file path. Holds only the attributes actually added for that file,
		/// so UpdateClonedItemAttributes applies just the new ones.
		/// </summary>
		private readonly Dictionary<FilePath, List<ItemAttribute>> mClonedItemAttributes;
		/// <summary>
		/// Keyed by destination directory path. A list here may be empty when every source
		/// attribute already existed at the destination.
		/// </summary>
		private readonly Dictionary<DirectoryPath, List<RepositoryAttribute>> mClonedRepositoryAttributes;

		private readonly CopyRepositoryInFSActionParams mParams;
		/// <summary>
		/// Null until ResolveDestinationRepositoryPath runs at the start of ExecuteAsync. Every
		/// later step reads it.
		/// </summary>
		private DirectoryPath mDestinationRepositoryPath;

		#endregion


		#region constructor

		public CopyRepositoryInFSAction(
			IFileSystem fileSystem,
			ITagFactory tagFactory,
			IItemsFactory itemsFactory,
			IRepositoriesTree repositoriesTree,
			ITransactionManager transactionManager,
			IWorkspaceServiceProvider workspaceServiceProvider,
			CopyRepositoryInFSActionParams prms
		)
		{
			mFileSystem = fileSystem;

			mTagFactory = tagFactory;
			mItemsFactory = itemsFactory;
			mRepositoriesTree = repositoriesTree;

			mTransactionManager = transactionManager;
			mWorkspaceServiceProvider = workspaceServiceProvider;

			mParams = prms;
			mClonedItemEntities = new List<ItemEntity>();
			mClonedItemAttributes = new Dictionary<FilePath, List<ItemAttribute>>();
			mClonedRepositoryAttributes = new Dictionary<DirectoryPath, List<RepositoryAttribute>>();
		}

		#endregion


		#region public methods

		/// <summary>
		/// The result is assigned inside the transaction callback, so the value returned is
		/// whatever the callback set before the transaction completed.
		/// </summary>
		public async Task<CopyRepositoryInFsResult> ExecuteAsync()
		{
			CopyRepositoryInFsResult result = null;
			await mTransactionManager.ExecuteTransactionAsync(
				TransationType.Exclusive,

				TransactionOptions.Commit,

				async (ITransaction tx) =>
				{
					// Must run first because PerformValidationsAsync and every clone step read
					// mDestinationRepositoryPath.
					ResolveDestinationRepositoryPath();

					// Any status other than Successful skips the disk copy entirely and becomes a
					// Failed result carrying that status.
					CopyRepositoryInFsStatus performValidationsStatus = await PerformValidationsAsync().ConfigureAwait(false);
					if (performValidationsStatus is CopyRepositoryInFsStatus.Successful)
					{
						// copy the F/S data...
						mFileSystem.CopyDirectory(
							sourceFullPath: mParams.SourceRepositoryPath.FullPath,
							destFullPath: mDestinationRepositoryPath.FullPath,
							overwriteIfExists: false // or overwrite does not seem to work...
						);

						// we will only copy the catalogued data if the option is set...
						if (mParams.Options.CopyCataloguedData)
						{
							// let's add the clone the data...
							await CopyWorkspaceDataAsync().ConfigureAwait(false);

							// ...and copy the catalogued data...
							UpdateClonedItems(tx);
							// Runs after UpdateClonedItems has created items from the cloned
							// entities. Attributes whose file has no item from GetItemFor are
							// skipped.
							UpdateClonedItemAttributes(tx);
							UpdateClonedRepositoryAttributes(tx);
						}

						result = CopyRepositoryInFsResult.Successful(mParams.SourceRepositoryPath, mDestinationRepositoryPath);
					}
					else
					{
						result = CopyRepositoryInFsResult.Failed(mParams.SourceRepositoryPath, mDestinationRepositoryPath, performValidationsStatus);
					}
				}
			).ConfigureAwait(false);
			return result;
		}

		#endregion


		#region private methods

		#region The non-transactional things

		/// <summary>
		/// Destination is the new parent plus the source folder's name; for example, parent
		/// "D:\Lib" and source "C:\Photos\Trips" give "D:\Lib\Trips". Without the suffix strategy
		/// an existing folder is left as is, and validation then reports
		/// FolderWithSameNameAlreadyExists.
		/// </summary>
		private void ResolveDestinationRepositoryPath()
		{
			mDestinationRepositoryPath = mParams.NewParentRepositoryPath.GetChildDirectoryPath(mParams.SourceRepositoryPath.Name);
			if (mParams.Options.ConflictingRepositoryResolveStrategy is RevolveConflictingRepositoryStrategy.AddSuffixToName)
			{
				ResolveRepositoryPathConflictsIfAny();
			}
		}

		/// <summary>
		/// Keeps appending the suffix until the file system reports no directory at the path, so
		/// the destination name is free when validation checks it.
		/// </summary>
		private void ResolveRepositoryPathConflictsIfAny()
		{
			if (mParams.Options.ConflictingRepositoryResolveStrategy is RevolveConflictingRepositoryStrategy.AddSuffixToName)
			{
				while (mFileSystem.DirectoryExists(mDestinationRepositoryPath))
				{
					mDestinationRepositoryPath = mDestinationRepositoryPath.AppendToName(RepositoryNameSuffix);
				}
			}
		}

		/// <summary>
		/// Checks run in order and the first failure is returned. The two path checks run before
		/// the workspace query.
		/// </summary>
		private async Task<CopyRepositoryInFsStatus> PerformValidationsAsync()
		{
			// if the new path is a sub-directory of the existing one
			// we are in trouble - copy operation will 'never' end :)
			if(mDestinationRepositoryPath.IsSubdirectoryOf(mParams.SourceRepositoryPath))
			{
				return CopyRepositoryInFsStatus.DestinationRepositoryIsSubfolderOfSourceRepository;
			}

			// if directory exists can't copy in it...
			if (mFileSystem.DirectoryExists(mDestinationRepositoryPath.FullPath))
			{
				return CopyRepositoryInFsStatus.FolderWithSameNameAlreadyExists;
			}

			// if the new parent repository
			// will be managed by the app, but there will
			// conflicting other 'managed non-top' repositories
			// we can't copy - situation is not resolved automatically
			// for now we allow copy if data source is not present in the new location...
			CopyRepositoryInFsStatus performValidationsStatus = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync<CopyRepositoryInFsStatus>(
				queryCtx =>
				{
					// A prefix test on the encoded paths: they end with a separator, so a sibling folder
					// whose name merely starts with a root's name doesn't count as managed.
					bool managedTopRepositoryExists = queryCtx
						.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>()
						.Exists(r => mDestinationRepositoryPath.FullPathEnc.StartsWith(r.FullPathEnc));
					// No catalogued root repository contains the destination, so the copy would
					// land outside every managed tree.
					if (!managedTopRepositoryExists)
					{
						return CopyRepositoryInFsStatus.RepositoryPathIsNotContained;
					}

					// Refuses when catalogued items are already recorded at or below the
					// destination path, even though no folder exists there on disk.
					bool itemsExistAtTheNewLocation = queryCtx.GetDataProvider<IReadOnlyItemsDataProvider>().HasItemsFromRepository(mDestinationRepositoryPath, includeSubrepositories: true);
					if (itemsExistAtTheNewLocation)
					{
						return CopyRepositoryInFsStatus.NewRepositoryContainsCtaloguedItems;
					}

					return CopyRepositoryInFsStatus.Successful;
				}
			).ConfigureAwait(false);

			return performValidationsStatus;
		}

		#endregion


		#region The transactional things

		/// <summary>
		/// All three clone steps share one workspace command with SaveChanges, so their added
		/// entities are saved together. Their buffers are read later by the Update* methods.
		/// </summary>
		private Task CopyWorkspaceDataAsync()
		{
			return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
				WorkspaceCommandOptions.SaveChanges,
				cmdCtx =>
				{
					// items and previews
					this.CloneItemsAndPreviews(cmdCtx);

					// item attributes
					this.CloneItemAttributes(cmdCtx);

					// repository attributes
					this.CloneRepositoryAttributes(cmdCtx);
				}
			);
		}

		/// <summary>
		/// Loads every item entity under the source, including subfolders. It clones each one to
		/// its mapped destination path, adds it to the provider and buffers it for
		/// UpdateClonedItems.
		/// </summary>
		private void CloneItemsAndPreviews(IWorkspaceCommandContext cmdCtx)
		{
			IItemsDataProvider itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
			IItemPreviewsDataProvider previewsDataProvider = cmdCtx.GetDataProvider<IItemPreviewsDataProvider>();

			IEnumerable<ItemEntity> sourceItemsEntities = itemsDataProvider.FindItemsFromRepository(
				repositoryPath: mParams.SourceRepositoryPath,
				includeSubfolders: true,
				options: ItemLoadOptions.None,
				itemsIncludeFilter: null
			);

			foreach (ItemEntity sourceItemEntity in sourceItemsEntities)
			{
				FilePath destinationItemPath = GetDestinationItemPath(sourceItemEntity.GetFilePath());
				ItemEntity clonedItemEntity = sourceItemEntity.Clone(destinationItemPath);
				itemsDataProvider.Add(clonedItemEntity);

				// clone tags...
				// remember - we don't create tags
				// as they will be shared by multiple items...
				foreach (TagEntity tagEntity in sourceItemEntity.Tags)
				{
					// The existing tag entity is attached to the clone, so both items share one
					// tag.
					tagEntity.TagItem(clonedItemEntity);
				}

				// clone custom preview entities...
				IEnumerable<PreviewEntity> clonedPreviewEntities = previewsDataProvider.ClonePreviews(sourceItemEntity, clonedItemEntity);
				// Cloned custom previews are inserted ahead of any previews the cloned entity
				// already holds.
				clonedItemEntity.AddPreviews(clonedPreviewEntities, position: CustomPreviewInsertPosition.First);

				//finally...
				mClonedItemEntities.Add(clonedItemEntity);
			}
		}

		/// <summary>
		/// Groups source and destination attributes by file path. For each source file it adds only
		/// attributes whose Attribute value is not already present on the mapped destination file;
		/// a file with no destination entry gets every attribute cloned.
		/// </summary>
		private void CloneItemAttributes(IWorkspaceCommandContext cmdCtx)
		{
			IItemAttributesDataProvider dp = cmdCtx.GetDataProvider<IItemAttributesDataProvider>();

			Dictionary<FilePath, List<ItemAttribute>> existingSourceAttributes = dp.FindAttributesFromRepository(
				  repositoryPath: mParams.SourceRepositoryPath,
				  includeSubfolders: true
			).ToDictionaryOfList(a => a.GetFilePath());

			Dictionary<FilePath, List<ItemAttribute>> existingDestinationAttributes = dp.FindAttributesFromRepository(
				  repositoryPath: mDestinationRepositoryPath,
				  includeSubfolders: true
			).ToDictionaryOfList(a => a.GetFilePath());

			foreach (KeyValuePair<FilePath, List<ItemAttribute>> attributesForFilePair in existingSourceAttributes)
			{
				FilePath sourceFilePath = attributesForFilePair.Key;
				List<ItemAttribute> sourceAttributes = attributesForFilePair.Value;

				FilePath destinationFilePath = GetDestinationItemPath(sourceFilePath);

				List<ItemAttribute> cloned = new List<ItemAttribute>();
				List<ItemAttribute> existingDestinationFileAttributes = null;
				if (existingDestinationAttributes.TryGetValue(destinationFilePath, out existingDestinationFileAttributes))
				{
					foreach (ItemAttribute attributeToClone in sourceAttributes)
					{
						if (!existingDestinationFileAttributes.Any(a => a.Attribute == attributeToClone.Attribute))
						{
							ItemAttribute clonedAttribute = attributeToClone.Clone(destinationFilePath);
							dp.Add(clonedAttribute);
							cloned.Add(clonedAttribute);
						}
					}
				}
				else
				{
					foreach (ItemAttribute attributeToClone in sourceAttributes)
					{
						ItemAttribute clonedAttribute = attributeToClone.Clone(destinationFilePath);
						dp.Add(clonedAttribute);
						cloned.Add(clonedAttribute);
					}
				}

				// Files where nothing was added are not recorded. The key equals
				// destinationFilePath, because each clone was created with that path.
				if (cloned.Any())
				{
					mClonedItemAttributes.Add(cloned.First().GetFilePath(), cloned);
				}
			}
		}

		/// <summary>
		/// Same merge rule as CloneItemAttributes, but per directory. Every source directory gets a
		/// buffer entry, even when no attribute was added.
		/// </summary>
		private void CloneRepositoryAttributes(IWorkspaceCommandContext cmdCtx)
		{
			IRepositoryAttributesDataProvider dp = cmdCtx.GetDataProvider<IRepositoryAttributesDataProvider>();

			Dictionary<DirectoryPath, List<RepositoryAttribute>> existingSourceAttributes = dp.FindAttributes(
				  repositoryPath: mParams.SourceRepositoryPath,
				  includeSubrepositories: true
			).ToDictionaryOfList(a => a.GetDirectoryPath());

			Dictionary<DirectoryPath, List<RepositoryAttribute>> existingDestinationAttributes = dp.FindAttributes(
				  repositoryPath: mDestinationRepositoryPath,
				  includeSubrepositories: true
			).ToDictionaryOfList(a => a.GetDirectoryPath());

			foreach (KeyValuePair<DirectoryPath, List<RepositoryAttribute>> attributesForDirPair in existingSourceAttributes)
			{
				DirectoryPath sourceDirPath = attributesForDirPair.Key;
				// Rebases the directory onto the destination; for example, source
				// "C:\Photos\Trips", directory "C:\Photos\Trips\2019" and destination
				// "D:\Lib\Trips" give "D:\Lib\Trips\2019".
				DirectoryPath destinationDirPath = mDestinationRepositoryPath.GetChildDirectoryPath(mParams.SourceRepositoryPath.GetChildSubPath(sourceDirPath));

				List<RepositoryAttribute> sourceAttributes = attributesForDirPair.Value;
				List<RepositoryAttribute> cloned = new List<RepositoryAttribute>();
				mClonedRepositoryAttributes.Add(destinationDirPath, cloned);

				List<RepositoryAttribute> existingDestinationDirAttributes = null;
				if (existingDestinationAttributes.TryGetValue(destinationDirPath, out existingDestinationDirAttributes))
				{
					foreach (RepositoryAttribute attribute in sourceAttributes)
					{
						if (!existingDestinationDirAttributes.Any(a => a.Attribute == attribute.Attribute))
						{
							RepositoryAttribute clonedAttribute = attribute.Clone(destinationDirPath);
							dp.Add(clonedAttribute);
							cloned.Add(clonedAttribute);
						}
					}
				}
				else
				{
					foreach (RepositoryAttribute attribute in sourceAttributes)
					{
						RepositoryAttribute clonedAttribute = attribute.Clone(destinationDirPath);
						dp.Add(clonedAttribute);
						cloned.Add(clonedAttribute);
					}
				}
			}
		}

		/// <summary>
		/// Builds a BaseItem for each cloned entity through the items factory within the
		/// transaction. It then attaches custom previews when the item reports having them, and
		/// tags the item with each tag the entity carries.
		/// </summary>
		private void UpdateClonedItems(ITransaction tx)
		{
			if (mClonedItemEntities.Any())
			{
				foreach (ItemEntity clonedEntity in mClonedItemEntities)
				{
					// note: we do it like this to allow some item factory stuff
					// without it - it's all plain and simple...
					BaseItem item = mItemsFactory.CreateItemFromEntity(tx, clonedEntity);
					if (item.PreviewsState.HasFlag(ItemPreviewsState.HasCustomPreviews))
					{
						// add custom image previews...
						item.AddNewCustomPreviews(tx, mItemsFactory.CreatePreviews(clonedEntity.Previews));
					}

					foreach (TagEntity tagEntity in clonedEntity.Tags)
					{
						TagCreationResult createTagEntityResult = mTagFactory.CreateTag(tagEntity, false);
						createTagEntityResult.Tag.TagItem(tx, item);
					}
				}
				// Emptied once applied, so the buffer does not keep the cloned entities
				// afterwards.
				mClonedItemEntities.Clear();
			}
		}

		private void UpdateClonedItemAttributes(ITransaction tx)
		{
			if (mClonedItemAttributes.Any())
			{
				foreach (KeyValuePair<FilePath, List<ItemAttribute>> pair in mClonedItemAttributes)
				{
					FilePath filePath = pair.Key;
					// Files without an item from the factory are skipped, and their cloned
					// attributes are not applied.
					BaseItem baseItem = mItemsFactory.GetItemFor(filePath);
					if (baseItem is not null)
					{
						pair.Value.UpdateItem(tx, baseItem);
					}
				}
				mClonedItemAttributes.Clear();
			}
		}

		private void UpdateClonedRepositoryAttributes(ITransaction tx)
		{
			if (mClonedRepositoryAttributes.Any())
			{
				foreach (KeyValuePair<DirectoryPath, List<RepositoryAttribute>> pair in mClonedRepositoryAttributes)
				{
					DirectoryPath dirPath = pair.Key;
					List<RepositoryAttribute> attributes = pair.Value;

					// Directories with no matching Repository in the tree, or a result of another
					// type, are skipped.
					Repository repository = mRepositoriesTree.TrGetRepository(dirPath) as Repository;
					if (repository is not null)
					{
						attributes.SetValues(repository, tx);
					}
				}
				mClonedRepositoryAttributes.Clear();
			}
		}

		/// <summary>
		/// Maps a source file to the same relative location under the destination. For example,
		/// source root "C:\Photos\Trips", file "C:\Photos\Trips\2019\a.jpg" and destination
		/// "D:\Lib\Trips" give "D:\Lib\Trips\2019\a.jpg".
		/// </summary>
		private FilePath GetDestinationItemPath(FilePath sourceFilePath)
		{
			// if it's just a top directory...
			if (mParams.SourceRepositoryPath == sourceFilePath.DirectoryPath)
			{
				// A file directly in the source root needs no sub-path, only its file name under
				// the destination.
				return mDestinationRepositoryPath.GetFilePath(sourceFilePath.FileName);
			}

			// ...and if it's a sub-directory...
			string subDirPathsFromTopToParent = mParams.SourceRepositoryPath.GetChildSubPath(sourceFilePath.DirectoryPath);
			// Joins destination root, relative sub-path and file name with Path.Combine, which
			// inserts separators as needed.
			return FilePath.Create(System.IO.Path.Combine(mDestinationRepositoryPath.FullPath, subDirPathsFromTopToParent, sourceFilePath.FileName.Value));
		}

		#endregion

		#endregion

	}
}
