/*
 * Loads the workspace's root repositories in one concurrent, committing transaction. It reads the
 * root entities and their attributes from the workspace database, builds a repository object for
 * each, applies the attributes, and registers the result with the repositories tree. It then
 * checks on a background task whether each root's directory still exists on disk. Any failure
 * publishes a RootRepositoriesLoadingFailed event and is rethrown.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Repositories
{
    class LoadRootRepositoriesAction
    {
        readonly IFileSystem mFileSystem;
        readonly IRepositoriesTree mRepositoriesTree;
        readonly IRepositoryFactory mRepositoryFactory;
        readonly ITransactionManager mTransactionManager;
        readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        public LoadRootRepositoriesAction(IFileSystem fileSystem, IRepositoriesTree repositoriesTree, IRepositoryFactory repositoryFactory, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mRepositoryFactory = repositoryFactory;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // The same transaction object is passed to attribute assignment and tree
                // registration, so both take part in this one committed transaction.
                await mTransactionManager.ExecuteTransactionAsync(TransationType.Concurrent, TransactionOptions.Commit, async tx =>
                {
                    var rootRepositories = await LoadRootRepositoriesFromWorkspaceAsync(tx).ConfigureAwait(continueOnCapturedContext: false);

                    // Register the root repositories with the repository tree.
                    mRepositoriesTree.LoadRootRepositories(tx, rootRepositories);

                    // Not awaited, so ExecuteAsync can finish before the disk checks do; their
                    // errors are logged, not thrown to the caller.
                    StartMissingInFSChecks(rootRepositories);
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                MessageBus.PublishEvent(new RootRepositoriesLoadingFailed(ex));
                // Rethrown with its original stack trace after the event, so callers still see the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Loads the entity from the DB for each directory path and returns the repo
        /// </summary>
        async Task<IEnumerable<Repository>> LoadRootRepositoriesFromWorkspaceAsync(ITransaction tx)
        {
            // Both start empty, so when the query finds no roots the later Select, SetValues and
            // tree registration all receive empty sequences.
            var rootEntities = Enumerable.Empty<RepositoryEntity>();
            var rootRepositoryAttributes = Enumerable.Empty<RepositoryAttribute>();

            await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
            {
                rootEntities = ctx.RootRepositoriesProvider().GetAll();
                // The attribute lookup is skipped when there are no roots.
                if (rootEntities.Any())
                {
                    var directoryPaths = (from entity in rootEntities
                                          select entity.GetDirectoryPath()).ToArray();

                    rootRepositoryAttributes = ctx.RepositoryAttributesProvider().FindAttributes(directoryPaths);
                }
            }).ConfigureAwait(continueOnCapturedContext: false);


            var loadOptions = RepositoryLoadOptions.None;

            // ToArray runs the factory once per entity, and the same array is then shared by
            // SetValues, the tree and the background check.
            var rootRepositories = rootEntities.Select(e => mRepositoryFactory.GetOrCreateRootRepository(e.GetDirectoryPath(), isCloudFolder: false, loadOptions: loadOptions)).ToArray();

            rootRepositoryAttributes.SetValues(rootRepositories, tx);

            return rootRepositories;
        }

        void StartMissingInFSChecks(IEnumerable<Repository> rootRepositories)
        {
            Task.Run(() =>
            {
                foreach (var rootRepo in rootRepositories)
                {
                    // Set to true when the directory is absent; this runs on a thread-pool thread,
                    // not the caller's context.
                    rootRepo.IsMissingInFS = !mFileSystem.DirectoryExists(rootRepo.DirectoryPath);
                }
            }).ContinueOnDefaultContext().OnError(ex => { Log.Error(ex, "Error while updating missing status of repositories"); });
        }
    }
}
