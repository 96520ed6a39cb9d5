/*
 * Offers a Paste Files entry for one existing repository when the clipboard drop list holds file
 * paths, then copies or moves those files into the repository's directory through the copy/move
 * service. GetStatus checks the clipboard, and Execute reads it again, so what gets pasted is
 * whatever the clipboard holds at click time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using sybelio;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRepositoriesContextMenuCommand))]
	internal class PasteItemsRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group6; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.PasteItemsRepositories; }
        }

		readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;
		
		[ImportingConstructor]
        public PasteItemsRepositoriesContextMenuCommand(ICopyMoveFilesApplicationService copyMoveFilesApplicationService)
        {
            mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
        }

       
        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanPasteFiles(ctx))
            {
                return CommandStatus.Enabled("Paste Files");
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
			PasteFilesToRepository(ctx.Target);
        }


        private bool CanPasteFiles(RepositoriesContextMenuCommandContext ctx)
        {
	        return ctx.ContainsSingleRepository 
		        && ClipboardService.ContainsFilePathsInDropList()
		        && ctx.Target.IsMissingInFS == false;
        }

		/// <summary>
		/// Declared async void so Execute can start it and return; the catch logs every failure,
		/// because an exception escaping an async void method would otherwise be raised on the
		/// calling context.
		/// </summary>
		private async void PasteFilesToRepository(IRepository repository)
		{
			try
			{
				DragDropEffects effect;
				// Without a preferred drop effect on the clipboard nothing is pasted, even when a
				// file list is present.
				if (ClipboardService.TryExtractPreferredDropEffect(out effect))
				{
					// Move wins whenever its flag is set: an effect of Copy | Move yields
					// MoveWithDefaultOptions, while Copy alone yields CopyWithDefaultOptions.
					var copyMoveOptions = effect.HasFlag(DragDropEffects.Move)
						? CopyMoveOptions.MoveWithDefaultOptions
						: CopyMoveOptions.CopyWithDefaultOptions;

					IEnumerable<string> filesToCopyOrMove = null;
					if (ClipboardService.TryGetFilesDropList(out filesToCopyOrMove))
					{
						// ConfigureAwait(false) lets the continuation run off the captured
						// context, since nothing after the await touches the UI.
						await
							mCopyMoveFilesApplicationService.CopyOrMoveItemsToRepositoryAsync(repository.DirectoryPath, filesToCopyOrMove.ToFilePaths(), copyMoveOptions)
							                                .ConfigureAwait(false);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while executing paste command");
			}
		}
    }
}
