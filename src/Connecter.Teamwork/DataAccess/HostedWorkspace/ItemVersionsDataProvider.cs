/*
 * Gives read and write access to item version records, building on a base class that supplies
 * QueryableSet, Find, FirstOrDefault, Delete, DatabaseContext and workspace event queuing. Most
 * reads go through an overridden query that eagerly loads previews, statuses, variants and variant
 * previews, while a few lookups use the bare base set or raw SQL. Deleting an item's versions
 * queues a removal event first, and saving queues an added event per new version. MEF exports it
 * under both interfaces, with a new instance per import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    /// <summary>
    ///     Provides access to the database in terms of item versions
    /// </summary>
    [Export(typeof (IReadOnlyItemVersionsDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof (IItemVersionsDataProvider))]
    internal class ItemVersionsDataProvider : CommonDataProviderBase<VersionEntity>, IItemVersionsDataProvider
    {
        /// <summary>
        ///     Constructs
        /// </summary>
        public ItemVersionsDataProvider()
            : base(TargetResources.ItemsTagsRepositories)
        {
        }

        /// <summary>
        /// Priority value handed to the base for ordering saves across providers, taken from the
        /// shared priority constants.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get { return DataProviderSavingChangedOrderingPriorities.ItemVersions; }
        }

        protected override IQueryable<VersionEntity> QueryableSet
        {
            // Reads through this property load the related collections in the same query, so
            // callers can use Previews, Statuses, Variants and variant Previews directly; methods
            // needing less use base.QueryableSet.
            get { return base.QueryableSet.Include(r => r.Previews).Include(r => r.Statuses).Include(r => r.Variants).Include(r => r.Variants.Select(r2 => r2.Previews)); }
        }

        #region IReadOnlyItemVersionsDataProvider Members

        public bool HasVersionsForItem(long itemID)
        {
            return QueryableSet.Where(i => i.ItemID == itemID).Any();
        }

        public bool HasVersionsForRepository(IO.DirectoryPath directoryPath)
        {
            // Prefix match on encoded item paths: the directory's encoded path has its separators
            // escaped and "%" appended, so items at that path or anywhere beneath it match; EF
            // passes the pattern as a parameter for {0}.
            return DatabaseContext.Database.SqlQuery<bool>(@"
                    SELECT EXISTS(
                        SELECT 1 FROM itemversions as v
                        JOIN items as i
                        ON i.id = v.item_id
                        WHERE i.fullpathenc LIKE {0}
                        LIMIT 1
                    )", IO.PathUtil.EscapeDirectorySeparator(directoryPath.FullPathEnc) + "%").First();
        }

        public IEnumerable<VersionDetails> GetAllVersionDetails()
        {
            // Loads versions with only statuses included, then projects in memory after ToArray,
            // so CreateStatus runs on loaded objects and the returned Select is evaluated lazily.
            VersionEntity[] r = base.QueryableSet.Include(r1 => r1.Statuses).ToArray();
            return r.Select(r1 => new VersionDetails(r1.ID, r1.Guid, r1.ItemID, r1.VersionNumber, r1.Hash, r1.Statuses.Select(s => s.CreateStatus()).ToArray()));
        }

        public IEnumerable<long> GetIDsForVersionedItems()
        {
            // ToArray runs the query at once and returns each item ID once, however many versions
            // it has.
            return QueryableSet.Select(r => r.ItemID).Distinct().ToArray();
        }

        public IEnumerable<VersionEntity> GetVersionsForItem(long itemID)
        {
            return Find(r => r.ItemID == itemID);
        }

        public IEnumerable<VersionEntity> GetVersionsForItem(Guid itemGuid)
        {
            return Find(r => r.ItemGuid == itemGuid);
        }

        public VersionEntity GetVersionByID(long id)
        {
            return FirstOrDefault(e => e.ID == id);
        }

        public VersionEntity GetVersionByGuid(Guid guid)
        {
            return FirstOrDefault(e => e.Guid == guid);
        }

        public VersionEntity GetVersion(long itemID, int versionNumber)
        {
            return FirstOrDefault(e => e.ItemID == itemID && e.VersionNumber == versionNumber);
        }

        public IVersionActivityRegistry GetRegistryByVersionGuid(Guid versionGuid)
        {
            // Uses the bare set, so no related collections are loaded; returns null when no
            // version has this GUID.
            return base.QueryableSet.FirstOrDefault(e => e.Guid == versionGuid);
        }

        #endregion

        public int GetVariantsCount(long versionID)
        {
            // Counts in the database without loading variant rows; First reads the single row
            // COUNT returns.
            return DatabaseContext.Database.SqlQuery<int>(string.Format("SELECT COUNT(*) FROM itemversionvariants WHERE version_id = {0};", versionID)).First();
        }

        public IEnumerable<VersionActivityEntity> GetActivityHistory(long versionID)
        {
            // ActivityHistory is included only for this lookup; an unknown version ID yields an
            // empty sequence rather than null.
            VersionEntity version = base.QueryableSet.Include(r => r.ActivityHistory).Where(r => r.ID == versionID).FirstOrDefault();
            return version != null ? version.ActivityHistory : Enumerable.Empty<VersionActivityEntity>();
        }

        public void DeleteVersionsForItem(long itemID)
        {
            IEnumerable<VersionEntity> versions = GetVersionsForItem(itemID);
            if(versions.Any())
            {
                // The event takes the item GUID from the first version, as all were selected for
                // one item; items without versions raise no event and delete nothing.
                AddWorkspaceEvent(new ItemVersionsRemovedWorkspaceEvent(versions.First().ItemGuid));
                Delete(versions);
            }
        }

        public void DeleteVersionsForItem(Guid itemGuid)
        {
            IEnumerable<VersionEntity> versions = GetVersionsForItem(itemGuid);
            if(versions.Any())
            {
                // Same flow as the ID overload, selecting versions by item GUID instead.
                AddWorkspaceEvent(new ItemVersionsRemovedWorkspaceEvent(versions.First().ItemGuid));
                Delete(versions);
            }
        }

        public void Delete(VersionStatusEntity statusEntity)
        {
            // Only marks the entity removed in the context; the database row goes when changes are
            // saved.
            DatabaseContext.Set<VersionStatusEntity>().Remove(statusEntity);
        }

        public void Delete(VersionVariantEntity variantEntity)
        {
            DatabaseContext.Set<VersionVariantEntity>().Remove(variantEntity);
        }

        protected override void OnSavingChanges()
        {
            // Base work runs first, then every entity in AddedEntities becomes one added event.
            base.OnSavingChanges();

            // Collect versioning events
            AddWorkspaceEvents(AddedEntities.Select(r => ItemVersionsAddedWorkspaceEvent.FromVersion(r)));
        }
    }
}
