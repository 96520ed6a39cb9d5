/*
 * Stores per-item attributes for the hosted workspace's active user in the local database and
 * reports changes on the message bus. Reads through the overridden QueryableSet see only rows
 * whose UserID matches the user captured in OnInitialized, and each added entity is stamped with
 * that user, so initialization must come before any query or add. The path-update and path-delete
 * methods query the unfiltered base set instead, work on every user's matches, and return only the
 * active user's rows. Path changes from the update methods are queued and published as one event
 * at the next save, together with add and delete events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    /// <summary>
    /// The NonShared policy gives each import its own instance, so the captured user and the queued
    /// path changes are not shared between consumers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IReadOnlyItemAttributesDataProvider))]
    [Export(typeof(IItemAttributesDataProvider))]
    internal class ItemAttributesDataProvider : CommonDataProviderBase<ItemAttribute>, IItemAttributesDataProvider
    {
        protected override IQueryable<ItemAttribute> QueryableSet 
        {
            // The closure reads mActiveUser when the query runs, so enumerating this before
            // OnInitialized throws a NullReferenceException.
            get { return base.QueryableSet.Where(a => a.UserID == mActiveUser.ID); }
        }

        public override double SavingChangesOrderingPriority
        {
            get { return DataProviderSavingChangedOrderingPriorities.ItemAttributes; }
        }

        public ItemAttributesDataProvider()
            : base(TargetResources.LocalDatabase)
        {
        }

        #region IItemAttributesDataProvider Members
        public IEnumerable<ItemAttribute> FindAttributes(FilePath itemPath, int attribute)
        {       
            return ItemsQueryUtils.FindAttributes(this, itemPath, attribute);
        }
        public IEnumerable<ItemAttribute> FindAttributes(FilePath itemPath)
        {
            return ItemsQueryUtils.FindAttributes(this, itemPath);
        }
        public IEnumerable<ItemAttribute> FindAttributesFromRepository(DirectoryPath repositoryPath, bool includeSubfolders, FilesFilter itemsIncludeFilter)
        {
            return ItemsQueryUtils.FindAttributesFromRepository(this, repositoryPath, includeSubfolders, itemsIncludeFilter);
        }
        public IEnumerable<ItemAttribute> FindAttributes(IEnumerable<IBaseItem> items)
        {
            return ItemsQueryUtils.FindAttributes(this, items);
        }

        public ItemAttribute AddOrUpdateAttribute(IBaseItem item, int attribute, string value)
        {
            return ItemCommandUtils.AddOrUpdateAttribute(this, item, attribute, value);
        }
        public IEnumerable<ItemAttribute> UpdateAttributePaths(FilePath oldItemPath, FilePath newItemPath)
        {
            // Read once into locals; both the store filter and the in-memory filter below compare
            // against these strings.
            var oldItemFullPathEnc = oldItemPath.FullPathEnc;
            var newItemFullPathEnc = newItemPath.FullPathEnc;

            // The same filter runs twice, first in the store query and then on the materialized
            // array with .NET string equality, so only exact matches are kept whatever comparison
            // the store applies. The base set is used, so attributes of every user at this path
            // are found.
            var oldAttributes = base.QueryableSet.Where(a => a.FullPathEnc == oldItemFullPathEnc).ToArray().Where(a => a.FullPathEnc == oldItemFullPathEnc).ToArray();
            // Attributes already stored under the new path are handed to the helper together with
            // the old ones.
            var newAttributes = base.QueryableSet.Where(a => a.FullPathEnc == newItemFullPathEnc).ToArray().Where(a => a.FullPathEnc == newItemFullPathEnc).ToArray();

            // The helper receives all users' rows, but only the active user's results are returned
            // and queued below.
            var updatedAttributes = ItemCommandUtils.UpdateAttributePaths(this, newItemPath, oldAttributes, newAttributes).Where(a => a.UserID == mActiveUser.ID).ToArray();
            // Only attributes whose path really changed are queued; OnSavingChanges publishes the
            // queue on the next save.
            AttributePathChanges.AddRange(updatedAttributes.Where(a => a.HasChangedPath()).Select(a => a.GetPathChange()));
            return updatedAttributes;
        }

        public IEnumerable<ItemAttribute> UpdateAttributePathsFromRepository(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            var oldRepositoryFullPathEnc = oldRepositoryPath.FullPathEnc;
            var newRepositoryFullPathEnc = newRepositoryPath.FullPathEnc;
            // StartsWith picks every attribute at or below the repository's encoded path, for any
            // user; as in the single-path case, the prefix test runs in the store and again in
            // memory.
            var oldAttributes = base.QueryableSet.Where(a => a.FullPathEnc.StartsWith(oldRepositoryFullPathEnc)).ToArray().Where(a => a.FullPathEnc.StartsWith(oldRepositoryFullPathEnc)).ToArray();
            var newAttributes = base.QueryableSet.Where(a => a.FullPathEnc.StartsWith(newRepositoryFullPathEnc)).ToArray().Where(a => a.FullPathEnc.StartsWith(newRepositoryFullPathEnc)).ToArray();

            var updatedAttributes = ItemCommandUtils.UpdateAttributePathsFromRepository(
                this,
                oldRepositoryPath,
                newRepositoryPath,
                oldAttributes,
                newAttributes).Where(a => a.UserID == mActiveUser.ID).ToArray();
            AttributePathChanges.AddRange(updatedAttributes.Where(a => a.HasChangedPath()).Select(a => a.GetPathChange()));
            return updatedAttributes;
        }

        public IEnumerable<ItemAttribute> TransferAttributes(FilePath sourceItemPath, FilePath targetItemPath)
        {
            return ItemCommandUtils.TransferItemsAttributes(this, sourceItemPath, targetItemPath);
        }

        public IEnumerable<ItemAttribute> TransferAttributesFromRepository(DirectoryPath sourceRepoPath, DirectoryPath targetRepoPath)
        {
            return ItemCommandUtils.TransferItemsAttributes(this, sourceRepoPath, targetRepoPath);
        }

        public IEnumerable<ItemAttribute> DeleteAttributesForPath(FilePath itemPath)
        {
            // Every user's attributes at this path are marked for deletion, but only the active
            // user's are returned.
            var resources = base.QueryableSet.Where(a => a.FullPathEnc.Equals(itemPath.FullPathEnc)).ToArray().Where(a => a.FullPathEnc.Equals(itemPath.FullPathEnc)).ToArray();
            Delete(resources);
            return resources.Where(a => a.UserID == mActiveUser.ID).ToArray();
        }
        public IEnumerable<ItemAttribute> DeleteAttributesFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            return ItemCommandUtils.DeleteAttributesFromRepository(this, repositoryPath, includeSubrepositories);
        }

        #endregion

        #region CommonDataProviderBase Members

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The cast throws InvalidCastException if the current teamwork user is not a hosted
            // workspace user.
            mActiveUser = (IHostedTeamworkWorkspaceUser)TeamworkAccessData.User;
        }

        protected override void OnAddingEntity(ItemAttribute entity)
        {
            base.OnAddingEntity(entity);
            // Set after the base hook, so the new row carries the active user and stays visible
            // through the filtered QueryableSet.
            entity.UserID = mActiveUser.ID;
        }

        protected override void OnSavingChanges()
        {
            base.OnSavingChanges();
            // Events are raised only when there is something to report; ToArray gives each event
            // its own snapshot of the entities.
            if (AddedEntities.Count() > 0)
            {
                MessageBus.PublishEventAsync(new ItemAttributesAddedToWorkspaceEvent(AddedEntities.ToArray()));
            }

            if (DeletedEntities.Count() > 0)
            {
                MessageBus.PublishEventAsync(new ItemAttributesDeletedFromWorkspaceEvent(DeletedEntities.ToArray()));
            }


            if (mAttributePathChanges != null)
            {
                if (mAttributePathChanges.Any())
                {
                    MessageBus.PublishEventAsync(new ItemAttributeFullPathChangedEvent(mAttributePathChanges));
                    // Dropping the reference leaves this list with the event, and the next path
                    // update gets a fresh list through AttributePathChanges. An empty list is kept
                    // and reused.
                    mAttributePathChanges = null;
                }
            }
        }
        #endregion
        
        #region Privates
        /// <summary>
        /// Created on first use and handed over to the path-changed event on the next save, so
        /// each change is sent once.
        /// </summary>
        private List<ItemAttributePathChange> mAttributePathChanges;
        /// <summary>
        /// Lazy creation means a null field tells the save hook that no path update has run since
        /// the last publish.
        /// </summary>
        private List<ItemAttributePathChange> AttributePathChanges
        {
            get
            {
                if (mAttributePathChanges == null)
                {
                    mAttributePathChanges = new List<ItemAttributePathChange>();
                }
                return mAttributePathChanges;
            }
        }
        private IHostedTeamworkWorkspaceUser mActiveUser;
        #endregion
    }
}
