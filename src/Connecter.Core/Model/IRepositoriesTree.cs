/*
 * Declares a tree of repositories keyed by DirectoryPath. Queries are synchronous lookups by path
 * or by predicate. Every command except CacheRepository takes an ITransaction, so tree changes are
 * made within a transaction.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface IRepositoriesTree
    {
        #region Queries

        bool ContainsPath(DirectoryPath repositoryPath);

        bool ContainsRootRepository(DirectoryPath repositoryPath);

        IEnumerable<IRepository> GetAllRepositories();

        IEnumerable<IRepository> GetRootRepositories();

        /// <summary>
        /// predicate is a Func over IRepository; FindRepository takes the same kind of predicate.
        /// </summary>
        bool ContainsRepository( Func<IRepository, bool> predicate);

        IRepository FindRepository( Func<IRepository, bool> predicate);

        IRepository TrGetRepository(DirectoryPath repositoryPath);

        #endregion Queries

        #region Commands

        void LoadRootRepositories(ITransaction transaction, IEnumerable<IRepository> roots);

        void AddNewRootRepository(ITransaction transaction, IRepository repository);

        void ChangeUserRoot(ITransaction transaction, IRepository repository, bool isUserRoot);

        /// <summary>
        /// Takes a ConflictResolucationPolicy for path clashes and returns a
        /// ChangeRepositoryPathResult.
        /// </summary>
        ChangeRepositoryPathResult ChangeRepositoryPath(ITransaction transaction, IRepository repository, DirectoryPath newPath, ConflictResolucationPolicy policy);

        bool RemoveRepositoryAndChildren(ITransaction transaction, IRepository repository);

        void MergeRepositories(ITransaction transaction, IRepository source, IRepository target);

        /// <summary>
        /// The only command without an ITransaction parameter.
        /// </summary>
        void CacheRepository(IRepository repository);

        #endregion Commands
    }
}
