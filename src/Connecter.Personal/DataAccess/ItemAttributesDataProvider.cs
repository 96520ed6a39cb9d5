/*
 * Stores item attributes in the main database and forwards every query and command to the
 * ItemsQueryUtils and ItemCommandUtils helpers, passing this provider as the data source. Path
 * updates also record each attribute whose path actually changed. After a successful save,
 * OnChangesSaved publishes events for the added attributes, the deleted attributes and the
 * recorded path changes. OnOperationEnded clears the recorded changes, so any change a save did
 * not publish is dropped when the operation ends.
 */
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.IO;

using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Personal.DataAccess
{
	[Export(typeof(IReadOnlyItemAttributesDataProvider))]
	[Export(typeof(IItemAttributesDataProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ItemAttributesDataProvider : MainDatabaseDataProviderBase<ItemAttribute>, IItemAttributesDataProvider
	{
		#region Construction
		
		public ItemAttributesDataProvider()
		{
			// Collects path changes until the next save publishes them or OperationEnded clears them.
			mAttributePathChanges = new List<ItemAttributePathChange>();
		}
		
		#endregion
		
		#region IReadOnlyIItemAttributesDataProvider implementation
		
		public IEnumerable<ItemAttribute> FindAttributes(FilePath itemPath, int attribute)
		{
			return ItemsQueryUtils.FindAttributes(this, itemPath, attribute);
		}

		public IEnumerable<ItemAttribute> FindAttributes(FilePath itemPath)
		{
			return ItemsQueryUtils.FindAttributes(this, itemPath);
		}

		/// <summary>
		/// A null itemsIncludeFilter, the default, is passed on to the helper unchanged.
		/// </summary>
		public IEnumerable<ItemAttribute> FindAttributesFromRepository(DirectoryPath repositoryPath,
			bool includeSubfolders, sybelio.IO.FilesFilter itemsIncludeFilter = null)
		{
			return ItemsQueryUtils.FindAttributesFromRepository(this, repositoryPath, includeSubfolders,
				itemsIncludeFilter);
		}

		public IEnumerable<ItemAttribute> FindAttributes(IEnumerable<IBaseItem> items)
		{
			return ItemsQueryUtils.FindAttributes(this, items);
		}

		#endregion
		
		#region IItemAttributesDataProvider implementation

		public ItemAttribute AddOrUpdateAttribute(IBaseItem item, int attribute, string value)
		{
			return ItemCommandUtils.AddOrUpdateAttribute(this, item, attribute, value);
		}

		public IEnumerable<ItemAttribute> UpdateAttributePaths(FilePath oldItemPath, FilePath newItemPath)
		{
			// Only attributes whose HasChangedPath is true are recorded. Their changes wait in
			// mAttributePathChanges until the next successful save publishes them.
			var ret = ItemCommandUtils.UpdateAttributePaths(this, oldItemPath, newItemPath);
			
			mAttributePathChanges.AddRange(ret.Where(a => a.HasChangedPath())
				.Select(a => a.GetPathChange()));

			return ret;
		}

		public IEnumerable<ItemAttribute> UpdateAttributePathsFromRepository(DirectoryPath oldRepositoryPath,
			DirectoryPath newRepositoryPath)
		{
			var ret = ItemCommandUtils.UpdateAttributePathsFromRepository(this, oldRepositoryPath,
				newRepositoryPath);

			// Applies the same recording as the single-path update to every attribute moved along
			// with the repository.
			mAttributePathChanges.AddRange(ret.Where(a => a.HasChangedPath())
				.Select(a => a.GetPathChange()));

			return ret;
		}
		
		/// <summary>
		/// Unlike the path updates, transfers record no path change, so no path-changed event
		/// follows them.
		/// </summary>
		public IEnumerable<ItemAttribute> TransferAttributes(FilePath sourceItemPath,
			FilePath targetItemPath)
		{
			return ItemCommandUtils.TransferItemsAttributes(this, sourceItemPath, targetItemPath);
		}
		
		public IEnumerable<ItemAttribute> TransferAttributesFromRepository(DirectoryPath sourceRepoPath,
			DirectoryPath targetRepoPath)
		{
			// Calls the same helper name as the file-level transfer; the DirectoryPath arguments
			// select the repository overload.
			return ItemCommandUtils.TransferItemsAttributes(this, sourceRepoPath, targetRepoPath);
		}

		public IEnumerable<ItemAttribute> DeleteAttributesForPath(FilePath itemPath)
		{
			return ItemCommandUtils.DeleteItemAttributes(this, itemPath);
		}

		public IEnumerable<ItemAttribute> DeleteAttributesFromRepository(DirectoryPath repositoryPath,
			bool includeSubrepositories)
		{
			return ItemCommandUtils.DeleteAttributesFromRepository(this, repositoryPath, includeSubrepositories);
		}
		
		#endregion

		#region From MainDatabaseDataProviderBase
		
		protected override void OnChangesSaved()
		{
			base.OnChangesSaved();

			// Both sets must be read here, because the base ChangesSaved clears them as soon as
			// this method returns. ToArray copies them for the asynchronous events before that
			// happens.
			if (AddedEntities.Count > 0)
				MessageBus.PublishEventAsync(new ItemAttributesAddedToWorkspaceEvent(AddedEntities.ToArray()));
			
			if (DeletedEntities.Count > 0)
				MessageBus.PublishEventAsync(new ItemAttributesDeletedFromWorkspaceEvent(DeletedEntities.ToArray()));

			// The published list is handed over to the event and a fresh one is started, so
			// each change is sent once.
			if (mAttributePathChanges.Any())
			{
				MessageBus.PublishEventAsync(new ItemAttributeFullPathChangedEvent(mAttributePathChanges));
				mAttributePathChanges = new List<ItemAttributePathChange>();
			}
		}
		
		protected override void OnOperationEnded()
		{
			base.OnOperationEnded();
			// Drops path changes that were never published, for example after a failed save.
			// Without this, the next successful save would publish them.
			mAttributePathChanges.Clear();
		}
		
		List<ItemAttributePathChange> mAttributePathChanges;
		
		#endregion
	}
}
