/*
 * Moves a repository, and every record tied to it, from one directory path to another inside the
 * workspace. Execute runs fixed steps in order: validate the target, move the root repository
 * entry, then rewrite repository attributes, items, item attributes, previews and feedback
 * contexts. Last, it queues a RepositoryFullPathChangedWorkspaceEvent. Every step reads its data
 * provider fresh from the shared IWorkspaceCommandContext and uses the same pair of old and new
 * paths from the params object. Nothing is rolled back here, so a failure part way leaves earlier
 * steps applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Components.Feedback;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess.Actions
{
        internal class ChangeRepositoryPathInWorkspaceAction
        {
                private readonly IWorkspaceCommandContext                     mCmdCtx;
                private readonly ChangeRepositoryPathInWorkspaceActionParams mParams;

                private DirectoryPath RepositoryPath { get { return mParams.RepositoryPath; } }
                private DirectoryPath NewRepositoryPath { get { return mParams.NewRepositoryPath; } }
                /// <summary>
                /// Each provider property calls the context again on every access instead of
                /// caching the result, so the context decides which instance is returned.
                /// </summary>
                private IItemsDataProvider ItemsDataProvider                      { get { return mCmdCtx.ItemsProvider(); } }
                private IItemPreviewsDataProvider  IItemPreviewsDataProvider              { get { return mCmdCtx.ItemPreviewsProvider(); } }
                private IItemAttributesDataProvider ItemAttributesDataProvider            { get { return mCmdCtx.ItemAttributesProvider(); } }
                private IItemFeedbackContextsDataProvider ItemFeedbackContextsDataProvider       { get { return mCmdCtx.ItemFeedbackContextsDataProvider(); } }
                private IItemVersionFeedbackContextsDataProvider ItemVersionFeedbackContextsDataProvider { get { return mCmdCtx.VersionFeedbackContextsDataProvider(); } }
                private IRootRepositoriesDataProvider RootRepositoriesDataProvider             { get { return mCmdCtx.RootRepositoriesProvider(); } }
                private IRepositoryAttributesDataProvider RrepositoryAttributesDataProvider         { get { return mCmdCtx.RepositoryAttributesProvider(); } }

                public ChangeRepositoryPathInWorkspaceAction(IWorkspaceCommandContext cmdCtx, ChangeRepositoryPathInWorkspaceActionParams prms)
                {
                        mCmdCtx = cmdCtx;
                        mParams = prms;
                }

                public void Execute()
                {
                        // Validation comes first so that a clash with an existing repository
                        // throws before any path has been rewritten.
                        PerformValidations();
                        ChangeRepositoryPath();
                        ChangeAttributePaths();
                        ChangeItemPaths();
                        ChangeFeedbackEntities();
                        AddWorkspaceEvents();
                }

                private void PerformValidations()
                {
                        // The only check is that no root repository already sits at the target
                        // path; whether the old path exists is not checked here.
                        if (RootRepositoriesDataProvider.ExistsWithPath(NewRepositoryPath))
                        {
                                throw new InvalidOperationException("Repository with this path already exists");
                        }
                }

                private void ChangeAttributePaths() { RrepositoryAttributesDataProvider.UpdateAttributesFullPaths(RepositoryPath, NewRepositoryPath); }

                private void ChangeRepositoryPath()
                {
                        // If no root repository is registered at the old path, this step does
                        // nothing, but the later steps still rewrite items, attributes and
                        // feedback for that path.
                        RepositoryEntity rootRepositoryEntity = RootRepositoriesDataProvider.FindByPath(RepositoryPath);
                        if (rootRepositoryEntity == null)
                        {
                                return;
                        }
                        rootRepositoryEntity.ChangeFullPath(NewRepositoryPath);
                        // After the root is moved, entries that FindSubrepositoriesOf returns for
                        // the new path are deleted. The moved root is excluded by ID, because it
                        // may match its own new path.
                        RepositoryEntity[] subrepositories = RootRepositoriesDataProvider.FindSubrepositoriesOf(NewRepositoryPath).Where(r => r.ID != rootRepositoryEntity.ID).ToArray();
                        if (subrepositories.IsNotEmpty())
                        {
                                RootRepositoriesDataProvider.Delete(subrepositories);
                        }
                }


                private void ChangeItemPaths()
                {
                        // Items are loaded with includeSubfolders, so items in nested folders of
                        // the old repository are moved too.
                        IEnumerable<ItemEntity> oldItems = ItemsDataProvider.FindItemsFromRepository(RepositoryPath, includeSubfolders: true, options: ItemLoadOptions.None);
                        if (oldItems.Any())
                        {
                                // Items already stored under the new path are indexed by encoded
                                // full path. ToDictionary throws an ArgumentException if two of
                                // them share the same FullPathEnc.
                                Dictionary<string, ItemEntity> allItems = ItemsDataProvider.FindItemsFromRepository(NewRepositoryPath, includeSubfolders: true, options: ItemLoadOptions.None).ToDictionary(i => i.FullPathEnc);
                                foreach (ItemEntity oldItem in oldItems)
                                {
                                        // ReplaceDirectory rebases the item's file path from the
                                        // old repository directory onto the new one.
                                        FilePath newPath     = oldItem.GetFilePath().ReplaceDirectory(RepositoryPath, NewRepositoryPath);
                                        ItemEntity newItem = null;
                                        // When nothing exists under the new path, the lookup is
                                        // skipped and newItem stays null, so the item is always
                                        // moved.
                                        if (allItems.Count > 0)
                                        {
                                                allItems.TryGetValue(newPath.FullPathEnc, out newItem);
                                        }
                                        // An item is renamed only when no item already exists at
                                        // its target path. Otherwise it keeps its old path.
                                        if (newItem == null)
                                        {
                                                oldItem.ChangePath(newPath);
                                        }
                                }
                        }
                        // Item attributes and previews are updated even when no items were found
                        // under the old path.
                        ItemAttributesDataProvider.UpdateAttributePathsFromRepository(RepositoryPath, NewRepositoryPath);
                        IItemPreviewsDataProvider.ReplaceDirectoryPath(RepositoryPath, NewRepositoryPath);
                }

                private void ChangeFeedbackEntities()
                {
                        // Feedback contexts for both items and item versions store directory
                        // paths, so both must be rewritten to match the new location.
                        ItemFeedbackContextsDataProvider.UpdateContextsDirectoryPaths(RepositoryPath, NewRepositoryPath);
                        ItemVersionFeedbackContextsDataProvider.UpdateContextsDirectoryPaths(RepositoryPath, NewRepositoryPath);
                }

                private void AddWorkspaceEvents()
                {
                        // The event carries plain full-path strings for the old and the new
                        // location.
                        mCmdCtx.AddEvent(new RepositoryFullPathChangedWorkspaceEvent(RepositoryPath.FullPath, NewRepositoryPath.FullPath));
                }
        }
}
