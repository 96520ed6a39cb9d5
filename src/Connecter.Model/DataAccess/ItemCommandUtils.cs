/*
 * Creates, deletes, copies and re-paths item attribute records through an
 * IItemAttributesDataProvider, and also deletes item entities under a directory. Attributes are
 * selected either by one item's path or by matching a repository's encoded path as a prefix. Copy
 * methods skip any attribute type the target already has. Re-path methods delete an old record
 * whose user, type and new path already exist at the destination, and move the rest in place. The
 * overloads that take paths query both sides and pass the results to the overloads that take
 * attribute sequences. Each method returns the records it added, moved or deleted.
 */
namespace Connecter.DataAccess
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using sybelio.IO;

    public static class ItemCommandUtils
    {
        /// <summary>
        /// Despite the name, no existing attribute is looked up: a new record is always built with
        /// ItemAttribute.Create and added.
        /// </summary>
        public static ItemAttribute AddOrUpdateAttribute(IItemAttributesDataProvider provider, IBaseItem item, int attribute, string value)
        {
            ItemAttribute itemAttr = ItemAttribute.Create(item, attribute, value);
            provider.Add(itemAttr);

            return itemAttr;
        }

        public static IEnumerable<ItemAttribute> DeleteItemAttributes(IItemAttributesDataProvider provider, FilePath itemPath)
        {
            IEnumerable<ItemAttribute> itemAttributes = provider.FindAttributes(itemPath);

            // The same sequence that was passed to Delete is returned, so callers can act on the
            // removed records.
            provider.Delete(itemAttributes);

            return itemAttributes;
        }

        public static IEnumerable<ItemAttribute> DeleteAttributesFromRepository(IItemAttributesDataProvider provider, DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            IEnumerable<ItemAttribute> attrs;

            // Without subrepositories, an attribute matches only if its directory equals the
            // repository path; with them, any encoded full path that begins with the repository's
            // encoded path matches, which also covers nested directories.
            if (!includeSubrepositories)
            {
                attrs = provider.Find(a => a.DirectoryFullPathEnc == repositoryPath.FullPathEnc);
            }
            else
            {
                attrs = provider.Find(a => a.FullPathEnc.StartsWith(repositoryPath.FullPathEnc));
            }

            // Delete is called only when at least one record matched.
            if (attrs.Any())
            {
                provider.Delete(attrs);
            }

            return attrs;
        }

        /// <summary>
        /// Transfers attributes snapshots from one item to another.
        /// Attributes present in the target item will not be transferred.
        /// Thus, the method is non-destructive.
        /// </summary>
        public static IEnumerable<ItemAttribute> TransferItemsAttributes(IItemAttributesDataProvider attributesProvider, FilePath sourceItemPath, FilePath targetItemPath)
        {
            // The target is reduced to a set of attribute type codes, so a type already on the
            // target blocks every source attribute of that type. For example, source types {1,2,3}
            // and target types {2} add clones of 1 and 3 only.
            ItemAttribute[] sourceItemAttributes = attributesProvider.FindAttributes(sourceItemPath).ToArray();
            HashSet<int> targeteItemAttibutesTypes = attributesProvider.FindAttributes(targetItemPath).
                ToHashSet(a => a.Attribute);

            List<ItemAttribute> transferredItemsAttributes = new List<ItemAttribute>();
            foreach (ItemAttribute attr in sourceItemAttributes)
            {
                if (!targeteItemAttibutesTypes.Contains(attr.Attribute))
                {
                    // Clone re-targets the copy to the target path; the source record is left in
                    // place.
                    transferredItemsAttributes.Add(attr.Clone(targetItemPath));
                }
            }

            foreach (ItemAttribute attr in transferredItemsAttributes)
            {
                attributesProvider.Add(attr);
            }

            return transferredItemsAttributes;
        }

        public static IEnumerable<ItemAttribute> TransferItemsAttributes(
            IItemAttributesDataProvider attributesProvider,
            DirectoryPath sourceRepoPath,
            DirectoryPath targetRepoPath)
        {
            // Both repositories are grouped by directory, so the rest of the method compares whole
            // directories rather than single files.
            var sourceRepoAttrs = attributesProvider.Find(a => a.FullPathEnc.StartsWith(sourceRepoPath.FullPathEnc))
                .ToDictionaryOfList(a => a.GetDirectoryPath());

            var targetRepoAttrs = attributesProvider.Find(a => a.FullPathEnc.StartsWith(targetRepoPath.FullPathEnc))
                .ToDictionaryOfList(a => a.GetDirectoryPath());

            List<ItemAttribute> mergedAttrs = new List<ItemAttribute>();
            foreach (var kvp in sourceRepoAttrs)
            {
                DirectoryPath sourceAttrPath = kvp.Key;
                List<ItemAttribute> itemAttrs = kvp.Value;

                // Maps a source directory onto the target tree by swapping the repository prefix,
                // e.g. S/sub becomes T/sub.
                DirectoryPath mergeDirPath = sourceAttrPath.ReplaceDirectory(sourceRepoPath, targetRepoPath);

                List<ItemAttribute> mergeTargetAttributes = null;
                bool targetItemsAttrs = targetRepoAttrs.TryGetValue(mergeDirPath, out mergeTargetAttributes);
                // If the mapped directory has no attributes, every source attribute in it is
                // cloned. Otherwise a type that appears on any attribute in that target directory
                // blocks all source attributes of that type for the whole directory.
                if (!targetItemsAttrs)
                {
                    mergedAttrs.AddRange(itemAttrs.CloneForRepository(mergeDirPath));
                }
                else
                {
                    IEnumerable<ItemAttribute> noSameTypeAttrsInTarget = itemAttrs.Where(
                        a => !mergeTargetAttributes.Any(ta => ta.Attribute == a.Attribute));

                    mergedAttrs.AddRange(noSameTypeAttrsInTarget.CloneForRepository(mergeDirPath));
                }
            }

            foreach (ItemAttribute mergedAttr in mergedAttrs)
            {
                attributesProvider.Add(mergedAttr);
            }

            return mergedAttrs;
        }

        public static IEnumerable<ItemAttribute> UpdateAttributePaths(IItemAttributesDataProvider provider, FilePath oldItemPath, FilePath newItemPath)
        {
            // If both paths are equal there is nothing to move, so an empty result is returned
            // without querying the provider.
            if (oldItemPath == newItemPath)
            {
                return Enumerable.Empty<ItemAttribute>();
            }
            IEnumerable<ItemAttribute> oldPathAttributes = provider.FindAttributes(oldItemPath);
            IEnumerable<ItemAttribute> newPathAttributes = provider.FindAttributes(newItemPath);

            return UpdateAttributePaths(provider, newItemPath, oldPathAttributes, newPathAttributes);
        }

        public static IEnumerable<ItemAttribute> UpdateAttributePathsFromRepository(IItemAttributesDataProvider provider, DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            // Both lookups pass true, so subrepositories are included on both sides; null is
            // passed as the third argument as it stands.
            IEnumerable<ItemAttribute> oldRepoPathAttributes = provider.FindAttributesFromRepository(oldRepositoryPath, true, null);

            IEnumerable<ItemAttribute> newRepoPathAttributes = provider.FindAttributesFromRepository(newRepositoryPath, true, null);

            return UpdateAttributePathsFromRepository(provider, oldRepositoryPath, newRepositoryPath, oldRepoPathAttributes, newRepoPathAttributes);
        }

        public static IEnumerable<ItemAttribute> UpdateAttributePaths(IItemAttributesDataProvider provider, FilePath newItemPath, IEnumerable<ItemAttribute> oldPathAttributes, IEnumerable<ItemAttribute> newPathAttributes)
        {
            // Keys identify existing destination records by user, attribute type and path.
            HashSet<string> existingIdentities = newPathAttributes.ToHashSet(a => CreateIdentity(a));

            List<ItemAttribute> updatedAttributes = new List<ItemAttribute>();
            foreach (ItemAttribute oldAttr in oldPathAttributes)
            {
                // Delete attribute from old item path that already exists in the new path:
                if (existingIdentities.Contains(CreateIdentity(oldAttr, newItemPath.FullPathEnc)))
                {
                    provider.Delete(oldAttr);
                }
                else
                {
                    // The existing record is changed in place rather than copied, and only these
                    // moved records are returned; the deleted duplicates are not.
                    oldAttr.ChangePath(newItemPath);
                    updatedAttributes.Add(oldAttr);
                }
            }

            return updatedAttributes;
        }

        public static IEnumerable<ItemAttribute> UpdateAttributePathsFromRepository(IItemAttributesDataProvider provider, DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath, IEnumerable<ItemAttribute> oldRepoPathItemAttributes, IEnumerable<ItemAttribute> newRepoPathItemAttributes)
        {
            List<ItemAttribute> updatedAttributes = new List<ItemAttribute>();
            HashSet<string> existingIdentities = newRepoPathItemAttributes.ToHashSet(a => CreateIdentity(a));

            FilePath newAttrPath;
            foreach (ItemAttribute oldAttr in oldRepoPathItemAttributes)
            {
                // Each record's own file path is rewritten by replacing the old repository prefix
                // with the new one, so files keep their relative position.
                newAttrPath = oldAttr.GetFilePath().ReplaceDirectory(oldRepositoryPath, newRepositoryPath);
                // Delete attribute from old item path that already exists in the new path:
                if (existingIdentities.Contains(CreateIdentity(oldAttr, newAttrPath.FullPathEnc)))
                {
                    provider.Delete(oldAttr);
                }
                else
                {
                    oldAttr.ChangePath(newAttrPath);
                    updatedAttributes.Add(oldAttr);
                }
            }

            return updatedAttributes;
        }

        public static IEnumerable<PreviewEntity> DeleteItemsFromRepository(ICommonDataProvider<ItemEntity> provider, IQueryable<ItemEntity> queryableSet, DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            // Previews are loaded eagerly so they can be collected after filtering. The prefix
            // filter runs once in the query and again in memory on the materialised array.
            IEnumerable<ItemEntity> itemEntities = queryableSet
                .Include("Previews")
                .Where(i => i.FullPathEnc.StartsWith(repositoryPath.FullPathEnc))
                .ToArray()
                .Where(i => i.FullPathEnc.StartsWith(repositoryPath.FullPathEnc));

            // Without subrepositories, only items whose own directory equals the repository path
            // are kept.
            if (!includeSubrepositories)
            {
                itemEntities = itemEntities.Where(i =>
                {
                    DirectoryPath directoryPath = DirectoryPath.Create(i.GetDirectoryFullPath());
                    return repositoryPath.Equals(directoryPath);
                }).ToArray();
            }

            // Previews are gathered before Delete, so the caller still receives them after their
            // items are removed.
            PreviewEntity[] itemsPreviewsToDelete = itemEntities.SelectMany(i => i.Previews).ToArray();

            provider.Delete(itemEntities);

            return itemsPreviewsToDelete;
        }

        private static string CreateIdentity(ItemAttribute attr)
        {
            return CreateIdentity(attr, attr.FullPathEnc);
        }

        private static string CreateIdentity(ItemAttribute attr, string newAttrFullPathEnc)
        {
            // Identity format is "UserID:Attribute:path".
            return string.Format("{0}:{1}:{2}", attr.UserID, attr.Attribute, newAttrFullPathEnc);
        }
    }
}
