/*
 * Pastes the files listed in the clipboard's file drop list into the selected repository's
 * directory, then selects the pasted items in the items view. GetStatus offers the command only
 * when a repository is selected and the clipboard holds file paths. Execute runs the paste
 * asynchronously. The clipboard's preferred drop effect decides whether files are copied or moved.
 * When the copy or move returns items, the command waits briefly and then selects them through the
 * state service's SendWorkAsync, provided the same repository is still selected.
 */
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Connecter.Model.Items
{
	[Export(typeof(IItemsViewContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class PasteFilesFromClipboard : IItemsViewContextMenuCommand
	{
		/// <summary>
		/// Converted with TimeSpan.FromSeconds, so 0.5 gives a 500 millisecond wait before
		/// selecting the pasted items.
		/// </summary>
		private const double SelectItemsDelayInSeconds = 0.5;

		private readonly IItemsView mItemsView;
		private readonly ICurrentStateService mCurrentStateService;
		private readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;

		public string ID => "PasteFiles";

		public double OrderingPriority => ItemsViewContextMenuCommandsOrdering.PasteFiles;

		public GroupDescription Group => ItemsViewContextMenuCommandsGroups.Additional;

		[ImportingConstructor]
		public PasteFilesFromClipboard(IItemsView itemsView, ICurrentStateService currentStateService, ICopyMoveFilesApplicationService copyMoveFilesApplicationService)
		{
			mItemsView = itemsView;
			mCurrentStateService = currentStateService;
			mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
		}

		/// <summary>
		/// Availability depends only on CanExecute; when it passes, the command is enabled with the
		/// label "Paste".
		/// </summary>
		public CommandStatus GetStatus()
		{
			if (!CanExecute())
			{
				return CommandStatus.NotAvailable;
			}

			return CommandStatus.Enabled("Paste");
		}

		/// <summary>
		/// No caller can await an async void method, so every exception from the paste is caught
		/// and logged here instead of escaping.
		/// </summary>
		async public void Execute()
		{
			try
			{
				await PasteFilesAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while executing paste");
			}
		}
		
		private bool CanExecute()
		{
			return mCurrentStateService.SelectedRepository != null && ClipboardService.ContainsFilePathsInDropList();
		}

		/// <summary>
		/// The repository is read again here rather than relying on the earlier GetStatus result.
		/// </summary>
		private async Task PasteFilesAsync()
		{
			if (mCurrentStateService.SelectedRepository != null)
			{
				IEnumerable<FilePath> sourceFilePaths = null;

				// Both the drop effect and the file list must be read successfully; if either
				// fails, nothing is pasted and no message is shown.
				if (ClipboardService.TryExtractPreferredDropEffect(out DragDropEffects dragDropEffects) &&
					ClipboardService.TryGetFilesDropList(out sourceFilePaths))
				{
					// Any effect containing the Move flag moves the files, so Copy|Move counts as
					// a move; every other effect copies.
					CopyMoveOptions copyMoveOptions = dragDropEffects.HasFlag(DragDropEffects.Move) ? CopyMoveOptions.MoveWithDefaultOptions : CopyMoveOptions.CopyWithDefaultOptions;

					// Captured before the await so the selection step can confirm that the user is
					// still in this repository.
					var repositoryPath = mCurrentStateService.SelectedRepository.DirectoryPath;

					var copiedItems = await mCopyMoveFilesApplicationService.CopyOrMoveItemsToRepositoryAsync(repositoryPath, sourceFilePaths, copyMoveOptions).ConfigureAwait(false);

					if (copiedItems.Any())
					{
						// execute the selection code after a timespan in order to make sure that the items source of the instance of IItemsView has been refreshed already
						await SelectItemsAsync(repositoryPath, copiedItems).ConfigureAwait(false);
					}
				}
			}
		}

		private async Task SelectItemsAsync(DirectoryPath repositoryPath, IEnumerable<IBaseItem> items)
		{
			await Task.Delay(TimeSpan.FromSeconds(SelectItemsDelayInSeconds)).ConfigureAwait(false);

			// use dispatcher in order to assure that items can be found
			// if they are not, nothing is selected
			await mCurrentStateService.SendWorkAsync(() =>
			{
				// If the repository was deselected or changed during the copy or the delay, the
				// selection is skipped.
				if(mCurrentStateService.SelectedRepository != null && repositoryPath == mCurrentStateService.SelectedRepository.DirectoryPath)
				{
					mItemsView.SelectItems(items);
				}
			}).ConfigureAwait(false);
		}
	}
}
