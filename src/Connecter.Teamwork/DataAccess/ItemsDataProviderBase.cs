/*
 * Item entities are read and changed through CommonDataProviderBase, bound to the
 * ItemsTagsRepositories target. Every entity query starts from GetQueryableSet, which always
 * eager-loads Previews and also loads Tags unless SkipTags is set. Guid and path lookups compare
 * string forms: Guid.ToString output and encoded FullPathEnc values. The add and delete hooks
 * gather affected items into one added event and one removed event per provider instance. Each
 * event is registered through AddWorkspaceEvent on first use and then extended in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Connecter.DataAccess;
using sybelio.IO;
using Connecter;
using Connecter.IO;

namespace Connecter.Teamwork.DataAccess
{
	internal abstract class ItemsDataProviderBase : CommonDataProviderBase<Connecter.Model.BusinessObjects.ItemEntity>, IItemsDataProvider
	{
		public ItemsDataProviderBase() : base(TargetResources.ItemsTagsRepositories)
		{
		}

		public IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> GetAll(ItemLoadOptions options)
		{
			if (this.IsInReadOnlyMode)
			{
				return this.GetQueryableSet(options).ToList();
			}
			// In writable mode the database rows are loaded first, then pending added entities are
			// appended and pending deleted ones are dropped in memory, so callers see unsaved
			// changes.
			return this.GetQueryableSet(options).AsEnumerable().Concat(AddedEntities).Where((e => !DeletedEntities.Contains(e))).ToList();
		}

		public IEnumerable<Connecter.DataAccess.ItemTagLink> GetItemTagLinks()
		{
			// This raw SQL reads the stored join table directly, bypassing the entity set, so
			// links for entities added or deleted here but not yet saved do not appear.
			var query = DatabaseContext.Database.SqlQuery<ItemTagLink>("SELECT Item_ID as ItemID, Tag_ID as TagID FROM Items_Tags");
			return query.ToArray();
		}

		public Connecter.Model.BusinessObjects.ItemEntity FindByID(long id, ItemLoadOptions options)
		{
			return this.FirstOrDefaultCore(this.GetQueryableSet(options), e => e.ID == id);
		}

		public Connecter.Model.BusinessObjects.ItemEntity FindByGuid(Guid guid, ItemLoadOptions options)
		{
			// Guids are stored as strings, so the guid is turned into its default hyphenated text
			// before comparing.
			string strGuid = guid.ToString();
			return this.FirstOrDefaultCore(this.GetQueryableSet(options), e => e.Guid == strGuid);
		}
		
		public Connecter.Model.BusinessObjects.ItemEntity FindByPath(FilePath filePath, ItemLoadOptions options)
		{
			// Matches on the encoded path, which ExistsWithPath uses as its case-ignoring form.
			return this.FirstOrDefaultCore(this.GetQueryableSet(options), e => e.FullPathEnc == filePath.FullPathEnc);
		}

		public System.Collections.Generic.IEnumerable<Connecter.DataAccess.ItemInfo> GetAllItemsInfos()
		{
			var query = DatabaseContext.Database.SqlQuery<ItemInfo>("SELECT ID, FullPath FROM Items");
			return query.ToArray();
		}

		public System.Collections.Generic.IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> FindItemsByIDs(IEnumerable<long> itemIDs, ItemLoadOptions options)
		{
			return this.FindCore(this.GetQueryableSet(options), ExpressionUtils.GetWhereInIDsExpression<Connecter.Model.BusinessObjects.ItemEntity>(itemIDs));
		}

		public System.Collections.Generic.IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> FindItemsByGuids(IEnumerable<Guid> itemGuids, ItemLoadOptions options)
		{
			// Each guid is converted to a string in the same way as FindByGuid.
			var strGuids = itemGuids.Select(g => g.ToString());
			var whereExp = sybelio.Linq.ExpressionsUtils.GetWhereInExpression<Connecter.Model.BusinessObjects.ItemEntity, string>(i => i.Guid, strGuids);
			return this.FindCore(this.GetQueryableSet(options), whereExp);
		}

		public System.Collections.Generic.IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> FindItemsByPaths(System.Collections.Generic.IEnumerable<string> itemPaths, ItemLoadOptions options)
		{
			// Raw path strings are encoded first so they compare against FullPathEnc.
			var strPaths = itemPaths.Select(p => PathUtil.GetEncodedFilePath(p));
			var whereExp = sybelio.Linq.ExpressionsUtils.GetWhereInExpression<Connecter.Model.BusinessObjects.ItemEntity, string>(i => i.FullPathEnc, strPaths);
			return this.FindCore(this.GetQueryableSet(options), whereExp);
		}
		
		public IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> FindItemsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories, ItemLoadOptions options, sybelio.IO.FilesFilter itemsIncludeFilter = null)
		{
			// The prefix match selects items anywhere below the repository.
			IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> items = this.FindCore(this.GetQueryableSet(options), (i => i.FullPathEnc.StartsWith(repositoryPath.FullPathEnc)));
			if (!includeSubrepositories)
			{
				// With subrepositories excluded, only items whose own directory equals
				// repositoryPath are kept.
				items = items.Where(i => repositoryPath == i.GetDirectoryPath());
			}
			if (itemsIncludeFilter != null)
			{
				// A null filter keeps every item; otherwise items are filtered by file name.
				return items.Where((i => itemsIncludeFilter.ContainsFile(i.GetFileName()))).ToArray();
			}
			return items.ToArray();
		}

		public virtual void DeleteItemsAndPreviewsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
		{
			// The work is delegated to ItemCommandUtils with the raw QueryableSet; the hosted
			// workspace provider overrides this to find the items and pass them to Delete.
			Connecter.DataAccess.ItemCommandUtils.DeleteItemsFromRepository(this, this.QueryableSet, repositoryPath, includeSubrepositories);
		}

		public bool ExistsWithPath(FilePath path, bool ignoreCase)
		{
			// Case-sensitive checks compare FullPath, and case-ignoring checks compare
			// FullPathEnc.
			if (!ignoreCase)
				return this.Exists(e => e.FullPath == path.FullPath);
			else
				return this.Exists(e => e.FullPathEnc == path.FullPathEnc);
		}

		public bool HasItemsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
		{
			// With subrepositories included, one prefix Exists query answers the question.
			// Otherwise items are loaded so their directories can be compared in memory.
			if (includeSubrepositories)
				return this.Exists(e => e.FullPathEnc.StartsWith(repositoryPath.FullPathEnc));
			return this.FindItemsFromRepository(repositoryPath, false, ItemLoadOptions.None).Any();
		}

		private System.Linq.IQueryable<Connecter.Model.BusinessObjects.ItemEntity> GetQueryableSet(ItemLoadOptions options)
		{
			// Previews and Tags are eager-loaded by navigation name.
			var result = this.QueryableSet.Include("Previews");
			// Tags are included unless the caller asks to skip them; Previews are always included.
			if (!options.HasFlag(ItemLoadOptions.SkipTags))
			{
				result = result.Include("Tags");
			}
			return result;
		}

		private void AddEntityToItemsAddedEvent(Connecter.Model.BusinessObjects.ItemEntity entity)
		{
			var workspaceEventItem = WorkspaceEventItemInfo.FromItem(entity);
			// The first added entity creates and registers the event, and later ones append to its
			// Items, so a single event covers every addition made through this instance.
			if (this.mItemsAddedEvent == null)
			{
				this.mItemsAddedEvent = new ItemsAddedWorkspaceEvent(workspaceEventItem);
				this.AddWorkspaceEvent(this.mItemsAddedEvent);
			}
			else
			{
				this.mItemsAddedEvent.Items = this.mItemsAddedEvent.Items.Concat(new WorkspaceEventItemInfo[] { workspaceEventItem }).ToArray();
			}
		}

		private void AddEntitiesToItemsRemovedEvent(IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> entities)
		{
			// The entities are materialized once so the same snapshot is used to create or extend
			// the event.
			var workspaceEventItems = WorkspaceEventItemInfo.FromItems(entities).ToArray();
			if (this.mItemsRemovedEvent == null)
			{
				this.mItemsRemovedEvent = new ItemsRemovedWorkspaceEvent(workspaceEventItems);
				this.AddWorkspaceEvent(this.mItemsRemovedEvent);
			}
			else
			{
				this.mItemsRemovedEvent.Items = this.mItemsRemovedEvent.Items.Concat(workspaceEventItems).ToArray();
			}
		}

		protected override void OnAddingEntity(Connecter.Model.BusinessObjects.ItemEntity entity)
		{
			// The base handling runs before the entity is recorded in the added event.
			base.OnAddingEntity(entity);
			this.AddEntityToItemsAddedEvent(entity);
		}

		protected override void OnDeletingEntities(IEnumerable<Connecter.Model.BusinessObjects.ItemEntity> entities)
		{
			// The base handling runs before the entities are recorded in the removed event.
			base.OnDeletingEntities(entities);
			this.AddEntitiesToItemsRemovedEvent(entities);
		}
		
		/// <summary>
		/// Both fields stay null until the first add or delete creates the matching event.
		/// </summary>
		private ItemsAddedWorkspaceEvent mItemsAddedEvent;
		private ItemsRemovedWorkspaceEvent mItemsRemovedEvent;
	}
}
