/*
 * Removes a repository and the data recorded under its path from the workspace. Execute first
 * tries to delete a root repository entry at that path. Then it deletes repository attributes,
 * items with their previews, and item attributes, including those of subrepositories. It reports
 * whether a root entry was removed. A RepositoryRemovedWorkspaceEvent is queued only when the path
 * was not a root repository.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess.Actions
{
        internal class DeleteRepositoryWorkspaceAction
        {
                private readonly IWorkspaceCommandContext                  mCmdCtx;
                private readonly DeleteRepositoryWorkspaceActionParams mParams;
                private IItemsDataProvider ItemsDataProvider                 { get { return mCmdCtx.ItemsProvider(); } }
                private IItemAttributesDataProvider ItemAttributesDataProvider       { get { return mCmdCtx.ItemAttributesProvider(); } }
                private IRootRepositoriesDataProvider RootRepositoriesDataProvider        { get { return mCmdCtx.RootRepositoriesProvider(); } }
                private IRepositoryAttributesDataProvider RrepositoryAttributesDataProvider    { get { return mCmdCtx.RepositoryAttributesProvider(); } }


                public DeleteRepositoryWorkspaceAction(IWorkspaceCommandContext cmdCtx, DeleteRepositoryWorkspaceActionParams prms)
                {
                        mCmdCtx = cmdCtx;
                        mParams = prms;
                }

                public DeleteRepositoryFromWorkspaceResult Execute()
                {
                        // The root check runs before the bulk deletes and determines both the
                        // returned flag and whether an event is queued.
                        bool wasRoot = TryDeleteRootWithPathIfAvailable();
                        RrepositoryAttributesDataProvider.DeleteAttributes(mParams.RepositoryPath, true);
                        // Items, their previews and item attributes are deleted whether or not a
                        // root entry was found, so a non-root path is still cleared.
                        ItemsDataProvider.DeleteItemsAndPreviewsFromRepository(mParams.RepositoryPath, includeSubrepositories: true);
                        ItemAttributesDataProvider.DeleteAttributesFromRepository(mParams.RepositoryPath, includeSubrepositories: true);
                        // Deleting a root repository raises no event from this action; only a
                        // non-root removal queues one.
                        if (wasRoot == false)
                        {
                                AddRepositoryRemovedWorkspaceEvent();
                        }
                        return new DeleteRepositoryFromWorkspaceResult(wasRoot);
                }

                /// <summary>
                /// Returns true only when a root repository entry exists at the exact path and has
                /// been deleted; a missing entry returns false instead of throwing.
                /// </summary>
                private bool TryDeleteRootWithPathIfAvailable()
                {
                        RepositoryEntity rootRepository = RootRepositoriesDataProvider.FindByPath(mParams.RepositoryPath);
                        if (rootRepository != null)
                        {
                                RootRepositoriesDataProvider.Delete(rootRepository);
                                return true;
                        }
                        return false;
                }

                private void AddRepositoryRemovedWorkspaceEvent()
                {
                        // The event gets false as its first argument and the repository's full
                        // path as a string.
                        mCmdCtx.AddEvent(new RepositoryRemovedWorkspaceEvent(false, mParams.RepositoryPath.FullPath));
                }
        }
}
