/*
 * Completes a drop onto a repository node by reading a drop list from the dragged data object and
 * acting on it against the target repository path. Dropped files are copied or moved first, then
 * dropped directories are placed under the repository, then any dropped archive entries are
 * extracted into it. Whether each step copies or moves depends on the modifier keys read when that
 * step builds its options. Any exception in the sequence is caught and logged rather than
 * propagated.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.ViewModels
{
	/// <summary>
	/// Pairs the dragged data object with the repository the drop landed on; both are set only by
	/// the constructor.
	/// </summary>
	class CompleteDropInRepositoryNodeActionParams
	{
		public DataObject DataObject
		{
			get;
			private set;
		}

		public DirectoryPath RepositoryPath
		{
			get;
			private set;
		}

		public CompleteDropInRepositoryNodeActionParams(DataObject dataObject, DirectoryPath repositoryPath)
		{
			DataObject = dataObject;
			RepositoryPath = repositoryPath;
		}
	}


	class CompleteDropInRepositoryNodeAction
	{
		readonly IDragDropDataObjectManager mDragDropDataObjectManager;
		readonly IArchivesApplicationService mArchivesApplicationService;
		readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;
		readonly CompleteDropInRepositoryNodeActionParams mParams;

		public CompleteDropInRepositoryNodeAction(IDragDropDataObjectManager dragDropDataObjectManager, IArchivesApplicationService archivesApplicationService, ICopyMoveFilesApplicationService copyMoveFilesApplicationService, CompleteDropInRepositoryNodeActionParams prms)
		{
			mDragDropDataObjectManager = dragDropDataObjectManager;
			mArchivesApplicationService = archivesApplicationService;
			mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
			mParams = prms;
		}

		/// <summary>
		/// Being async void, this method has no task for a caller to observe, so every failure is
		/// caught here and logged on a thread-pool task. If no drop list can be read from the data
		/// object, nothing happens.
		/// </summary>
		public async void Exedute()
		{
			try
			{
				IDropList dropList = null;
				if (mDragDropDataObjectManager.TryGetDropList(mParams.DataObject, out dropList))
				{
					await CompleteDropAsync(dropList).ConfigureAwait(false);
				}
			}
			catch (System.Exception e)
			{
				System.Threading.Tasks.Task.Run(() => sybelio.Diagnostics.Log.Error(e, "Error while completing drop"));
			}
		}

		/// <summary>
		/// The steps run in sequence, and each waits for the previous one to finish. The awaits
		/// here leave out ConfigureAwait(false), so each step resumes on the calling context before
		/// the next options method reads Keyboard.Modifiers. File paths and directories are skipped
		/// when empty; archive entries are skipped when null.
		/// </summary>
		async Task CompleteDropAsync(IDropList dropList)
		{
			IEnumerable<FilePath> filesToCopyOrMove = dropList.FilePaths;
			if (filesToCopyOrMove.Any())
			{
				await CopyOrMoveItemsAsync(filesToCopyOrMove);
			}

			IEnumerable<DirectoryPath> repositoriesToCopyOrMove = dropList.Directories;
			if (repositoriesToCopyOrMove.Any())
			{
				await CopyOrMoveRepositoriesAsync(repositoriesToCopyOrMove);
			}

			ArchiveEntriesList archiveEntries = dropList.ArchiveEntries;
			if (archiveEntries != null)
			{
				await ExtractEntriesAsync(archiveEntries).ConfigureAwait(false);
			}
		}

		async Task CopyOrMoveItemsAsync(IEnumerable<FilePath> itemPaths)
		{
			CopyMoveOptions options = GetFileOptions();
			await mCopyMoveFilesApplicationService.CopyOrMoveItemsToRepositoryAsync(mParams.RepositoryPath, itemPaths, options).ConfigureAwait(false);
		}

		async Task CopyOrMoveRepositoriesAsync(IEnumerable<DirectoryPath> repositoryPaths)
		{
			CopyMoveRepositoryOptions repositoryOptions = GetRepositoryOptions();
			await mCopyMoveFilesApplicationService.CopyOrMoveMultipleRepositoriesToNewParentAsync(mParams.RepositoryPath, repositoryPaths, repositoryOptions).ConfigureAwait(false);
		}

		/// <summary>
		/// Holding Ctrl gives a copy whose second flag is true unless Shift is also held; for
		/// example, Ctrl+Shift yields Copy with that flag false. Without Ctrl the default move
		/// options are used.
		/// </summary>
		CopyMoveOptions GetFileOptions()
		{
			CopyMoveOptions options = null;
			if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
			{
				options = new CopyMoveOptions(CopyMoveAction.Copy, !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift), false);
			}
			else
			{
				options = CopyMoveOptions.MoveWithDefaultOptions;
			}

			return options;
		}

		/// <summary>
		/// Follows the same Ctrl/Shift rule as GetFileOptions, but a Ctrl copy of repositories also
		/// sets OverwriteContent as the conflict strategy.
		/// </summary>
		CopyMoveRepositoryOptions GetRepositoryOptions()
		{
			CopyMoveRepositoryOptions repositoryOptions = null;
			if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
			{
				repositoryOptions = new CopyMoveRepositoryOptions(CopyMoveAction.Copy, !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift), false, true, RevolveConflictingRepositoryStrategy.OverwriteContent);
			}
			else
			{
				repositoryOptions = CopyMoveRepositoryOptions.MoveWithDefaultOptions;
			}

			return repositoryOptions;
		}

		Task ExtractEntriesAsync(ArchiveEntriesList archiveEntries)
		{
			return mArchivesApplicationService.ExtractAsync(archiveEntries, mParams.RepositoryPath, ExtractArchiveOptions.WithLongPath);
		}
	}
}
