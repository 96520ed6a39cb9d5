/*
 * Copies a personal workspace into a serverless teamwork workspace. OnExecute opens a teamwork
 * service provider and a personal one, then runs every transfer step inside a single teamwork
 * workspace command, in a fixed order that ends with tags. Previews get their own override here.
 * Each source preview is added to the destination and attached to the matching destination item.
 * Images kept inside the personal workspace are pointed at their full-size file.
 */
using System;
using System.IO;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Personal;
using Connecter.Personal.DataAccess;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    internal class PersonalToServerlessTeamworkWorkspaceTransferAction : TransferWorkspaceActionBase
    {
        #region Fields
        private readonly IPersonalWorkspace mPersonalWorkspace;
        private readonly TeamworkWorkspaceAccessData mTeamworkWorkspaceAccessData;
        #endregion

        #region Constructor

        public PersonalToServerlessTeamworkWorkspaceTransferAction(IPersonalWorkspace personalWorkspace, TeamworkWorkspaceAccessData teamworkWorkspaceAccessData,
            IProgress<string> progress, int entityBatchCount)
            : base(personalWorkspace, progress, entityBatchCount)
        {
            mPersonalWorkspace = personalWorkspace;
            mTeamworkWorkspaceAccessData = teamworkWorkspaceAccessData;
        }
        #endregion

        #region Methods

        protected override void OnExecute()
        {
            // The default attribute route, with the repository Color key routed to shared
            // attributes, is handed to the teamwork provider.
            var dataRoute = AttributesRoute.Default.RouteToSharedAttributes(RepositoryAttributeKeys.Color);
            using (var teamworkWorkspaceServiceProvider = new TeamworkWorkspaceServiceProvider(mTeamworkWorkspaceAccessData, dataRoute, false))
            using (var personalWorkspaceServiceProvider = new PersonalWorkspaceServiceProvider(mPersonalWorkspace))
            {
                // All steps share one command context. TransferItemPreviews resolves each
                // preview's owner through mSourceItemIDDestinationItemMap, so it runs after the
                // item steps.
                teamworkWorkspaceServiceProvider.StartWorkspaceCommand(teamworkWorkspaceCommandContext =>
                {
                    TransferRepositories(teamworkWorkspaceCommandContext, personalWorkspaceServiceProvider);
                    TransferItems(teamworkWorkspaceCommandContext, personalWorkspaceServiceProvider);
                    TransferItemAttributes(teamworkWorkspaceCommandContext, personalWorkspaceServiceProvider);
                    TransferItemPreviews(teamworkWorkspaceCommandContext, personalWorkspaceServiceProvider);
                    TransferTags(teamworkWorkspaceCommandContext, personalWorkspaceServiceProvider);
                });
            }
        }

        protected override void TransferItemPreviews(IWorkspaceCommandContext destinationCommandContext, IWorkspaceServiceProvider sourceServiceProvider)
        {
            var teamworkItemPreviewsDataProvider = destinationCommandContext.GetDataProvider<IItemPreviewsDataProvider>();

            // Reads every source preview in one query and groups them by owning item ID, so an
            // item with three previews gives one key with a list of three.
            var personalWorkspacePreviewsByItemId = sourceServiceProvider
                .StartWorkspaceQuery(queryContext => queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>().GetAll())
                .ToDictionaryOfList(p => p.Item.ID);
            var batchCount = 0;
            // This is the personal workspace's full-size directory, which is joined with each
            // preview's LocalFileNameEnc below.
            var fullsizeSubfolderFullPath = mPersonalWorkspace.FullSizePreviewsDirectoryPath.FullPath;

            foreach (var kvp in personalWorkspacePreviewsByItemId)
            {
                var itemId = kvp.Key;
                var previews = kvp.Value;
                ItemEntity teamworkItem = null;
                // Previews whose item has no entry in the map are skipped and not counted.
                if (mSourceItemIDDestinationItemMap.TryGetValue(itemId, out teamworkItem))
                {
                    foreach (var personalWorkspacePreview in previews)
                    {
                        var previewData = new PreviewData(personalWorkspacePreview.GetFilePath(), personalWorkspacePreview.Width, personalWorkspacePreview.Height);

                        // Every preview gets its full-size copy stored in the destination
                        // workspace, whether or not its image is stored inside the workspace.
                        var imageStorageMode = ImageStorageMode.StoreFullSizePreview;
                        if (personalWorkspacePreview.IsImageStoredInWorkspace())
                        {
                            // For an image kept inside the personal workspace, the alternative
                            // path is the full-size folder joined with the preview's
                            // LocalFileNameEnc.
                            previewData.AlternativeImageFilePath = FilePath.Create(Path.Combine(fullsizeSubfolderFullPath, personalWorkspacePreview.LocalFileNameEnc));
                        }

                        var teamworkPreview = teamworkItemPreviewsDataProvider.Add(previewData, imageStorageMode);
                        teamworkItem.AddPreview(teamworkPreview, CustomPreviewInsertPosition.Last);
                    }
                    // This counts only previews that were actually added. It feeds the message and
                    // does not trigger intermediate saves.
                    batchCount += previews.Count;
                }

            }
            AppendLineToMessage("Transfering {0} previews", batchCount);
            // One SaveChanges after the loop persists all added previews and item links together.
            destinationCommandContext.SaveChanges();
        }
        #endregion
    }
}
