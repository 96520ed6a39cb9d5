using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.DataAccess.ServerlessWorkspace;
using sybelio.IO;

namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    /// <summary>
    /// Exported under both the read-only and the writable interface; NonShared gives every importer
    /// its own instance, so pending path changes are never shared between consumers.
    /// </summary>
    [Export(typeof (IReadOnlyItemAttributesDataProvider))]
    [Export(typeof (IItemAttributesDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemAttributesDataProvider :
        CommonDataProviderBase<ItemAttribute>, IItemAttributesDataProvider
    {
        /// <summary>
        /// Created lazily and left null until a path update happens, so OnChangesSaved can skip
        /// publishing without allocating.
        /// </summary>
        private List<ItemAttributePathChange> mAttributePathChanges;

        /// <summary>
        /// The list of AttributePathChanges that have been updated since the last SaveChangesToStore.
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

        /// <summary>
        /// Decides where this provider sits in the save sequence relative to other providers.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get
            {
                return DataProviderSavingChangedOrderingPriorities.ItemAttributes;
            }
        }

        /// <summary>
        /// Attributes live in the local database, not the shared one.
        /// </summary>
        public ItemAttributesDataProvider ()
            : base (TargetResources.LocalDatabase)
        {
        }

        public IEnumerable<ItemAttribute> FindAttributes (FilePath itemPath, int attribute)
        {
            return ItemsQueryUtils.FindAttributes (this, itemPath, attribute);
        }

        public IEnumerable<ItemAttribute> FindAttributes (FilePath itemPath)
        {
            return ItemsQueryUtils.FindAttributes (this, itemPath);
        }

        public IEnumerable<ItemAttribute> FindAttributesFromRepository (DirectoryPath repositoryPath, bool includeSubfolders, FilesFilter itemsIncludeFilter)
        {
            return ItemsQueryUtils.FindAttributesFromRepository (this, repositoryPath, includeSubfolders, itemsIncludeFilter);
        }

        public IEnumerable<ItemAttribute> FindAttributes (IEnumerable<IBaseItem> items)
        {
        	return ItemsQueryUtils.FindAttributes(this, items);
        }
        
        public ItemAttribute AddOrUpdateAttribute (IBaseItem item, int attribute, string value)
        {
            return ItemCommandUtils.AddOrUpdateAttribute (this, item, attribute, value);
        }

        /// <summary>
        /// Only attributes whose path really changed are queued for the path-changed event;
        /// unchanged ones are still returned to the caller.
        /// </summary>
        public IEnumerable<ItemAttribute> UpdateAttributePaths (FilePath oldItemPath, FilePath newItemPath)
        {
            IEnumerable<ItemAttribute> attributes = ItemCommandUtils.UpdateAttributePaths (this, oldItemPath, newItemPath);

            // Where() and Select() run once here, while building the list; the returned sequence
            // is whatever UpdateAttributePaths handed back.
            AttributePathChanges.AddRange (attributes.Where (a => a.HasChangedPath ()).Select (a => a.GetPathChange ()));

            return attributes;
        }

        /// <summary>
        /// Same queuing rule as UpdateAttributePaths, applied to every attribute under the
        /// repository.
        /// </summary>
        public IEnumerable<ItemAttribute> UpdateAttributePathsFromRepository (DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            IEnumerable<ItemAttribute> attributes = ItemCommandUtils.UpdateAttributePathsFromRepository (this, oldRepositoryPath, newRepositoryPath);

            AttributePathChanges.AddRange (attributes.Where (a => a.HasChangedPath ()).Select (a => a.GetPathChange ()));

            return attributes;
        }

        /// <summary>
        /// Transfers the attributes from sourceItemPath to targetItemPath.
        /// </summary>
        /// <param name="sourceItemPath"></param>
        /// <param name="targetItemPath"></param>
        /// <returns></returns>
        public IEnumerable<ItemAttribute> TransferAttributes (FilePath sourceItemPath, FilePath targetItemPath)
        {
            return ItemCommandUtils.TransferItemsAttributes (this, sourceItemPath, targetItemPath);
        }

        public IEnumerable<ItemAttribute> TransferAttributesFromRepository (DirectoryPath sourceRepoPath, DirectoryPath targetRepoPath)
        {
            return ItemCommandUtils.TransferItemsAttributes (this, sourceRepoPath, targetRepoPath);
        }

        public IEnumerable<ItemAttribute> DeleteAttributesForPath (FilePath itemPath)
        {
            return ItemCommandUtils.DeleteItemAttributes (this, itemPath);
        }

        public IEnumerable<ItemAttribute> DeleteAttributesFromRepository (DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            return ItemCommandUtils.DeleteAttributesFromRepository (this, repositoryPath, includeSubrepositories);
        }

        /// <summary>
        /// Publishes only after the save succeeds, so listeners never see changes that were rolled
        /// back.
        /// </summary>
        protected override void OnChangesSaved ()
        {
            base.OnChangesSaved ();

            // Since many of these changes might take place in separate background tasks that are managed, it may be better to do this here rather
            // than listening to various events that might not even all be fired from one operation - e.g. when the TransferAttributes command is INITIALISED
            // from the domain (DataProvider.TransferAttributes ()) and NOT in response to a file system event.
            if (AddedEntities.Count () > 0)
            {
                // ToArray snapshots the entities, so later changes to the tracked set cannot alter
                // an event already published.
                MessageBus.PublishEventAsync (new ItemAttributesAddedToWorkspaceEvent (AddedEntities.ToArray ()));
            }

            if (DeletedEntities.Count () > 0)
            {
                MessageBus.PublishEventAsync (new ItemAttributesDeletedFromWorkspaceEvent (DeletedEntities.ToArray ()));
            }

            // The published list is handed over to the event and a fresh one is started on the
            // next path update, so each change is sent once.
            if (mAttributePathChanges != null && mAttributePathChanges.Any ())
            {
                MessageBus.PublishEventAsync (new ItemAttributeFullPathChangedEvent (mAttributePathChanges));
                mAttributePathChanges = null;
            }
        }

    }
}
