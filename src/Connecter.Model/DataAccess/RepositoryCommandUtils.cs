/*
 * Static helpers that change stored repository attributes through an
 * IRepositoryAttributesDataProvider, matching records by attribute key and the encoded full path
 * of a directory. Each method first queries the provider, then adds, edits, re-paths or deletes
 * the matching records, and returns the records it touched. AddOrUpdateAttribute's update branch
 * and UpdateRepositoryAttributesFullPaths change the found instances in place and make no further
 * provider call. TransferRepositoryAttributes and the delete helpers end with provider Add or
 * Delete calls.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.DataAccess
{
    public static class RepositoryCommandUtils
    {
        /// <summary>
        /// Matches on both the attribute key and the repository's encoded path. A found record has
        /// its value overwritten; otherwise a new string attribute is created and added. Either
        /// way, the returned instance is the one that now holds the value.
        /// </summary>
        public static RepositoryAttribute AddOrUpdateAttribute(IRepositoryAttributesDataProvider provider, IRepository repository, int attribute, string value)
        {
            RepositoryAttribute repositoryAttribute = provider.FirstOrDefault(a => a.Attribute == attribute && a.FullPathEnc == repository.DirectoryPath.FullPathEnc);

            if (repositoryAttribute != null)
            {
                repositoryAttribute.Value = value;
            }
            else
            {
                repositoryAttribute = RepositoryAttribute.StringAttribute(repository, attribute, value);
                provider.Add(repositoryAttribute);
            }                

            return repositoryAttribute;
        }

        public static IEnumerable<RepositoryAttribute> UpdateRepositoryAttributesFullPaths(IRepositoryAttributesDataProvider provider, DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            // The lookup takes the folder itself and every folder below it, so renaming a
            // parent moves the attributes of all sub-folders too.
            var repositoryAttributes = provider.FindAttributes(oldRepositoryPath, true).ToList();
            // ToList fixes the set of records before their paths change, so the returned list is
            // not re-queried against the new paths.
            foreach (var repositoryAttribute in repositoryAttributes)
            {
                // Each record's own path, which may be the old root or a folder below it, is
                // passed through ReplaceDirectory with the old and new roots.
                var newPath = repositoryAttribute.GetDirectoryPath().ReplaceDirectory(oldRepositoryPath, newRepositoryPath);
                repositoryAttribute.ChangePath(newPath);
            }

            return repositoryAttributes;
        }

        /// <summary>
        /// Adds a clone of attributes (and overrides) of one repository to the attributes (and overrides) of a target repository, and returns the added attributes.
        /// </summary>
        public static IEnumerable<RepositoryAttribute> TransferRepositoryAttributes(IRepositoryAttributesDataProvider provider, DirectoryPath repositoryPath, DirectoryPath targetRepositoryPath)
        {
            // Both sides are grouped by directory path, so each key is one folder at or below its
            // root, holding that folder's attributes.
            var repositoryAttributes = provider.FindAttributes(repositoryPath, true).ToDictionaryOfList(a => a.GetDirectoryPath());
            var targetRepositoryAttributes = provider.FindAttributes(targetRepositoryPath, true).ToDictionaryOfList(a => a.GetDirectoryPath());

            var attributesToAdd = new List<RepositoryAttribute>();
            foreach (var repositoryAttribute in repositoryAttributes)
            {
                var path = repositoryAttribute.Key;
                var ancestorRepositoryAttributes = repositoryAttribute.Value;

                // Maps the source folder to its counterpart under the target root.
                var targetPath = path.ReplaceDirectory(repositoryPath, targetRepositoryPath);

                List<RepositoryAttribute> targetRepoAttributes = null;
                // When the counterpart folder already has attributes, only keys it lacks are
                // cloned, so existing target values win. For example, if the source folder has
                // keys 1 and 2 and the target folder has key 2, only key 1 is cloned.
                if (targetRepositoryAttributes.TryGetValue(targetPath, out targetRepoAttributes))
                {
                    var attributesOfPath = ancestorRepositoryAttributes.Where(a => !targetRepoAttributes.Any(ta => ta.Attribute == a.Attribute));
                    attributesToAdd.AddRange(attributesOfPath.Clone(targetPath));
                }
                else
                {
                    // The counterpart folder has no attributes, so every attribute of the source
                    // folder is cloned to it.
                    attributesToAdd.AddRange(ancestorRepositoryAttributes.Clone(targetPath));
                }
            }

            // Clones are added only after the comparison loop has finished.
            foreach (var repositoryAttribute in attributesToAdd)
                provider.Add(repositoryAttribute);

            return attributesToAdd;
        }

        /// <summary>
        /// The lookup is delegated to RepositoriesQueryUtils, with includeSubrepositories passed
        /// through unchanged. The records handed to Delete are then returned.
        /// </summary>
        public static IEnumerable<RepositoryAttribute> DeleteAttributesFromRepository(IRepositoryAttributesDataProvider provider, IO.DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            var attributes = RepositoriesQueryUtils.FindAttributesFromRepository(provider, repositoryPath, includeSubrepositories);
            provider.Delete(attributes);

            return attributes;
        }

        public static IEnumerable<RepositoryAttribute> DeleteAttributeFromRepository(IRepositoryAttributesDataProvider provider, IO.DirectoryPath repositoryPath, int attributeKey)
        {
            // Only an exact match on the encoded path is used, so sub-folders keep their copies of
            // this attribute.
            var attributes = provider.Find(a => a.FullPathEnc == repositoryPath.FullPathEnc && a.Attribute == attributeKey);
            provider.Delete(attributes);

            return attributes;
        }

        public static IEnumerable<RepositoryAttribute> DeleteAttributesFromChildren(IRepositoryAttributesDataProvider provider, IO.DirectoryPath repositoryPath, int attribute)
        {
            // A record qualifies when its parent's encoded path starts with the repository's
            // encoded path, so children at any depth match.
            var attributes = provider.Find(a => a.Attribute == attribute && a.ParentFullPathEnc.StartsWith(repositoryPath.FullPathEnc));
            if (attributes.Any())
                provider.Delete(attributes);

            return attributes;
        }
    }
}
