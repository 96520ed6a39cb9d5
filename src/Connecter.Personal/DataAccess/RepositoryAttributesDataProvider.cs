/*
 * Exports one shared MEF instance as both the read-only and read-write repository attribute
 * provider, backed by the main database base class. Every member forwards its arguments, together
 * with this provider, to a static helper. Lookups go to RepositoriesQueryUtils, and changes such
 * as add, path update, transfer and delete go to RepositoryCommandUtils.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.IO;

namespace Connecter.Personal.DataAccess
{
    [Export(typeof(IReadOnlyRepositoryAttributesDataProvider))]
    [Export(typeof(IRepositoryAttributesDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RepositoryAttributesDataProvider : MainDatabaseDataProviderBase<RepositoryAttribute>, IRepositoryAttributesDataProvider
    {
        #region IRepositoryAttributesDataProvider Members

        public bool HasParentWithAttribute(DirectoryPath repositoryPath, int attribute)
        {
            // The helper gets this provider as its data source, the same instance that the command
            // helpers below write through, so lookups and changes share it.
            return RepositoriesQueryUtils.HasParentWithAttribute(this, repositoryPath, attribute);
        }

        /// <summary>
        /// The overloads differ in what they select: one attribute key under a path, all attributes
        /// under a path, or attributes for a set of repositories or paths.
        /// </summary>
        public IEnumerable<RepositoryAttribute> FindAttributes(DirectoryPath repositoryPath, int attribute, bool includeSubrepositories)
        {
            return RepositoriesQueryUtils.FindAttributesFromRepository(this, repositoryPath, attribute, includeSubrepositories);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            return RepositoriesQueryUtils.FindAttributesFromRepository(this, repositoryPath, includeSubrepositories);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(IEnumerable<IRepository> repositories)
        {
            return RepositoriesQueryUtils.FindAttributes(this, repositories);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(IEnumerable<DirectoryPath> repositoryPaths)
        {
            return RepositoriesQueryUtils.FindAttributes(this, repositoryPaths);
        }

        public RepositoryAttribute AddOrUpdateAttribute(IRepository repository, int attribute, string value)
        {
            return RepositoryCommandUtils.AddOrUpdateAttribute(this, repository, attribute, value);
        }

        /// <summary>
        /// Each change method returns whatever attribute collection the helper gives back, passing
        /// it on unchanged.
        /// </summary>
        public IEnumerable<RepositoryAttribute> UpdateAttributesFullPaths(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            return RepositoryCommandUtils.UpdateRepositoryAttributesFullPaths(this, oldRepositoryPath, newRepositoryPath);
        }

        public IEnumerable<RepositoryAttribute> TransferAttributes(DirectoryPath repositoryPath, DirectoryPath targetRepositoryPath)
        {
            return RepositoryCommandUtils.TransferRepositoryAttributes(this, repositoryPath, targetRepositoryPath);
        }

        /// <summary>
        /// This overload passes one attribute key; the next one passes no key and instead a flag
        /// for subrepositories.
        /// </summary>
        public IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, int attributeKey)
        {
            return RepositoryCommandUtils.DeleteAttributeFromRepository(this, repositoryPath, attributeKey);
        }

        public IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            return RepositoryCommandUtils.DeleteAttributesFromRepository(this, repositoryPath, includeSubrepositories);
        }

        public IEnumerable<RepositoryAttribute> DeleteAttributesFromChildren(DirectoryPath repositoryPath, int attribute)
        {
            return RepositoryCommandUtils.DeleteAttributesFromChildren(this, repositoryPath, attribute);
        }

        #endregion
    }
}
