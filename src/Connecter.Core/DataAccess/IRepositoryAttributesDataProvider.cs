/*
 * Extends the read-only repository attribute provider with writes. These cover adding,
 * add-or-update by repository and int key, deletion, rewriting stored full paths from an old to a
 * new repository path, and transferring attributes between two paths. The bulk mutators return an
 * IEnumerable of RepositoryAttribute.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface IRepositoryAttributesDataProvider : IReadOnlyRepositoryAttributesDataProvider
    {
        void Add(RepositoryAttribute attribute);
        RepositoryAttribute AddOrUpdateAttribute(IRepository repository, int attribute, string value);
        IEnumerable<RepositoryAttribute> UpdateAttributesFullPaths(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath);
        void Delete(RepositoryAttribute attribute);
        void Delete(IEnumerable<RepositoryAttribute> attributes);
        IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, int attribute);
        /// <summary>
        /// The two DeleteAttributes overloads differ only in their second argument, an int key or a
        /// bool, so the argument type picks the overload.
        /// </summary>
        IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, bool includeSubrepositories);
        IEnumerable<RepositoryAttribute> DeleteAttributesFromChildren(DirectoryPath repositoryPath, int attribute);
        IEnumerable<RepositoryAttribute> TransferAttributes(DirectoryPath repositoryPath, DirectoryPath targetRepositoryPath);
    }
}
