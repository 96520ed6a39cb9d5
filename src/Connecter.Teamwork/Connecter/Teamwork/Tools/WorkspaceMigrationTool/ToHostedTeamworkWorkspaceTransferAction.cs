/*
 * Base for transfers into a hosted teamwork workspace, where subclasses only supply the source
 * service provider. Before execution it marks the source workspace with the target's GUID and
 * refuses any later transfer to a different target. Execution runs all transfer steps in one
 * teamwork command. Previews are added as links to their original files, and any whose file cannot
 * be found are collected. The last step asks the user for a shared folder, copies those previews
 * there from the source workspace's full-size folder, and repoints the destination previews.
 */
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    internal abstract class ToHostedTeamworkWorkspaceTransferActionBase : TransferWorkspaceActionBase
    {
        #region Fields
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly TeamworkWorkspaceAccessData mTargetHostedWorkspaceAccessData;
        /// <summary>
        /// TransferItemPreviews fills this list and RelinkMissingPreviews reads it during the same
        /// execution; entries are never removed.
        /// </summary>
        private readonly List<MissingPreviewData> mMissingPreviews;
        #endregion

        #region Properties
        /// <summary>
        /// Casts the access data's workspace to the hosted type, and throws if it is another
        /// workspace type.
        /// </summary>
        private IHostedTeamworkWorkspace TargetkWorkspace
        {
            get { return (IHostedTeamworkWorkspace)mTargetHostedWorkspaceAccessData.Workspace; }
        }
        #endregion

        #region Constructor

        protected ToHostedTeamworkWorkspaceTransferActionBase(IFileSystem fileSystem, IMessageDialog messageDialog, IFolderBrowserDialog folderBrowserDialog,
            IFileSystemWorkspace sourceWorkspace, TeamworkWorkspaceAccessData targetHostedWorkspaceAccessData, IProgress<string> progress,
            int entityBatchCount)
            : base(sourceWorkspace, progress, entityBatchCount)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mFolderBrowserDialog = folderBrowserDialog;
            mTargetHostedWorkspaceAccessData = targetHostedWorkspaceAccessData;
            mMissingPreviews = new List<MissingPreviewData>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called once per execution; the returned provider is disposed when OnExecute ends.
        /// </summary>
        protected abstract IWorkspaceServiceProvider CreateSourceServiceProvider();

        protected override void OnBeginExecution()
        {
            // The base step runs first; the check below then reads the source workspace's shared
            // settings.
            base.OnBeginExecution();

            //Check if the workspace has been NOT exported to another teamwork workspace
            var targetWorkspaceGuidStr = mSourceWorkspace.SharedSettingsProvider.TryGetStringValue((ushort)WorkspaceSettingKeys.TeamworkExportedTargetGuid);
            // A stored GUID means an earlier transfer was already started from this workspace.
            if (targetWorkspaceGuidStr.IsNotNullOrEmpty())
            {
                var targetWorkspaceGuid = targetWorkspaceGuidStr.ToGuid();

                //We allow ONLY the export to the same workspace
                if (targetWorkspaceGuid != TargetkWorkspace.Guid)
                {
                    // Only a different target is refused. Running again against the same target
                    // GUID passes the check.
                    throw new UserException(
                        "This workspace has already been migrated to a server worksapce.\n\n" +
                        "You cannot migrate it again");
                }
            }
            else
            {
                // The mark is written before any data is moved, so a transfer that fails later
                // still binds this workspace to this target.
                mSourceWorkspace.SharedSettingsProvider.SetGuidValue((ushort)WorkspaceSettingKeys.TeamworkExportedTargetGuid, TargetkWorkspace.Guid);
            }

        }

        protected override void OnExecute()
        {
            // The default route with the Color repository attribute key routed to shared
            // attributes, as in the serverless transfer.
            var dataRoute = AttributesRoute.Default.RouteToSharedAttributes(RepositoryAttributeKeys.Color);
            using (var sourceWorkspaceServiceProvider = CreateSourceServiceProvider())
            using (var destinationWorkspaceServiceProvider = new TeamworkWorkspaceServiceProvider(mTargetHostedWorkspaceAccessData, dataRoute, false))
            {
                // Order matters here. Previews come after items and their attributes, and
                // RelinkMissingPreviews comes last because it works on the previews collected by
                // TransferItemPreviews.
                destinationWorkspaceServiceProvider.StartWorkspaceCommand(teamworkWorkspaceCommandContext =>
                    {
                        TransferRepositories(teamworkWorkspaceCommandContext, sourceWorkspaceServiceProvider);
                        TransferItems(teamworkWorkspaceCommandContext, sourceWorkspaceServiceProvider);
                        TransferItemAttributes(teamworkWorkspaceCommandContext, sourceWorkspaceServiceProvider);
                        TransferItemPreviews(teamworkWorkspaceCommandContext, sourceWorkspaceServiceProvider);
                        TransferTags(teamworkWorkspaceCommandContext, sourceWorkspaceServiceProvider);
                        RelinkMissingPreviews(teamworkWorkspaceCommandContext);
                    });
            }
        }

        /// <summary>
        /// For each mapped destination item, previews are either linked as new or, if the item
        /// already has previews, only checked for missing files.
        /// </summary>
        protected override void TransferItemPreviews(IWorkspaceCommandContext destinationWorkspaceCommandContext, IWorkspaceServiceProvider sourceWorkspaceServiceProvider)
        {
            var destPreviewsDataProvider = destinationWorkspaceCommandContext.GetDataProvider<IItemPreviewsDataProvider>();

            var sourcePreviewsGroupedByItemId = sourceWorkspaceServiceProvider
                .StartWorkspaceQuery(queryContext => queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>().GetAll())
                .ToDictionaryOfList(p => p.Item.ID);
            var batchCount = 0;
            // The message counts every source preview, including those of items that have no
            // destination entry and are later skipped.
            AppendLineToMessage("Transfering {0} previews", sourcePreviewsGroupedByItemId.Values.SelectMany(i => i).Count());

            foreach (var kvp in sourcePreviewsGroupedByItemId)
            {
                var itemId = kvp.Key;
                var previews = kvp.Value;
                ItemEntity destinationItemEntity = null;
                if (mSourceItemIDDestinationItemMap.TryGetValue(itemId, out destinationItemEntity))
                {
                    //The destination item already has some previews
                    //We only need to relink the missing ones
                    if (destinationItemEntity.Previews.Count > 0)
                    {
                        foreach (var destPreview in destinationItemEntity.Previews)
                        {
                            // Source and destination previews are matched by file path; a
                            // destination preview with no source match is ignored.
                            var sourcePreview = previews.FirstOrDefault(p => p.GetFilePath() == destPreview.GetFilePath());

                            //Preview without original because the user was supposed to copy them manually NOT KNWOING
                            //that Connecter requires originals on the server
                            if (sourcePreview != null && !mFileSystem.FileExists(destPreview.GetFullPath())) //preview not found on the server
                            {
                                // A pair is recorded only when a matching source exists and the
                                // destination's full path is absent from the file system.
                                mMissingPreviews.Add(new MissingPreviewData(sourcePreview, destPreview));
                            }
                        }
                        // Items that already had previews add none and do not count toward the
                        // batch.
                        continue;
                    }

                    foreach (var srcPreviewToAdd in previews)
                    {
                        var previewData = new PreviewData(srcPreviewToAdd.GetFilePath(), srcPreviewToAdd.Width, srcPreviewToAdd.Height);
                        // With LinkOnly, the destination preview refers to the original file path
                        // rather than storing an image copy.
                        var destPreview = destPreviewsDataProvider.Add(previewData, ImageStorageMode.LinkOnly);
                        destinationItemEntity.AddPreview(destPreview, CustomPreviewInsertPosition.Last);

                        //Preview without original because the user was supposed to copy them manually NOT KNWOING
                        //that Connecter requires originals on the server
                        if (!mFileSystem.FileExists(previewData.PreviewPath))
                        {
                            // The path is checked right after linking, and a missing file queues
                            // the pair for relocation.
                            mMissingPreviews.Add(new MissingPreviewData(srcPreviewToAdd, destPreview));
                        }
                    }

                    batchCount += previews.Count;
                    // The batch is checked per item, so it can overshoot. With EntityBatchCount
                    // 100 and items of 60 and 50 previews, the save happens at 110 and the count
                    // resets to 0.
                    if (batchCount >= EntityBatchCount)
                    {
                        destinationWorkspaceCommandContext.SaveChanges();
                        batchCount = 0;
                    }
                }



            }
            // Saves whatever remains since the last batch save.
            destinationWorkspaceCommandContext.SaveChanges();
        }

        private void RelinkMissingPreviews(IWorkspaceCommandContext teamworkWorkspaceCommandContext)
        {
            // Nothing is asked when no preview was recorded as missing.
            if (!mMissingPreviews.Any())
            {
                return;
            }

            // Result blocks the executing thread until the user answers, and no Cancel button is
            // shown.
            var messageResult = mMessageDialog.ShowQuestionAsync("Some previews were not found in their original location.\n\n" +
                                                                 "Do you want Connecter to extract them to a folder\n" +
                                                                 "accessbile to all users?",
                                                                 yesButtonCaption: "Yes",
                                                                 noButtonCaption: "No",
                                                                 showCancel: false,
                                                                 cancelButtonCaption: "Cancel")
                                        .Result;

            if (messageResult == MessageDialogResult.Yes)
            {
                var dialogOptions = new FolderBrowserDialogOptions("Select folder");
                var previewsExtracted = false;
                // The folder picker is also waited on synchronously.
                var folderBrowserResult = mFolderBrowserDialog.ShowDialogAsync(dialogOptions).Result;
                if (folderBrowserResult.UserChoice == DialogUserChoice.OK)
                {
                    var previewsDestDirectoryPath = folderBrowserResult.DirectoryPath;
                    // Pressing OK with an empty path counts as not extracted.
                    if (!previewsDestDirectoryPath.IsNullOrEmpty())
                    {
                        ExtractAndRelocateMissingPreviews(teamworkWorkspaceCommandContext, previewsDestDirectoryPath);
                        previewsExtracted = true;
                    }
                }

                // Declining the folder picker or choosing no folder ends in this notice; answering
                // No to the first question ends without it.
                if (!previewsExtracted)
                {
                    mMessageDialog.ShowInfoAsync("The previews were not relocated.\nThey will be missing").Wait();
                }
            }
        }

        /// <summary>
        /// Copies each missing preview from the source workspace's full-size folder into the chosen
        /// folder, then points the destination preview at the copy.
        /// </summary>
        private void ExtractAndRelocateMissingPreviews(IWorkspaceCommandContext destinationWorkspaceCommandContext, DirectoryPath previewsDestDirectoryPath)
        {
            // Creates the chosen folder when it does not exist yet.
            mFileSystem.CreateDirectoryIfNotExists(previewsDestDirectoryPath);

            var sourceWorkspaceFullsizeDirPath = mSourceWorkspace.FullSizePreviewsDirectoryPath;
            foreach (var missingData in mMissingPreviews)
            {
                var sourcePreview = missingData.SourceEntity;
                // Previews without a LocalFileNameEnc have no file in the full-size folder and are
                // left unchanged.
                if (sourcePreview.LocalFileNameEnc.IsNotNullOrEmpty())
                {
                    // The copy keeps the same file name it has in the source full-size folder.
                    var destPreviewFilePath = previewsDestDirectoryPath.GetFilePath(sourcePreview.LocalFileNameEnc);
                    var sourcePreviewFilePath = sourceWorkspaceFullsizeDirPath.GetFilePath(sourcePreview.LocalFileNameEnc);
                    // The destination path changes only when the source file exists and CopyFile
                    // reports success; otherwise the preview keeps its missing path.
                    if (mFileSystem.FileExists(sourcePreviewFilePath) && mFileSystem.CopyFile(sourcePreviewFilePath, destPreviewFilePath))
                    {
                        missingData.DestinationEntity.ChangeOriginalPath(destPreviewFilePath);
                    }
                }
            }

            // One save persists all changed original paths.
            destinationWorkspaceCommandContext.SaveChanges();
        }
        #endregion
    }

    /// <summary>
    /// Pairs a source preview with the destination preview created or matched for it, so the source
    /// file can be found when the destination path is repointed.
    /// </summary>
    internal class MissingPreviewData
    {
        #region Fields
        public readonly PreviewEntity SourceEntity;
        public readonly PreviewEntity DestinationEntity;
        #endregion

        #region Constructor

        public MissingPreviewData(PreviewEntity sourceEntity, PreviewEntity destinationEntity)
        {
            SourceEntity = sourceEntity;
            DestinationEntity = destinationEntity;
        }
        #endregion

    }
}
