/*
 * Serializes changes to repository attributes. The public methods that take no transaction allow
 * at most four calls at once through a shared semaphore, lock the repository and run an exclusive
 * transaction that commits. Inside that transaction an optional callback updates the repository
 * first. The overloads that take a transaction then write through a workspace command's attributes
 * data provider, apply the returned attributes to the in-memory repository and refresh
 * IsMissingInFS. Those overloads are public and take neither the semaphore nor the lock, so a
 * caller that already holds a transaction can call them directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using Connecter.DataAccess;
using System.Threading;

namespace Connecter.Model.Repositories
{
    class RepositoryAttributesHelper
    {
        /// <summary>
        /// When four calls already hold a slot, a fifth waits in WaitAsync until one of them
        /// releases.
        /// </summary>
        private const int MaxConcurrentAttributesUpdates = 4;

        private readonly IFileSystem mFileSystem;
        private readonly ITransactionManager mTransactionManager;
        private readonly IConcurrencyManager mConcurrencyManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        /// <summary>
        /// Adds and deletes both go through this one semaphore, so together they count against the
        /// same limit.
        /// </summary>
        private readonly SemaphoreSlim mSemaphor;

        public RepositoryAttributesHelper(IFileSystem fileSystem,
            ITransactionManager transactionManager, 
            IConcurrencyManager concurrencyManager,
            IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mFileSystem = fileSystem;
            mTransactionManager = transactionManager;
            mConcurrencyManager = concurrencyManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mSemaphor = new SemaphoreSlim(MaxConcurrentAttributesUpdates);
        }

        public async Task AddOrUpdateAttributeAsync(IRepository repo, int attributeKey, string value, RepositoryAttributeUpdateOptions options, Action<ITransaction, Repository> updateRepo)
        {
            // The slot is taken before the repository lock and released in finally, so a lock or
            // transaction that throws still frees it.
            await mSemaphor.WaitAsync().ConfigureAwait(false);
            try
            {
                // When the attribute is also removed from descendants, the lock is taken
                // recursively so the subtree is covered too.
                var recursive = options.HasFlag(RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree);
                using (await mConcurrencyManager.AcquireLockForRepositoryAsync(repo, recursive).ConfigureAwait(false))
                {
                    await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async transaction =>
                    {
                        // The callback runs before the attribute write in the same transaction, so
                        // its changes commit together with it.
                        updateRepo?.Invoke(transaction, (Repository)repo);
                        await AddOrUpdateAttributeAsync(transaction, repo, attributeKey, value, options).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }
            }
            finally
            {
                mSemaphor.Release();
            }
        }

        public async Task DeleteAttributeAsync(IRepository repo, int attributeKey, Action<ITransaction, Repository> updateRepo)
        {
            await mSemaphor.WaitAsync().ConfigureAwait(false);
            try
            {
                // The lock is never recursive here, unlike the add path.
                using (await mConcurrencyManager.AcquireLockForRepositoryAsync(repo, false).ConfigureAwait(false))
                {
                    await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async transaction =>
                    {
                        updateRepo?.Invoke(transaction, (Repository)repo);
                        await DeleteAttributeAsync(transaction, repo, attributeKey).ConfigureAwait(false);
                    }).ConfigureAwait(false);
                }
            }
            finally
            {
                mSemaphor.Release();
            }
        }

        public async Task AddOrUpdateAttributeAsync(ITransaction transaction, IRepository repo, int attributeKey, string value, RepositoryAttributeUpdateOptions options)
        {
            var repository = (Repository)repo;

            // The lambda returns the written attribute together with the descendant attributes it
            // removed. That second sequence stays empty unless the subtree flag is set.
            var acResult = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (cmdCtx) =>
            {
                var attributesProvider = cmdCtx.GetDataProvider<IRepositoryAttributesDataProvider>();

                var childrenAttributes = Enumerable.Empty<RepositoryAttribute>();
                var newAttribute = attributesProvider.AddOrUpdateAttribute(repo, attributeKey, value);
                
                if (options.HasFlag(RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree))
                {
                    childrenAttributes = attributesProvider.DeleteAttributesFromChildren(repository.DirectoryPath, attributeKey);
                }

                return Tuple.Create(newAttribute, childrenAttributes);

            }).ConfigureAwait(false);

            var newAttr = acResult.Item1;
            var childAttrs = acResult.Item2;
            
            // Applies the stored value to the in-memory repository under the caller's transaction.
            newAttr.SetValue(repository, transaction);

            // Skips walking Descendants() when no attribute was removed from children.
            if(childAttrs.Any())
            {
                childAttrs.UnsetValues(repository.Descendants(), transaction);
            }

            // Recomputed after every update so the flag matches whether the directory exists at
            // this moment.
            repository.IsMissingInFS = !mFileSystem.DirectoryExists(repository.DirectoryPath);
        }

        public async Task DeleteAttributeAsync(ITransaction transaction, IRepository repo, int attributeKey)
        {
            var repository = (Repository)repo;

            // Unlike the add path, this command saves only when something was deleted, so a delete
            // that matches nothing makes no save.
            var childAttrs = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync((cmdCtx) =>
            {             
                var attributesProvider = cmdCtx.GetDataProvider<IRepositoryAttributesDataProvider>();
                var deletedAttributes = attributesProvider.DeleteAttributes(repository.DirectoryPath, attributeKey);

                if (deletedAttributes.Any())
                {
                    cmdCtx.SaveChanges();
                }

                return deletedAttributes;

            }).ConfigureAwait(false);

            if (childAttrs.Any())
            {
                // Removes the deleted values from this repository's in-memory state.
                childAttrs.UnsetValues(repository, transaction);
            }

            repository.IsMissingInFS = !mFileSystem.DirectoryExists(repository.DirectoryPath);
        }
    }
}
