/*
 * Declares read-only queries over repository attributes, which are identified by an int key.
 * Queries can return the full set, match a LINQ expression predicate, or look up by one folder
 * path, a set of paths or a set of repositories.
 */
using System;
using System.Linq.Expressions;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.DataAccess
{
    public interface IReadOnlyRepositoryAttributesDataProvider : IReadOnlyDataProvider
    {
        IEnumerable<RepositoryAttribute> GetAll();
        bool HasParentWithAttribute(DirectoryPath repositoryPath, int attribute);
        /// <summary>
        /// It takes an Expression tree rather than a compiled delegate, so an implementation can
        /// translate the predicate into a store query.
        /// </summary>
        bool Exists(Expression<Func<RepositoryAttribute, bool>> where);

        RepositoryAttribute FirstOrDefault(Expression<Func<RepositoryAttribute, bool>> where);

        IEnumerable<RepositoryAttribute> Find(Expression<Func<RepositoryAttribute, bool>> where);

        IEnumerable<RepositoryAttribute> FindAttributes(DirectoryPath repositoryPath, bool includeSubrepositories);
        /// <summary>
        /// This overload narrows the folder lookup to a single int attribute key.
        /// </summary>
        IEnumerable<RepositoryAttribute> FindAttributes(DirectoryPath repositoryPath, int attribute, bool includeSubrepositories);
        IEnumerable<RepositoryAttribute> FindAttributes(IEnumerable<IRepository> repositories);
        IEnumerable<RepositoryAttribute> FindAttributes(IEnumerable<DirectoryPath> repositoryPaths);
    }
}
