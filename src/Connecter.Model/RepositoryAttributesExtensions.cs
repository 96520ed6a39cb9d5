/*
 * Applies and clears repository attributes by looking up each attribute's Attribute key in
 * RepositoryAttributeDescriptorsRegistry.Descriptors and handing the repository, and optionally a
 * transaction, to the descriptor it finds. The batch overloads group attributes by directory path
 * and then take out, for each repository, the list stored under its DirectoryPath. Each entry is
 * removed from the dictionary once it is used, so it is applied only once. Attributes with no
 * registered descriptor are logged and skipped; no exception is thrown.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.IO;
using Connecter.Common;
using sybelio.Diagnostics;


namespace Connecter.Model
{
    public static class RepositoryAttributesExtensions
    {
        /// <summary>
        /// Applies one attribute without a transaction. Only the Attribute key picks the
        /// descriptor, and the descriptor does the actual setting.
        /// </summary>
        public static void SetValue(
            this RepositoryAttribute attribute,
            Repository repository)
        {
            IRepositoryAttributeDescriptor descriptor = null;
            if (RepositoryAttributeDescriptorsRegistry.Descriptors.TryGetValue(attribute.Attribute, out descriptor))
            {
                descriptor.SetAttribute(repository, attribute);
            }
            else
            {
                // A missing descriptor only produces a log entry, so the caller cannot tell that
                // the attribute was not applied.
                Log.Error("Cloud not find descriptor for repository attribute {0}", attribute.Attribute);
            }
        }

        public static void SetValues(
            this IEnumerable<RepositoryAttribute> attributes,
            Repository repository)
        {
            foreach (RepositoryAttribute attribute in attributes)
            {
                SetValue(attribute, repository);
            }
        }

        public static void SetValues(
            this Dictionary<DirectoryPath, List<RepositoryAttribute>> attributes,
            Repository repository)
        {
            List<RepositoryAttribute> repoAttributes = null;
            // Repositories with no entry are left untouched. An empty dictionary is a no-op.
            if (attributes.TryGetValue(repository.DirectoryPath, out repoAttributes))
            {
                // The entry is removed before it is applied. A later repository with the same
                // DirectoryPath finds nothing, and entries still left afterwards matched none of
                // the repositories given.
                attributes.Remove(repository.DirectoryPath);
                repoAttributes.SetValues(repository);
            }
        }

        public static void SetValue(
            this RepositoryAttribute attribute,
            Repository repository,
            ITransaction transaction)
        {
            IRepositoryAttributeDescriptor descriptor = null;
            if (RepositoryAttributeDescriptorsRegistry.Descriptors.TryGetValue(attribute.Attribute, out descriptor))
            {
                // Same lookup as the overload without a transaction, but the descriptor gets the
                // transaction so the change can be part of it.
                descriptor.SetAttribute(repository, attribute, transaction);
            }
            else
            {
                Log.Error("Cloud not find descriptor for repository attribute {0}", attribute.Attribute);
            }
        }

        public static void SetValues(
            this IEnumerable<RepositoryAttribute> attributes,
            IEnumerable<IRepository> repositories,
            ITransaction transaction)
        {
            // Groups attributes by the path each one reports. Example: attributes x and y on path
            // A and z on path B, with repositories at A and C. Then A gets x and y, C gets
            // nothing, and z stays unused in the local dictionary.
            Dictionary<DirectoryPath, List<RepositoryAttribute>> attributesByDir = attributes.ToDictionaryOfList(a => a.GetDirectoryPath());
            // The foreach casts each IRepository to Repository. An item of another type throws
            // InvalidCastException at that point, after earlier repositories have already been
            // changed.
            foreach (Repository repository in repositories)
            {
                attributesByDir.SetValues(repository, transaction);
            }
        }

        public static void SetValues(
            this Dictionary<DirectoryPath, List<RepositoryAttribute>> attributes,
            Repository repository,
            ITransaction transaction)
        {
            List<RepositoryAttribute> repoAttributes = null;
            if (attributes.TryGetValue(repository.DirectoryPath, out repoAttributes))
            {
                attributes.Remove(repository.DirectoryPath);
                repoAttributes.SetValues(repository, transaction);
            }
        }

        public static void SetValues(
            this IEnumerable<RepositoryAttribute> attributes,
            Repository repository,
            ITransaction transaction)
        {
            foreach (RepositoryAttribute attribute in attributes)
            {
                attribute.SetValue(repository, transaction);
            }
        }

        public static void SetValuesToRepositoryAndChildren(
            this IEnumerable<RepositoryAttribute> attributes,
            Repository repository,
            ITransaction transaction)
        {
            foreach (RepositoryAttribute attribute in attributes)
            {
                // Finds the repository for the attribute's own path, starting from the given
                // repository. If none is found (null), the attribute is skipped without logging.
                Repository r = repository.FindChild(attribute.GetDirectoryPath(), true);
                if (r != null)
                {
                    attribute.SetValue(r, transaction);
                }
            }
        }

        public static void UnsetValue(
            this RepositoryAttribute attribute,
            Repository repository,
            ITransaction transaction)
        {
            IRepositoryAttributeDescriptor descriptor = null;
            if (RepositoryAttributeDescriptorsRegistry.Descriptors.TryGetValue(attribute.Attribute, out descriptor))
            {
                // Only the attribute's key is used here. Its value is not passed, because
                // unsetting needs just the repository and the transaction.
                descriptor.UnsetAttribute(repository, transaction);
            }
            else
            {
                Log.Error("Cloud not find descriptor for repository attribute {0}", attribute.Attribute);
            }
        }

        public static void UnsetValues(
            this IEnumerable<RepositoryAttribute> attributes,
            IEnumerable<IRepository> repositories,
            ITransaction transaction)
        {
            // Same grouping and one-time use per path as in SetValues, but each matched attribute
            // is cleared instead of applied.
            Dictionary<DirectoryPath, List<RepositoryAttribute>> attributesByDir = attributes.ToDictionaryOfList(a => a.GetDirectoryPath());
            foreach (Repository repository in repositories)
            {
                attributesByDir.UnsetValues(repository, transaction);
            }
        }

        public static void UnsetValues(
            this Dictionary<DirectoryPath, List<RepositoryAttribute>> attributes,
            Repository repository,
            ITransaction transaction)
        {
            List<RepositoryAttribute> repoAttributes = null;
            if (attributes.TryGetValue(repository.DirectoryPath, out repoAttributes))
            {
                attributes.Remove(repository.DirectoryPath);
                repoAttributes.UnsetValues(repository, transaction);
            }
        }

        public static void UnsetValues(
            this IEnumerable<RepositoryAttribute> attributes,
            Repository repository,
            ITransaction transaction)
        {
            foreach (RepositoryAttribute attribute in attributes)
            {
                attribute.UnsetValue(repository, transaction);
            }
        }

        public static void UnsetAllAttributes(
            this Repository repository,
            ITransaction transaction)
        {
            // Calls every registered descriptor, whether or not the repository holds that
            // attribute, so the number of calls always equals the registry's size.
            foreach (var d in RepositoryAttributeDescriptorsRegistry.Descriptors.Values)
            {
                d.UnsetAttribute(repository, transaction);
            }
        }
    }
}
