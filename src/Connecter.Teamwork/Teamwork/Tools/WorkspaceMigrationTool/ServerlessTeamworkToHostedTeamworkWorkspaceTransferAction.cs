namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Services;
    using Connecter.Teamwork.DataAccess;

    using sybelio.Diagnostics;
    using sybelio.IO;

    /// <summary>
    /// Transfers a serverless Teamwork workspace to a hosted Teamwork workspace.
    /// </summary>
    internal class ServerlessTeamworkToHostedTeamworkWorkspaceTransferAction : ToHostedTeamworkWorkspaceTransferActionBase
    {
        /// <summary>
        /// The source  serverless Teamwork workspace access data.
        /// </summary>
        private readonly TeamworkWorkspaceAccessData mSourceServerlessTeamworkWorkspaceAccessData;

        /// <summary>
        /// A value indicating whether the items have been transfered.
        /// </summary>
        private bool mHasTransferedItems;

        /// <summary>
        /// The encoded file paths of the source assets linked to assets the target already holds.
        /// </summary>
        private readonly HashSet<string> mLinkedItemsFullPathEnc = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerlessTeamworkToHostedTeamworkWorkspaceTransferAction"/> class.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="messageDialog">The message dialog.</param>
        /// <param name="folderBrowserDialog">The folder browser dialog.</param>
        /// <param name="sourceServerlessTeamworkWorkspaceAccessData">The source  serverless Teamwork workspace access data.</param>
        /// <param name="targetHostedTeamworkWorkspaceAccessData">The target hosted Teamwork workspace access data.</param>
        /// <param name="progress">The progress</param>
        /// <param name="entityBatchCount">The entity batch count.</param>
        public ServerlessTeamworkToHostedTeamworkWorkspaceTransferAction(
            IFileSystem fileSystem, 
            IMessageDialog messageDialog, 
            IFolderBrowserDialog folderBrowserDialog, 
            TeamworkWorkspaceAccessData sourceServerlessTeamworkWorkspaceAccessData,
            TeamworkWorkspaceAccessData targetHostedTeamworkWorkspaceAccessData, 
            IProgress<string> progress, 
            int entityBatchCount)
            : base(
                  fileSystem, 
                  messageDialog, 
                  folderBrowserDialog, 
                  (IFileSystemWorkspace)sourceServerlessTeamworkWorkspaceAccessData.Workspace, 
                  targetHostedTeamworkWorkspaceAccessData, 
                  progress, 
                  entityBatchCount)
        {
            mSourceServerlessTeamworkWorkspaceAccessData = sourceServerlessTeamworkWorkspaceAccessData;
        }

        /// <summary>
        /// Creates the source service provider.
        /// </summary>
        /// <returns>The source workspace service provider.</returns>
        protected override IWorkspaceServiceProvider CreateSourceServiceProvider()
        {
            // Reads the source with the color key routed to shared attributes, so color is read
            // from the shared store of the file-share workspace.
            var sourceAttributesRoute = AttributesRoute.Default.RouteToSharedAttributes(RepositoryAttributeKeys.Color);
            return new TeamworkWorkspaceServiceProvider(mSourceServerlessTeamworkWorkspaceAccessData, sourceAttributesRoute, false);
        }

        /// <summary>
        /// Transfers the repositories.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="sourceWorkspaceServiceProvider">The source workspace service provider.</param>
        protected override void TransferRepositories(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            Log.Info("Migration Tool: Entities batch count {0}", this.EntityBatchCount);
            var sourceRepositoriesToTransfer = GetSourceRepositoriesToTransfer(destinationWorkspaceCommandContext, sourceWorkspaceServiceProvider);
            // With no folders to copy, the folder attributes are skipped as well.
            if (sourceRepositoriesToTransfer.Count == 0)
            {
                AppendLineToMessage("No folders to transfer");
                return;
            }

            // Folders are saved before their attributes are copied, so the attributes are added
            // after the folders they belong to already exist in the target.
            TransferSourceRepositories(destinationWorkspaceCommandContext, sourceRepositoriesToTransfer);
            TransferRepositoryAttributes(destinationWorkspaceCommandContext, sourceWorkspaceServiceProvider);
        }

        /// <summary>
        /// Transfers the source repositories.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="sourceRepositoriesToTransfer">The source repositories to transfer.</param>
        private void TransferSourceRepositories(IWorkspaceCommandContext destinationWorkspaceCommandContext, IReadOnlyList<RepositoryEntity> sourceRepositoriesToTransfer)
        {
            var rootRepositoriesProvider = destinationWorkspaceCommandContext.RootRepositoriesProvider();

            AppendLineToMessage("Transfering {0} folders", sourceRepositoriesToTransfer.Count());

            foreach (var repositoryEntity in sourceRepositoriesToTransfer)
            {
                // Each folder is cloned so the entity added to the target is separate from the one
                // read from the source.
                rootRepositoriesProvider.Add(repositoryEntity.Clone());
            }

            Log.Info("Migration Tool: Transfering {0} repositories", sourceRepositoriesToTransfer.Count());

            // All folders go in one save, without batching.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        /// <summary>
        /// Transfers the repository attributes.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="sourceWorkspaceServiceProvider">The source workspace service provider.</param>
        private void TransferRepositoryAttributes(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            IEnumerable<RepositoryAttribute> localRepositoryAttributes = null;
            IEnumerable<RepositoryAttribute> sharedRepositoryAttributes = null;
            // The query fills both lists before the destination is touched; both are read through
            // the same query context.
            sourceWorkspaceServiceProvider.StartWorkspaceQuery(
                queryContext =>
                    {
                        localRepositoryAttributes = queryContext.GetDataProvider<ILocalRepositoryAttributesDataProvider>().GetAll();
                        sharedRepositoryAttributes = queryContext.GetDataProvider<ISharedRepositoryAttributesDataProvider>().GetAll();
                    });

            var destinationLocalRepositoryAttributesDataProvider = destinationWorkspaceCommandContext.GetDataProvider<ILocalRepositoryAttributesDataProvider>();
            var destinationSharedRepositoryAttributesDataProvider = destinationWorkspaceCommandContext.GetDataProvider<ISharedRepositoryAttributesDataProvider>();
            int entitiesTransferedCount = 0;

            // Count walks the sequence, so a lazily built source list is enumerated here and again
            // in the loops below.
            Log.Info("Migration Tool: Transfering {0} local repository attributes", localRepositoryAttributes.Count());
            Log.Info("Migration Tool: Transfering {0} shared repository attributes", sharedRepositoryAttributes.Count());

            foreach (var repositoryAttributeEntity in localRepositoryAttributes)
            {
                destinationLocalRepositoryAttributesDataProvider.Add(repositoryAttributeEntity.Clone());
                entitiesTransferedCount++;
                // Saves every EntityBatchCount added entities to keep each save bounded. With a
                // batch count of 500 and 1200 local attributes, saves happen after 500 and 1000,
                // and the final save below writes the last 200. A batch count of zero or less
                // saves after every entity.
                if (entitiesTransferedCount >= EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    entitiesTransferedCount = 0;
                }
            }

            // The counter is not reset between the local and shared loops, so a batch can hold
            // both kinds; with a batch count of 500, 300 local and 300 shared attributes give one
            // save after the 200th shared one.
            foreach (var repositoryAttributeEntity in sharedRepositoryAttributes)
            {
                destinationSharedRepositoryAttributesDataProvider.Add(repositoryAttributeEntity.Clone());
                entitiesTransferedCount++;
                if (entitiesTransferedCount >= EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    entitiesTransferedCount = 0;
                }
            }

            // Writes whatever is left in the last partial batch, which may be nothing when the
            // count ended on a batch boundary.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        /// <summary>
        /// Transfers the items.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="sourceWorkspaceServiceProvider">The source workspace service provider.</param>
        protected override void TransferItems(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            // Loads all source assets at once; an empty source ends the step before the target is
            // read.
            var sourceItems = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext => queryContext.ItemsProvider().GetAll(ItemLoadOptions.None));
            if (sourceItems.IsEmpty())
            {
                Log.Info("Migration Tool: no items to transfer");
                AppendLineToMessage("No assets to transfer");
                return;
            }

            var sourceItemsToTransfer = GetSourceItemsToTransfer(destinationWorkspaceCommandContext.ItemsProvider(), sourceItems);
            if (sourceItemsToTransfer.Any())
            {
                // This flag gates the item attribute step; if every source asset was matched in
                // the target, item attributes are skipped too.
                mHasTransferedItems = true;
                TransferSourceItems(destinationWorkspaceCommandContext, sourceItemsToTransfer);
            }
            else
            {
                mHasTransferedItems = false;
                Log.Info("Migration Tool: items already transfered");
                AppendLineToMessage("The assets are already transfered");
            }
        }

        /// <summary>
        /// Gets the source items to transfer.
        /// </summary>
        /// <param name="destinationItemsDataProvider">The destination items data provider.</param>
        /// <param name="sourceItems">The source items.</param>
        /// <returns>The items to transfer</returns>
        private IEnumerable<ItemEntity> GetSourceItemsToTransfer(IItemsDataProvider destinationItemsDataProvider, IEnumerable<ItemEntity> sourceItems)
        {
            IEnumerable<ItemEntity> itemsToTransfer;
            // ToDictionary throws if two destination assets share a file path, so the target must
            // hold at most one asset per path before a rerun; a duplicate stops the whole item
            // transfer here.
            var currentItemFilePathItemMap = destinationItemsDataProvider.GetAll(ItemLoadOptions.None).ToDictionary(i => i.GetFilePath());
            if (currentItemFilePathItemMap.Any())
            {
                var itemsToAdd = new List<ItemEntity>();
                foreach (var sourceItem in sourceItems)
                {
                    ItemEntity matchedItem = null;
                    if (currentItemFilePathItemMap.TryGetValue(sourceItem.GetFilePath(), out matchedItem))
                    {
                        // A source asset whose file path already exists in the target is linked to
                        // that existing asset instead of copied, so later steps that look up
                        // destination assets by source ID still find it. Add throws on a repeated
                        // source ID, so the source must not yield the same ID twice.
                        mSourceItemIDDestinationItemMap.Add(sourceItem.ID, matchedItem);
                        mLinkedItemsFullPathEnc.Add(sourceItem.FullPathEnc);
                    }
                    else
                    {
                        itemsToAdd.Add(sourceItem);
                    }
                }

                itemsToTransfer = itemsToAdd;
            }
            else
            {
                // When the target has no assets at all, every source asset is copied and no
                // matching is done.
                itemsToTransfer = sourceItems;
            }

            return itemsToTransfer;
        }

        /// <summary>
        /// Transfers the source items
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="sourceItemsToTransfer">The source items to transfer.</param>
        private void TransferSourceItems(IWorkspaceCommandContext destinationWorkspaceCommandContext, IEnumerable<ItemEntity> sourceItemsToTransfer)
        {
            // Count enumerates the sequence twice here and once more in the loop, which may be the
            // full source list when the target was empty.
            Log.Info("Migration Tool: Transfering {0} items", sourceItemsToTransfer.Count());
            AppendLineToMessage("Transfering {0} assets", sourceItemsToTransfer.Count());

            var destinationProvider = destinationWorkspaceCommandContext.ItemsProvider();
            int entitiesTransferedCount = 0;
            foreach (var sourceItem in sourceItemsToTransfer)
            {
                ItemEntity destinationItem = sourceItem.Clone();
                // The clone is recorded against the source ID before it is saved, so the map holds
                // every copied asset as well as every linked one.
                mSourceItemIDDestinationItemMap.Add(sourceItem.ID, destinationItem);
                destinationProvider.Add(destinationItem);
                entitiesTransferedCount++;
                if (entitiesTransferedCount >= EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    entitiesTransferedCount = 0;
                }
            }

            // Writes the last partial batch of assets so the attribute step that follows sees
            // every copied asset.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        /// <summary>
        /// Transfers the item attributes.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="sourceWorkspaceServiceProvider">The source workspace service provider.</param>
        protected override void TransferItemAttributes(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            // Skipped when TransferItems found nothing new to copy or never got past an empty
            // source, since the flag keeps its default of false.
            if (!mHasTransferedItems)
            {
                return;
            }

            var destinationItemAttributesDataProvider = destinationWorkspaceCommandContext.GetDataProvider<IItemAttributesDataProvider>();
            var itemAttributes = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryContext => queryContext.GetDataProvider<IReadOnlyItemAttributesDataProvider>().GetAll());

            Log.Info("Migration Tool: Transfering {0} item attributes", itemAttributes.Count());

            int entitiesTransferedCount = 0;
            foreach (var itemAttributeEntity in itemAttributes)
            {
                // Assets linked rather than copied already have their attributes in the target.
                if (mLinkedItemsFullPathEnc.Contains(itemAttributeEntity.FullPathEnc))
                {
                    continue;
                }

                destinationItemAttributesDataProvider.Add(itemAttributeEntity.Clone());
                entitiesTransferedCount++;
                if (entitiesTransferedCount >= EntityBatchCount)
                {
                    destinationWorkspaceCommandContext.SaveChanges();
                    entitiesTransferedCount = 0;
                }
            }

            // Writes the last partial batch of item attributes.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        /// <summary>
        /// Adds the tag ordering priority attributes from entities.
        /// </summary>
        /// <param name="destinationWorkspaceCommandContext">The destination workspace command context.</param>
        /// <param name="destinationTagAttributesDataProvider">The destination tag attributes data provider.</param>
        protected override void AddTagOrderingPriorityAttributeFromEntities(IWorkspaceCommandContext destinationWorkspaceCommandContext, ITagAttributesDataProvider destinationTagAttributesDataProvider)
        {
        }
    }
}
