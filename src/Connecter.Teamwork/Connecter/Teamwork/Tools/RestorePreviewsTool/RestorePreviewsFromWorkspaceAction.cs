/*
 * Restores preview images that a hosted teamwork workspace refers to but that are missing from
 * disk, by copying them from a source workspace into a folder the user picks. ExecuteAsync first
 * asks for the destination folder and then runs FindAndRelocatePreviews, which opens the source
 * and target workspaces. Inside one target command, FindMissingPreviews pairs each target item
 * with the source item that has the same file path and collects the missing previews into
 * mPreviewsToRelocate. ExtractAndRelocateMissingPreviews then copies those files and repoints the
 * target previews. Progress and the final state go through the shared BackgroundProcessReporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter;
using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Personal;
using Connecter.Personal.DataAccess;
using Connecter.Services;
using Connecter.Teamwork.DataAccess;
using sybelio.IO;

namespace Connecter.Teamwork.Tools.RestorePreviewsTool
{
    internal class RestorePreviewsFromWorkspaceAction
    {
        /// <summary>
        /// Number of successful copies made before the target changes are saved. At 1, every copied
        /// preview is saved on its own.
        /// </summary>
        private const int BatchCount = 1;
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;
        private readonly TeamworkWorkspaceAccessData mTargetHostedWorkspaceAccessData;
        private readonly IFileSystemWorkspace mSourceWorkspace;
        private readonly TeamworkWorkspaceAccessData mSourceServerlessTeamworkWorkspaceAccessData;
        /// <summary>
        /// Filled by FindMissingPreviews and read by ExtractAndRelocateMissingPreviews. Both run
        /// inside the same target command, so this list carries the state between them.
        /// </summary>
        private readonly List<PreviewToRelocateData> mPreviewsToRelocate = new List<PreviewToRelocateData>();
        /// <summary>
        /// Set only by AskUserForPreviewsFolderAsync, so ExecuteAsync must have run the prompt
        /// before any relocation uses it.
        /// </summary>
        private DirectoryPath mDestinationDirectoryPath;

        public RestorePreviewsFromWorkspaceAction(IFileSystem fileSystem, IMessageDialog messageDialog, IFolderBrowserDialog folderBrowserDialog, BackgroundProcessReporter backgroundProcessReporter, TeamworkWorkspaceAccessData targetHostedWorkspaceAccessData, IFileSystemWorkspace sourceWorkspace, TeamworkWorkspaceAccessData sourceServerlessTeamworkAccessConfiguration)
        {
            this.mFileSystem = fileSystem;
            this.mMessageDialog = messageDialog;
            this.mSourceWorkspace = sourceWorkspace;
            this.mFolderBrowserDialog = folderBrowserDialog;
            this.mBackgroundProcessReporter = backgroundProcessReporter;
            this.mTargetHostedWorkspaceAccessData = targetHostedWorkspaceAccessData;
            this.mSourceServerlessTeamworkWorkspaceAccessData = sourceServerlessTeamworkAccessConfiguration;
        }

        public async Task<ActionResult> ExecuteAsync()
        {
            // The reporter is left untouched until the user has confirmed a folder. A cancel goes
            // straight to Finished without ever showing Running.
            var shouldContinue = await AskUserForPreviewsFolderAsync().ConfigureAwait(false);
            if(shouldContinue)
            {
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
                try
                {
                    FindAndRelocatePreviews();
                    mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;
                }
                catch(Exception)
                {
                    mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
                    throw;
                }
                return ActionResult.Success;
            }
            else
            {
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Finished;
                return ActionResult.Canceled;
            }
        }

        private async Task<bool> AskUserForPreviewsFolderAsync()
        {
            var useDesktopFolderForPreviews = await mMessageDialog.ShowQuestionAsync(
                "Select a folder accessbile to all users where previews will be stored", 
                "OK", 
                "Exit", 
                false, 
                "Cancel").ConfigureAwait(false);
            // Only a Yes result goes on to the folder browser. Any other result, including the
            // cancel option, ends the action as Canceled.
            if(useDesktopFolderForPreviews == MessageDialogResult.Yes)
            {
                mDestinationDirectoryPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder").ConfigureAwait(false);
                // A browse that returns a null or empty path counts as a cancel.
                return mDestinationDirectoryPath.IsNotNullOrEmpty();
            }
            else
            {
                return false;
            }
        }

        private void FindAndRelocatePreviews()
        {
            // The target provider, and a teamwork source provider, are both built with the Color
            // repository attribute routed to shared attributes.
            var repositoryAttributeKeys = AttributesRoute.Default.RouteToSharedAttributes(RepositoryAttributeKeys.Color);
            using(var srcWorkspaceServiceProvider = CreateSourceServiceProvider())
            using(var destWorkspaceServiceProvider = new TeamworkWorkspaceServiceProvider(mTargetHostedWorkspaceAccessData, repositoryAttributeKeys))
            {
                // Discovery and relocation share one target command context. The preview entities
                // collected here are the same objects that are later changed and saved through
                // destCmdCtx.
                destWorkspaceServiceProvider.StartWorkspaceCommand(destCmdCtx =>
                {
                    FindMissingPreviews(srcWorkspaceServiceProvider, destCmdCtx);
                    if(mPreviewsToRelocate.Any())
                    {
                        ExtractAndRelocateMissingPreviews(destCmdCtx);
                    }
                });
            }
        }

        private void FindMissingPreviews(IWorkspaceServiceProvider sourceWorkspaceServiceProvider, IWorkspaceCommandContext destCmdCtx)
        {
            mBackgroundProcessReporter.UpdateMessageWithDelay("Discovering missing previews...");
            var sourceItems = sourceWorkspaceServiceProvider.StartWorkspaceQuery(queryCtx => queryCtx.GetDataProvider<IReadOnlyItemsDataProvider>().GetAll(ItemLoadOptions.None));
            // Source items are keyed by file path. ToDictionary throws if two source items share a
            // path, and that throw ends the run as Errored.
            var sourceitemsMap = sourceItems.ToDictionary(e => e.GetFilePath());
            // Target items with no previews are skipped, since they have nothing to restore.
            var destitemsEntities = destCmdCtx.GetDataProvider<IItemsDataProvider>().GetAll(ItemLoadOptions.None).Where(i => i.Previews.Count > 0);
            foreach(var itemToCheck in destitemsEntities)
            {
                ItemEntity matchingSourceItem=null;
                // A target item with no source item at the same file path is ignored.
                if (sourceitemsMap.TryGetValue(itemToCheck.GetFilePath(), out matchingSourceItem))
                {
                    FindMissingPreviewsForItem(itemToCheck, matchingSourceItem);
                }

            }
            mBackgroundProcessReporter.UpdateMessageWithDelay("Discovered {0} missing previews", mPreviewsToRelocate.Count);
        }

        private void FindMissingPreviewsForItem(ItemEntity itemToCheck, ItemEntity matchingSourceItem)
        {
            foreach(var previewToCheck in itemToCheck.Previews)
            {
                // Previews whose image is stored inside the workspace are not checked. Only
                // previews that point to an external file can be missing from disk.
                if (!previewToCheck.IsImageStoredInWorkspace())
                {
                    var previewToCheckFilePath = previewToCheck.GetFilePath();
                    if (!mFileSystem.FileExists(previewToCheckFilePath))
                    {
                        // The source preview must have the same file path as the missing one. The
                        // first match is used, and a missing match leaves the preview unrestored.
                        var sourcePreview = matchingSourceItem.Previews.FirstOrDefault(p => p.GetFilePath() == previewToCheckFilePath);
                        if (sourcePreview != null)
                        {
                            mPreviewsToRelocate.Add(new PreviewToRelocateData(previewToCheck, sourcePreview));
                        }
                    }
                }
            }
        }

        private void ExtractAndRelocateMissingPreviews(IWorkspaceCommandContext destCmdCtx)
        {
            mFileSystem.CreateDirectoryIfNotExists(mDestinationDirectoryPath);
            var sourceWorkspaceFullSizePreviewDirectoryPath = mSourceWorkspace.FullSizePreviewsDirectoryPath;
            int currentBatchCount = 0;
            int restoredPreviewsCount = 0;
            foreach(var previewToRelocateData in this.mPreviewsToRelocate)
            {
                var sourcePreview = previewToRelocateData.SourcePreview;
                var previewToRelocate = previewToRelocateData.PreviewToRelocate;
                // A source preview without a local file name has no file in the source's full-size
                // previews directory to copy, so it is skipped.
                if(sourcePreview.LocalFileNameEnc.IsNotNullOrEmpty())
                {
                    var sourcePreviewLocalFilePath = sourceWorkspaceFullSizePreviewDirectoryPath.GetFilePath(sourcePreview.LocalFileNameEnc);
                    // The copy keeps the source's local file name. For example, a preview named
                    // abc.jpg lands as abc.jpg directly under the chosen folder.
                    var destinationPreviewLocalFilePath = mDestinationDirectoryPath.GetFilePath(sourcePreview.LocalFileNameEnc);
                    if(mFileSystem.CopyFile(sourcePreviewLocalFilePath, destinationPreviewLocalFilePath))
                    {
                        // The target preview is repointed only after a successful copy, so it
                        // never refers to a file that was not written.
                        previewToRelocate.ChangeOriginalPath(destinationPreviewLocalFilePath);
                        currentBatchCount++;
                        // With BatchCount 1, each successful copy saves at once. After the third
                        // of ten it reports "Relocated 3 previews from 10".
                        if(currentBatchCount >= BatchCount)
                        {
                            destCmdCtx.SaveChanges();
                            restoredPreviewsCount += currentBatchCount;
                            currentBatchCount = 0;
                            mBackgroundProcessReporter.UpdateMessageWithDelay("Relocated {0} previews from {1}", restoredPreviewsCount, mPreviewsToRelocate.Count);
                        }
                    }
                }
            }
            // Saves whatever is left below BatchCount. The reported count only includes batches
            // that were saved inside the loop.
            destCmdCtx.SaveChanges();
            mBackgroundProcessReporter.UpdateMessageWithDelay("Finished. Relocated {0} previews from {1}", restoredPreviewsCount, mPreviewsToRelocate.Count);
        }

        private IWorkspaceServiceProvider CreateSourceServiceProvider()
        {
            // A personal workspace gets its own provider. Any other source is opened as a
            // serverless teamwork workspace, using the access data passed to the constructor.
            if(this.mSourceWorkspace is IPersonalWorkspace)
            {
                return new PersonalWorkspaceServiceProvider((IPersonalWorkspace)this.mSourceWorkspace);
            }
            else
            {
                var repositoryAttributeKeys = AttributesRoute.Default.RouteToSharedAttributes(RepositoryAttributeKeys.Color);
                return new TeamworkWorkspaceServiceProvider(
                    this.mSourceServerlessTeamworkWorkspaceAccessData,
                    repositoryAttributeKeys
                    );
            }
        }
    }
}
