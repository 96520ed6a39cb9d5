/*
 * Pastes folders from the clipboard's file drop list into the directory of a target repository
 * node. The clipboard's preferred drop effect decides whether the folders are moved or copied, and
 * the confirmation prompt is turned off. While the paste runs, the target node is marked busy. Any
 * failure ends up in the log rather than reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.UI;
using sybelio.Diagnostics;

using System.Windows;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
    internal class PasteFoldersFromClipboardMenuAction 
    {
        private readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;
        /// <summary>
        /// The target node supplies both the destination directory and the busy indicator.
        /// </summary>
        private readonly IRepositoryTreeNodeView mTarget;

        public PasteFoldersFromClipboardMenuAction( ICopyMoveFilesApplicationService copyMoveFilesApplicationService, IRepositoryTreeNodeView target )
        {
            mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
            mTarget = target;
        }
        
        public async Task ExecuteAsync()
        {
            try
            {
                var effects = DragDropEffects.None;
                IEnumerable<DirectoryPath> folderPaths = null; ;

                // The checks stop at the first failure, so paths are read only from a clipboard
                // that holds a folder drop list. An empty clipboard, an unreadable list or a
                // missing drop effect each end the paste without any message.
                if ( !ClipboardService.ContainsFolderPathsInDropList() ||
                    !ClipboardService.TryGetFolderPathsFromDropList(out folderPaths) ||
                    !ClipboardService.TryExtractPreferredDropEffect(out effects) )
                    return;

                var options = GetOptions(effects);
                // Busy is set only after the clipboard checks pass, so a rejected paste never
                // marks the node busy.
                mTarget.SetIsBusy(true);
                try
                {
                    await PasteFoldersAsync( folderPaths, options );
                }
                finally
                {
                    // The finally block clears the busy flag even when the paste throws; the
                    // exception then reaches the outer catch.
                    mTarget.SetIsBusy( false );
                }
            }
            catch ( Exception ex )
            {
                // The log call is queued on the thread pool and not awaited, so ExecuteAsync
                // completes without waiting for it.
                Task.Run(() => Log.Error(ex, "Error while pasting folder"));
            }
        }

        private CopyMoveRepositoryOptions GetOptions( DragDropEffects effects )
        {
            // Any Move flag means move, even when Copy is also set. Example: Copy|Move moves the
            // folders, and Copy alone copies them.
            var options = effects.HasFlag( DragDropEffects.Move ) ? CopyMoveRepositoryOptions.MoveWithDefaultOptions : CopyMoveRepositoryOptions.CopyWithDefaultOptions;
            return options.WithAskUserForConfirmation( false );
        }

        private Task PasteFoldersAsync( IEnumerable<DirectoryPath> folderPaths, CopyMoveRepositoryOptions options )
        {
            return mCopyMoveFilesApplicationService.CopyOrMoveMultipleRepositoriesToNewParentAsync( mTarget.Repository.DirectoryPath, folderPaths, options );
        }
    }
}
