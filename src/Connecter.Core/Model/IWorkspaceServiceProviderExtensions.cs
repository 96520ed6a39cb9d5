/*
 * Shortcuts for workspace operations. Provider methods open their own unit of work:
 * StartWorkspaceQuery for the catalogue check, StartWorkspaceCommandAsync with SaveChanges for
 * repository deletion, or an async action for a path change. Context methods run inside a command
 * context the caller already holds. Each builds an action from a params object and calls Execute
 * synchronously. Entity lookups go through the IItemsDataProvider taken from the context.
 */
using Connecter.DataAccess;
using Connecter.DataAccess.Actions;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static class IWorkspaceServiceProviderExtensions
    {
        public static bool HasCataloguedItemsForRepository(this IWorkspaceServiceProvider provider, IRepository repository, bool includeSubpositories)
        {
            // The repository overload only forwards the repository's DirectoryPath to the path
            // overload.
            return provider.HasCataloguedItemsForRepository(repository.DirectoryPath, includeSubpositories);
        }

        public static bool HasCataloguedItemsForRepository(this IWorkspaceServiceProvider provider, DirectoryPath path, bool includeSubpositories)
        {
            return provider.StartWorkspaceQuery(ctx =>
            {
                // The check runs inside a new workspace query, and the lambda's boolean becomes
                // the method's result.
                return ctx.ItemsProvider().HasItemsFromRepository(path, includeSubpositories);
            });
        }

        public static ItemEntity TryGetEntityForItem(this IWorkspaceCommandContext cmdCtx, IBaseItem item, ItemLoadOptions itemLoadOptions)
        {
            // The lookup is delegated to the items data provider obtained from this command
            // context.
            return cmdCtx.GetDataProvider<IItemsDataProvider>().TryGetEntityForItem(item, itemLoadOptions);
        }

        /// <summary>
        /// With no options given, ItemLoadOptions.None is used.
        /// </summary>
        public static ItemEntity GetOrCreateEntityFor(this IWorkspaceCommandContext cmdCtx, IBaseItem item, ItemLoadOptions itemLoadOptions = ItemLoadOptions.None)
        {
            return cmdCtx.GetDataProvider<IItemsDataProvider>().GetOrCreateEntityForItem(item, itemLoadOptions);
        }
        
        public async static Task<ChangeItemPathInWorkspaceResult> ChangeItemPathInWorkspaceAsync(this IWorkspaceServiceProvider provider, FilePath itemPath, FilePath newItemPath, bool overwriteIfExists)
        {
            var action = new ChangeItemPathInWorkspaceAction(provider, new ChangeItemPathInWorkspaceActionParams(itemPath, newItemPath, overwriteIfExists));
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronisation context.
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        public static void DeleteItemFromWorkspace(this IWorkspaceCommandContext cmdCtx, IBaseItem item)
        {
            var action = new DeleteItemFromWorkspaceAction(cmdCtx, new DeleteItemFromWorkspaceActionParams(item));
            // The deletion runs synchronously inside the caller's command context.
            action.Execute();
        }

        public static void DeleteItemEntityFromWorkspace(this IWorkspaceCommandContext cmdCtx, ItemEntity itemEntity)
        {
            var action = new DeleteItemEntityFromWorkspaceAction(cmdCtx, new DeleteItemEntityFromWorkspaceActionParams(itemEntity));
            action.Execute();
        }        

        public static Task<DeleteRepositoryFromWorkspaceResult> DeleteRepositoryAsync(this IWorkspaceServiceProvider provider, DirectoryPath repositoryPath)
        {
            // A fresh command is opened with SaveChanges, and the context-level DeleteRepository
            // below runs inside it, so both entry points use the same action.
            return provider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                (cmeCtx) => 
                {
                    return cmeCtx.DeleteRepository(repositoryPath);
                });
        }

        public static AddRootRepositoryToWorkspaceResult AddRootRepository(this IWorkspaceCommandContext cmdCtx, DirectoryPath repositoryPath, bool isCloudFolder)
        {
            // The cloud-folder flag is handed to the params object by name.
            var action = new AddRootRepositoryToWorkspaceAction(cmdCtx, new AddRootRepositoryToWorkspaceActionParams(repositoryPath, isCloudFolder: isCloudFolder));
            return action.Execute();
        }
        
        public static DeleteRepositoryFromWorkspaceResult DeleteRepository(this IWorkspaceCommandContext cmdCtx, DirectoryPath repositoryPath)
        {
            var action = new DeleteRepositoryWorkspaceAction(cmdCtx, new DeleteRepositoryWorkspaceActionParams(repositoryPath));
            // The action's own result is returned unchanged.
            return action.Execute();
        }
        
        public static void ChangeRepositoryPath(this IWorkspaceCommandContext cmdCtx, DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
        {
            var action = new ChangeRepositoryPathInWorkspaceAction(cmdCtx, new ChangeRepositoryPathInWorkspaceActionParams(repositoryPath, newRepositoryPath));
            // The action runs synchronously and returns nothing to the caller.
            action.Execute();
        }
    }
}
