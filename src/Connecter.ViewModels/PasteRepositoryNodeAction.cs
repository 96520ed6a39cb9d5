/*
 * Pastes clipboard contents into the repository that a tree node represents. Execute reads the
 * preferred drop effect and the file drop list from ClipboardService, then hands both to
 * ExecutePaste. ExecutePaste pastes loose files first and then directories as repositories. Each
 * of the two paste steps marks the node busy while it runs and clears the flag in a finally block.
 * Both steps use the same copy/move service, with the node's repository directory as the target.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using sybelio.Diagnostics;
using Connecter.Model;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Bound to a single node; the node and the service are fixed at construction.
    /// </summary>
    internal class PasteRepositoryNodeAction
    {
        private readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;
        private readonly RepositoriesTreeNodeViewModel mNode;

        public PasteRepositoryNodeAction(RepositoriesTreeNodeViewModel node,
                                         ICopyMoveFilesApplicationService copyMoveFilesApplicationService)
        {
            this.mNode = node;
            this.mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
        }
        
        /// <summary>
        /// Returns false only when no preferred drop effect can be read; a missing drop list or a
        /// caught exception still yields true. ExecutePaste is async void, so this returns as soon
        /// as its first await yields, and true does not mean the paste has finished.
        /// </summary>
        public bool Execute()
        {
            try
            {
                var effects = ClipboardService.TryExtractPreferredDropEffect(out var extractedEffect);
                if (!effects)
                    return false;

                if (ClipboardService.TryGetFilesDropList(out IDropList dropList))
                    ExecutePaste(dropList, extractedEffect);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while executing paste command");
            }
            
            return true;
        }

        /// <summary>
        /// Files and directories are handled in sequence, so the directory paste starts only after
        /// the file paste completes.
        /// </summary>
        private async void ExecutePaste(IDropList dropList, DragDropEffects effects)
        {
            if (dropList.ContainsFiles)
                await PasteFilesAsync(dropList.FilePaths, effects).ConfigureAwait(false);

            if (dropList.ContainsDirectories)
                await PasteRepositoriesAsync(dropList.Directories, effects).ConfigureAwait(false);
        }

        private async Task PasteFilesAsync(IEnumerable<FilePath> filePaths, DragDropEffects effects)
        {
            this.mNode.SetIsBusy(true);
            try
            {
                try
                {
                    // Any effect that contains the Move flag moves the items. For example,
                    // Copy|Move moves, while Copy alone copies.
                    var options = effects.HasFlag(DragDropEffects.Move)
                        ? CopyMoveOptions.MoveWithDefaultOptions
                        : CopyMoveOptions.CopyWithDefaultOptions;
                    
                    await this.mCopyMoveFilesApplicationService
                        .CopyOrMoveItemsToRepositoryAsync(this.mNode.Repository.DirectoryPath,
                                                          filePaths,
                                                          options)
                        .ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while executing paste command");
                }
            }
            finally
            {
                // Runs even after a logged failure, so a failed paste does not leave the node
                // marked busy.
                this.mNode.SetIsBusy(false);
            }
        }
        
        private async Task PasteRepositoriesAsync(IEnumerable<DirectoryPath> filesDropList, DragDropEffects effects)
        {
            this.mNode.SetIsBusy(true);
            try
            {
                try
                {
                    // Same rule as for files, using the repository option set instead.
                    var options = effects.HasFlag(DragDropEffects.Move)
                        ? CopyMoveRepositoryOptions.MoveWithDefaultOptions
                        : CopyMoveRepositoryOptions.CopyWithDefaultOptions;
                    
                    await this.mCopyMoveFilesApplicationService.CopyOrMoveMultipleRepositoriesToNewParentAsync(this.mNode.Repository.DirectoryPath,
                                                                                                                filesDropList,
                                                                                                                options)
                                                               .ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while executing paste command");
                }
            }
            finally
            {
                this.mNode.SetIsBusy(false);
            }
        }
    }
}
